// Stand-in for the expense server that the app talks to. That server is not part of this
// repository and can't be had here, so this small ASP.NET Core app answers the endpoints that
// src/Services calls, and nothing more, on data that it holds in memory (ExpenseStore, seeded from
// seed.json). Start it with: dotnet run --project stubs/ExpenseApi -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using munificence.Shared.Data;
using munificence.Shared.Dtos;

namespace munificence.ExpenseApi;

public static partial class ExpenseApi
{
    /// <summary>
    /// Builds the server; "--urls" says where it listens and "--ReceiptsFolder" where it keeps the
    /// uploaded receipts (by default a folder beside it).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
        builder.Services.AddSingleton(new ExpenseStore(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<ExpenseStore>();
        var receipts = Directory.CreateDirectory(app.Configuration["ReceiptsFolder"] ?? Path.Combine(AppContext.BaseDirectory, "receipts")).FullName;

        app.MapPost("/api/auth/login", (LoginRequestDto request) =>
        {
            var user = store.FindUser(request.Email, request.Password);
            if (user == null)
                return Results.Unauthorized();
            return Results.Ok(new LoginResponseDto
            {
                Token = store.IssueToken(user),
                OrganizationId = user.OrganizationId,
                OrganizationCurrency = store.OrganizationOf(user).Currency
            });
        });

        app.MapPost("/api/auth/forgot-password", (ForgotPasswordRequestDto request) =>
        {
            if (string.IsNullOrWhiteSpace(request.Email))
                return Results.BadRequest(new { message = "An email address is required." });
            store.Record("password-reset", request.Email.Trim());
            return Results.Ok(new { message = "If an account with that email exists, a password reset link has been sent." });
        });

        // Everything below is for signed-in users only.
        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
        {
            var header = context.HttpContext.Request.Headers.Authorization.ToString();
            var user = header.StartsWith("Bearer ") ? store.UserOfToken(header["Bearer ".Length..].Trim()) : null;
            if (user == null)
                return Results.Unauthorized();
            context.HttpContext.Items[typeof(User)] = user;
            return await next(context);
        });

        api.MapPost("/auth/request-account-removal", (HttpContext http) =>
        {
            store.Record("account-removal", SignedIn(http).Email);
            return Results.Ok(new { message = "Your account removal request has been sent to your administrator." });
        });

        api.MapGet("/category/ByOrganization/{orgId:int}", (int orgId, HttpContext http) =>
            orgId != SignedIn(http).OrganizationId
                ? Results.StatusCode(StatusCodes.Status403Forbidden)
                : Results.Ok(store.Categories.Where(c => c.OrganizationId == orgId)));

        api.MapGet("/expense", (int? status, HttpContext http) =>
            store.Expenses
                .Where(e => e.OrganizationId == SignedIn(http).OrganizationId && (status == null || (int)e.Status == status))
                .Select(store.ToDto));

        api.MapPost("/expense", (ExpenseCreateDto dto, HttpContext http) =>
        {
            var error = store.TryAdd(SignedIn(http), dto, out var added);
            return error != null ? Results.BadRequest(new { message = error }) : Results.Ok(store.ToDto(added!));
        });

        api.MapPost("/expense/uploadReceipt", async (HttpRequest request) =>
        {
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
            if (file == null)
                return Results.BadRequest(new { message = "No file was uploaded." });
            var name = $"{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}";
            await using (var stored = File.Create(Path.Combine(receipts, name)))
                await file.CopyToAsync(stored);
            return Results.Ok(new
            {
                url = $"/receipts/{name}",
                originalFileName = file.FileName,
                isImage = file.ContentType.StartsWith("image/")
            });
        }).DisableAntiforgery();

        api.MapPost("/expense/extractReceiptData", (ExtractionRequest request, HttpContext http) =>
        {
            var path = Path.Combine(receipts, Path.GetFileName(request.ReceiptUrl ?? ""));
            if (string.IsNullOrEmpty(request.ReceiptUrl) || !File.Exists(path))
                return Results.BadRequest(new { message = "Unknown receipt." });
            var data = ReadReceipt(File.ReadAllBytes(path), store.Categories.Where(c => c.OrganizationId == SignedIn(http).OrganizationId));
            if (data == null)
                return Results.BadRequest(new { message = "No receipt data could be read from the file." });
            var found = new object?[] { data.Amount, data.Date, data.Merchant, data.Currency }.Count(v => v != null);
            return Results.Ok(new { success = true, data, confidence = found / 4m });
        });

        return app;
    }

    private static User SignedIn(HttpContext http) => (User)http.Items[typeof(User)]!;

    public record ExtractionRequest(string? ReceiptUrl, string? ReceiptFileName);

    public record ExtractedData(decimal? Amount, DateTime? Date, string? Description, string? Merchant, string? Category,
        int? SuggestedCategoryId, string? Currency, List<string> Items);

    /// <summary>
    /// Reading a receipt is an AI service that no package here offers, so this is a plain
    /// stand-in for it: it takes the text lines "Amount: 12.50", "Date: 2026-12-01", "Merchant:",
    /// "Description:", "Category:", "Currency:" and "Item:" that the file's bytes hold (as a PNG's
    /// text chunk may), and null when there is none.
    /// </summary>
    public static ExtractedData? ReadReceipt(byte[] bytes, IEnumerable<Category> categories)
    {
        var lines = ReceiptLine().Matches(Encoding.Latin1.GetString(bytes))
            .Select(m => (Key: m.Groups[1].Value.ToLowerInvariant(), Value: m.Groups[2].Value.Trim()))
            .Where(l => l.Value.Length > 0)
            .ToList();
        if (lines.Count == 0)
            return null;

        string? Value(string key) => lines.FirstOrDefault(l => l.Key == key).Value;
        var category = Value("category");
        return new ExtractedData(
            decimal.TryParse(Value("amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) ? amount : null,
            DateTime.TryParseExact(Value("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null,
            Value("description"),
            Value("merchant"),
            category,
            categories.FirstOrDefault(c => c.Name.Equals(category, StringComparison.OrdinalIgnoreCase))?.Id,
            Value("currency")?.ToUpperInvariant(),
            lines.Where(l => l.Key == "item").Select(l => l.Value).ToList());
    }

    [GeneratedRegex(@"(?:^|[\n\r\0])(Amount|Date|Merchant|Description|Category|Currency|Item):[ \t]*([^\r\n\0]*)", RegexOptions.IgnoreCase)]
    private static partial Regex ReceiptLine();
}
