namespace munificence.MoblieApp.Dtos;

/// <summary>
/// Category data transfer object for mobile app
/// </summary>
public class CategoryDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a category can carry no budget figure at all; null must be handled apart from
    /// zero.
    /// </summary>
    public decimal? AnnualBudget { get; set; }
    public bool IsActive { get; set; }
    
    /// <summary>
    /// Defines the receipt requirement for this category.
    /// Required = Receipt must be uploaded
    /// ReceiptOrDescription = Either receipt or description can be provided
    /// Optional = Receipt not mandatory
    /// </summary>
    public Data.ReceiptRequirementType ReceiptRequirementType { get; set; }
}
