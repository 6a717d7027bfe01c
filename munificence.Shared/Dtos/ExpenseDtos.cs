namespace munificence.Shared.Dtos;

/// <summary>
/// An expense as the server lists it
/// </summary>
public class ExpenseDto
{
    public int Id { get; set; }
    public decimal Amount { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }

    /// <summary>
    /// The status's name; StatusId carries its numeric value (see Data.ExpenseStatus)
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public int StatusId { get; set; }
    public DateTime? PaidOn { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public string? RejectionReason { get; set; }
}

/// <summary>
/// A new expense submitted by the app
/// </summary>
public class ExpenseCreateDto
{
    /// <summary>
    /// Null until an amount has been entered
    /// </summary>
    public decimal? Amount { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string Description { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string? ReceiptUrl { get; set; }
    public string? ReceiptFileName { get; set; }
    public string Currency { get; set; } = string.Empty;
}

/// <summary>
/// The outcome of a receipt upload
/// </summary>
public class ReceiptUploadResultDto
{
    public bool Success { get; set; }
    public string Url { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public bool IsImage { get; set; }
    public string? ErrorMessage { get; set; }
}
