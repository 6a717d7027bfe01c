namespace munificence.MoblieApp.Data;

/// <summary>
/// Determines the receipt requirement for a category
/// </summary>
public enum ReceiptRequirementType
{
    /// <summary>
    /// Receipt is required - user must upload a receipt
    /// </summary>
    Required,
    
    /// <summary>
    /// Either receipt or general description is required
    /// </summary>
    ReceiptOrDescription,
    
    /// <summary>
    /// Receipt is optional
    /// </summary>
    Optional
}
