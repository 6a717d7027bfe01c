using System.Text.Json.Serialization;

namespace munificence.MoblieApp.Dtos;

/// <summary>
/// Request DTO for extracting data from receipt
/// </summary>
public class ReceiptExtractionRequestDto
{
    /// <summary>
    /// URL or file path to the receipt
    /// </summary>
    public string ReceiptUrl { get; set; } = string.Empty;
    
    /// <summary>
    /// Original file name
    /// </summary>
    public string ReceiptFileName { get; set; } = string.Empty;
}

/// <summary>
/// Response DTO containing extracted receipt data
/// </summary>
public class ReceiptExtractionResponseDto
{
    /// <summary>
    /// Whether the extraction was successful
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// Error message if extraction failed
    /// </summary>
    public string? ErrorMessage { get; set; }
    
    /// <summary>
    /// Extracted data from receipt
    /// </summary>
    public ExtractedReceiptData? Data { get; set; }
    
    /// <summary>
    /// Confidence score (0-1)
    /// </summary>
    public decimal Confidence { get; set; } = 0.0m;
}

/// <summary>
/// Data extracted from receipt
/// </summary>
public class ExtractedReceiptData
{
    /// <summary>
    /// Extracted expense amount
    /// </summary>
    [JsonPropertyName("amount")]
    public decimal? Amount { get; set; }
    
    /// <summary>
    /// Extracted expense date
    /// </summary>
    [JsonPropertyName("date")]
    public DateTime? ExpenseDate { get; set; }

    /// <summary>
    /// Extracted expense Description
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }
    
    /// <summary>
    /// Extracted merchant name
    /// </summary>
    [JsonPropertyName("merchant")]
    public string? MerchantName { get; set; }
    
    /// <summary>
    /// Extracted category name (if suggested by AI)
    /// </summary>
    [JsonPropertyName("category")]
    public string? SuggestedCategoryName { get; set; }
    
    /// <summary>
    /// Matched category ID from available categories
    /// </summary>
    public int? SuggestedCategoryId { get; set; }
    
    /// <summary>
    /// Currency code
    /// </summary>
    [JsonPropertyName("currency")]
    public string Currency { get; set; } = "EUR";
  
    /// <summary>
    /// List of items if extracted from receipt
    /// </summary>
    [JsonPropertyName("items")]
    public List<string> ExtractedItems { get; set; } = new();
    
    /// <summary>
    /// Raw extraction data for debugging
    /// </summary>
    public Dictionary<string, object> RawExtractionData { get; set; } = new();
}
