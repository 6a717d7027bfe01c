/*
 * Turns expense data into ready-to-show list entries, alongside the option types for status
 * filtering and sorting. The display item copies fields from an ExpenseDto, then derives a status
 * colour and at most one line of extra information.
 */
using munificence.Shared.Data;

namespace munificence.MoblieApp.Views;

public class StatusFilterOption
{
    /// <summary>
    /// Nullable, so an option can carry no status at all.
    /// </summary>
    public ExpenseStatus? Status { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}

public class SortOption
{
    public SortType SortType { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}

public class ExpenseDisplayItem
{
    public int Id { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public int StatusId { get; set; }
    public string StatusColorHex { get; set; } = string.Empty;
    public string AdditionalInfo { get; set; } = string.Empty;
    public bool HasAdditionalInfo { get; set; }

    public ExpenseDisplayItem(Shared.Dtos.ExpenseDto expense)
    {
        Id = expense.Id;
        Amount = expense.Amount;
        Currency = expense.Currency;
        Description = expense.Description;
        CategoryName = expense.CategoryName;
        ExpenseDate = expense.ExpenseDate;
        Status = expense.Status;
        StatusId = expense.StatusId;

        // The colour is keyed on the numeric StatusId, not the Status text. Any id other than 0 to
        // 3 gets the "#505050" fallback.
        StatusColorHex = StatusId switch
        {
            0 => "#FFA726",
            1 => "#66BB6A",
            3 => "#42A5F5",
            2 => "#EF5350",
            _ => "#505050"
        };

        // Precedence is PaidOn, then ApprovedOn, then RejectionReason. An expense with both dates
        // shows only its paid date.
        if (expense.PaidOn.HasValue)
        {
            AdditionalInfo = $"Paid on {expense.PaidOn.Value:dd/MM/yyyy}";
            HasAdditionalInfo = true;
        }
        else if (expense.ApprovedOn.HasValue)
        {
            AdditionalInfo = $"Approved on {expense.ApprovedOn.Value:dd/MM/yyyy}";
            HasAdditionalInfo = true;
        }
        else if (!string.IsNullOrEmpty(expense.RejectionReason))
        {
            AdditionalInfo = $"Rejected: {expense.RejectionReason}";
            HasAdditionalInfo = true;
        }
        else
        {
            // AdditionalInfo keeps its empty-string initializer here.
            HasAdditionalInfo = false;
        }
    }
}
