// Part of the API stand-in (see ExpenseApi.cs): the server's data, held in memory and seeded from
// seed.json at start.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using munificence.Shared.Data;
using munificence.Shared.Dtos;

namespace munificence.ExpenseApi;

public record Organization(int Id, string Name, string Currency);

public record User(int Id, string Email, string Password, int OrganizationId);

/// <summary>A category as the app reads it; the receipt rule is 0 Required, 1 ReceiptOrDescription, 2 Optional.</summary>
public record Category(int Id, int OrganizationId, string Name, decimal? AnnualBudget, bool IsActive, int ReceiptRequirementType);

public record Expense(int Id, int OrganizationId, int UserId, decimal Amount, string Currency, string Description,
    int CategoryId, DateTime ExpenseDate, ExpenseStatus Status, DateTime? ApprovedOn = null, DateTime? PaidOn = null,
    string? RejectionReason = null, string? ReceiptUrl = null, string? ReceiptFileName = null);

/// <summary>A request that the server recorded: a password reset or an account removal.</summary>
public record RecordedRequest(string Kind, string Email, DateTime At);

public class Seed
{
    public string TokenKey { get; set; } = string.Empty;
    public List<Organization> Organizations { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<Expense> Expenses { get; set; } = new();
}

public class ExpenseStore
{
    public const int Required = 0, ReceiptOrDescription = 1;

    private readonly Seed _seed;
    private readonly byte[] _tokenKey;
    private readonly object _lock = new();

    public ExpenseStore(string seedPath)
    {
        _seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), JsonSerializerOptions.Web)!;
        _tokenKey = Convert.FromBase64String(_seed.TokenKey);
    }

    public IReadOnlyList<Category> Categories => _seed.Categories;

    public List<RecordedRequest> Requests { get; } = new();

    public List<Expense> Expenses
    {
        get { lock (_lock) return _seed.Expenses.ToList(); }
    }

    public Organization OrganizationOf(User user) => _seed.Organizations.Single(o => o.Id == user.OrganizationId);

    public User? FindUser(string email, string password) =>
        _seed.Users.FirstOrDefault(u => u.Email.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);

    /// <summary>
    /// A token is the user's id signed with the seed's key, so it stays valid when the stand-in
    /// restarts.
    /// </summary>
    public string IssueToken(User user)
    {
        var payload = $"{user.Id}.{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
        return $"{payload}.{Sign(payload)}";
    }

    public User? UserOfToken(string token)
    {
        var at = token.LastIndexOf('.');
        if (at < 0 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(token[..at])), Encoding.ASCII.GetBytes(token[(at + 1)..])))
            return null;
        return int.TryParse(token.Split('.')[0], out var id) ? _seed.Users.FirstOrDefault(u => u.Id == id) : null;
    }

    private string Sign(string payload) =>
        Convert.ToBase64String(HMACSHA256.HashData(_tokenKey, Encoding.ASCII.GetBytes(payload))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public void Record(string kind, string email)
    {
        lock (_lock)
            Requests.Add(new RecordedRequest(kind, email, DateTime.UtcNow));
    }

    /// <summary>
    /// Checks the amount, the category and the category's receipt rule; returns the failed check's
    /// message, or null once the expense is added as Pending.
    /// </summary>
    public string? TryAdd(User user, ExpenseCreateDto dto, out Expense? added)
    {
        added = null;
        var category = _seed.Categories.FirstOrDefault(c => c.Id == dto.CategoryId && c.OrganizationId == user.OrganizationId);
        var hasReceipt = !string.IsNullOrEmpty(dto.ReceiptUrl);
        if (dto.Amount is not > 0)
            return "Amount must be greater than 0.";
        if (category == null)
            return "Unknown category.";
        if (category.ReceiptRequirementType == Required && !hasReceipt)
            return "A receipt is required for this category.";
        if (category.ReceiptRequirementType == ReceiptOrDescription && !hasReceipt && string.IsNullOrWhiteSpace(dto.Description))
            return "A receipt or a description is required for this category.";

        lock (_lock)
        {
            added = new Expense(_seed.Expenses.Max(e => e.Id) + 1, user.OrganizationId, user.Id, dto.Amount.Value,
                string.IsNullOrEmpty(dto.Currency) ? OrganizationOf(user).Currency : dto.Currency, dto.Description ?? string.Empty,
                category.Id, dto.ExpenseDate, ExpenseStatus.Pending, ReceiptUrl: dto.ReceiptUrl, ReceiptFileName: dto.ReceiptFileName);
            _seed.Expenses.Add(added);
        }
        return null;
    }

    public ExpenseDto ToDto(Expense expense) => new()
    {
        Id = expense.Id,
        Amount = expense.Amount,
        Currency = expense.Currency,
        Description = expense.Description,
        CategoryName = _seed.Categories.FirstOrDefault(c => c.Id == expense.CategoryId)?.Name ?? string.Empty,
        ExpenseDate = expense.ExpenseDate,
        Status = expense.Status.ToString(),
        StatusId = (int)expense.Status,
        PaidOn = expense.PaidOn,
        ApprovedOn = expense.ApprovedOn,
        RejectionReason = expense.RejectionReason
    };
}
