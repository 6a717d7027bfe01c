namespace munificence.MoblieApp.Data;

/// <summary>
/// How a new expense is entered; NewExpensePage reads it by name from the "flow" query value
/// </summary>
public enum ExpenseCreationFlow
{
    /// <summary>
    /// The user types the details in, with an optional receipt attached
    /// </summary>
    Manual,

    /// <summary>
    /// A receipt image is uploaded first and its extracted data pre-fills the form
    /// </summary>
    UploadForExtraction
}
