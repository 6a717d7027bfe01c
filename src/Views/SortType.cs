namespace munificence.MoblieApp.Views;

/// <summary>
/// Sort options for expenses
/// </summary>
public enum SortType
{
    /// <summary>
    /// Values follow declaration order, so DateDescending is 0 and the default.
    /// </summary>
    DateDescending,
    DateAscending,
    AmountDescending,
    AmountAscending,
    Status
}
