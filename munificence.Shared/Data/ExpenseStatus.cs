namespace munificence.Shared.Data;

/// <summary>
/// The life of an expense; the numeric values are the StatusId that the server sends
/// </summary>
public enum ExpenseStatus
{
    Pending = 0,
    Approved = 1,
    Rejected = 2,
    Paid = 3
}
