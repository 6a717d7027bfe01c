/*
 * Code-behind for a page that builds one new expense, either typed in by hand or pre-filled from
 * an uploaded receipt image. The route's "flow" query value chooses the mode, and that mode
 * decides which sections are visible. The page is its own binding context: setters write straight
 * into a shared ExpenseCreateDto and raise change notifications for the visible and derived
 * properties. Each time the page appears it checks sign-in, clears the form and loads the
 * organization's active categories. Picking a file may trigger upload and extraction, and saving
 * validates the form, uploads any manual receipt, then creates the expense and returns to the
 * expenses list.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using munificence.Shared.Data;
using munificence.Shared.Dtos;
using munificence.MoblieApp.Data;
using munificence.MoblieApp.Dtos;
using munificence.MoblieApp.Services;

namespace munificence.MoblieApp.Views;

[QueryProperty(nameof(FlowParameter), "flow")]
public partial class NewExpensePage : ContentPage, INotifyPropertyChanged
{
    private readonly AuthService _authService;
    private readonly ExpenseApiClient _expenseApiClient;
    private readonly CategoryApiClient _categoryApiClient;
    private readonly ILogger<NewExpensePage> _logger;

    /// <summary>
    /// Set only through FlowParameter, and read by the Show* properties and by the upload branches
    /// in file selection and save.
    /// </summary>
    private ExpenseCreationFlow _creationFlow;
    private bool _isLoading;
    private string _loadingMessage = string.Empty;
    private bool _isExtracting;
    private bool _hasExtractedData;
    private List<CategoryDto> _categories = new();
    private CategoryDto? _selectedCategory;
    /// <summary>
    /// The single DTO that the bound properties write into and that SaveExpenseAsync sends.
    /// ResetForm replaces it on every appearance.
    /// </summary>
    private ExpenseCreateDto _newExpense = new() { ExpenseDate = DateTime.Today };
    private FileResult? _selectedFile;
    private Stream? _fileStream;
    /// <summary>
    /// The whole picked file held in memory, so each upload can open a fresh MemoryStream over it
    /// after the picker's stream is closed.
    /// </summary>
    private byte[]? _fileBytes;
    private string _receiptPreview = string.Empty;
    private bool _isReceiptImage;
    /// <summary>
    /// Set only after a successful upload. ValidateForm counts a non-empty value as a receipt being
    /// present, and save copies it into the DTO.
    /// </summary>
    private string _uploadedReceiptUrl = string.Empty;
    private string _uploadedReceiptFileName = string.Empty;
    private string _extractedReceiptCurrency = string.Empty;
    private bool _showCurrencyMismatchWarning;
    /// <summary>
    /// Raw text of the amount entry, kept apart from the parsed decimal so that text which doesn't
    /// parse can still be shown as typed.
    /// </summary>
    private string _amountText = string.Empty;

    public NewExpensePage(
        AuthService authService,
        ExpenseApiClient expenseApiClient,
        CategoryApiClient categoryApiClient,
        ILogger<NewExpensePage> logger)
    {
        InitializeComponent();
        _authService = authService;
        _expenseApiClient = expenseApiClient;
        _categoryApiClient = categoryApiClient;
        _logger = logger;
        // Binding to the page itself lets the XAML read the properties below directly.
        BindingContext = this;
    }

    /// <summary>
    /// Write-only target for the "flow" query parameter. Enum.TryParse matches member names
    /// case-sensitively and also accepts numeric strings; a value that doesn't parse leaves the
    /// current flow unchanged. The three section flags derive from the flow, so each one is
    /// notified by hand.
    /// </summary>
    public string FlowParameter
    {
        set
        {
            if (Enum.TryParse<ExpenseCreationFlow>(value, out var flow))
            {
                _creationFlow = flow;
                OnPropertyChanged(nameof(ShowUploadSection));
                OnPropertyChanged(nameof(ShowExpenseForm));
                OnPropertyChanged(nameof(ShowManualReceiptSection));
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged();
        }
    }

    public string LoadingMessage
    {
        get => _loadingMessage;
        set
        {
            _loadingMessage = value;
            OnPropertyChanged();
        }
    }

    public bool IsExtracting
    {
        get => _isExtracting;
        set
        {
            _isExtracting = value;
            OnPropertyChanged();
        }
    }

    public bool HasExtractedData
    {
        get => _hasExtractedData;
        set
        {
            _hasExtractedData = value;
            OnPropertyChanged();
            // ShowExpenseForm partly depends on this flag, so it has to be re-raised here as well.
            OnPropertyChanged(nameof(ShowExpenseForm));
        }
    }

    public List<CategoryDto> Categories
    {
        get => _categories;
        set
        {
            _categories = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Selecting a category copies its Id into the DTO and refreshes the four badge and indicator
    /// properties that derive from it. Setting null leaves the previous CategoryId in the DTO.
    /// </summary>
    public CategoryDto? SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            _selectedCategory = value;
            if (value != null)
            {
                _newExpense.CategoryId = value.Id;
            }
            OnPropertyChanged();
            OnPropertyChanged(nameof(ShowCategoryBadge));
            OnPropertyChanged(nameof(CategoryBadgeText));
            OnPropertyChanged(nameof(CategoryBadgeColor));
            OnPropertyChanged(nameof(ReceiptRequiredIndicator));
        }
    }

    public string AmountText
    {
        get => _amountText;
        set
        {
            // The parse uses the invariant culture with NumberStyles.Any, so "12.5" gives 12.5 and
            // "1,234.50" gives 1234.50. Blank text clears the amount to null. Any other
            // unparseable text keeps whatever amount was stored before.
            _amountText = value;
            // Try to parse the amount as decimal
            if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var parsedAmount))
            {
                _newExpense.Amount = parsedAmount;
            }
            else if (string.IsNullOrWhiteSpace(value))
            {
                _newExpense.Amount = null;
            }
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Always read live from the auth service, so the value reflects the organization of the
    /// current sign-in.
    /// </summary>
    public string Currency => _authService.OrganizationCurrency;

    public DateTime ExpenseDate
    {
        get => _newExpense.ExpenseDate;
        set
        {
            _newExpense.ExpenseDate = value;
            OnPropertyChanged();
        }
    }

    public string Description
    {
        get => _newExpense.Description;
        set
        {
            _newExpense.Description = value;
            OnPropertyChanged();
        }
    }

    public bool ShowUploadSection => _creationFlow == ExpenseCreationFlow.UploadForExtraction;
    /// <summary>
    /// The manual flow shows the form at once. The extraction flow shows it only after
    /// HasExtractedData is set, which happens on success and also on failures past the upload step.
    /// </summary>
    public bool ShowExpenseForm => _creationFlow == ExpenseCreationFlow.Manual || HasExtractedData;
    public bool ShowManualReceiptSection => _creationFlow == ExpenseCreationFlow.Manual;
    /// <summary>
    /// These computed flags raise no notifications themselves, so any change to _selectedFile or
    /// _isReceiptImage has to be followed by NotifyFileChanged.
    /// </summary>
    public bool HasFile => _selectedFile != null;
    public bool HasNoFile => _selectedFile == null;
    public bool IsReceiptImage => _isReceiptImage;
    /// <summary>
    /// True only for a selected file that is not an image, so a file with no content type still
    /// shows as a non-image file.
    /// </summary>
    public bool IsNotReceiptImage => !_isReceiptImage && HasFile;
    public string SelectedFileName => _selectedFile?.FileName ?? string.Empty;

    public string ReceiptPreview
    {
        get => _receiptPreview;
        set
        {
            _receiptPreview = value;
            OnPropertyChanged();
        }
    }

    public bool ShowCategoryBadge => SelectedCategory != null;

    /// <summary>
    /// Null category or an unmatched requirement type gives empty text; ShowCategoryBadge hides the
    /// badge when no category is selected.
    /// </summary>
    public string CategoryBadgeText => SelectedCategory?.ReceiptRequirementType switch
    {
        ReceiptRequirementType.Required => "Receipt Required",
        ReceiptRequirementType.ReceiptOrDescription => "Receipt or Description",
        ReceiptRequirementType.Optional => "Receipt Optional",
        _ => string.Empty
    };

    /// <summary>
    /// A null category or an unknown type falls back to the same color as Optional.
    /// </summary>
    public Color CategoryBadgeColor => SelectedCategory?.ReceiptRequirementType switch
    {
        ReceiptRequirementType.Required => Color.FromArgb("#EF5350"),
        ReceiptRequirementType.ReceiptOrDescription => Color.FromArgb("#FFA726"),
        ReceiptRequirementType.Optional => Color.FromArgb("#505050"),
        _ => Color.FromArgb("#505050")
    };

    public string ReceiptRequiredIndicator => 
        SelectedCategory?.ReceiptRequirementType == ReceiptRequirementType.Required ? " *" : string.Empty;

    public bool ShowCurrencyMismatchWarning
    {
        get => _showCurrencyMismatchWarning;
        set
        {
            _showCurrencyMismatchWarning = value;
            OnPropertyChanged();
        }
    }

    public string ExtractedReceiptCurrency
    {
        get => _extractedReceiptCurrency;
        set
        {
            _extractedReceiptCurrency = value;
            OnPropertyChanged();
        }
    }

    public string CurrencyTooltipText =>
        $"All expenses are submitted in {Currency}. If your receipt is in a different currency, please convert the amount before submitting.";

    /// <summary>
    /// async void because it overrides a framework callback; exceptions from InitializeAsync are
    /// not caught here. The auth check comes first, so an unauthenticated user is sent to login
    /// before any form state is touched or categories are requested.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _authService.InitializeAsync();

        if (!_authService.IsAuthenticated)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync("//Login", true);
            });
            return;
        }

        // Resetting before loading means a return visit never shows the previous draft, and
        // InitializeFormAsync then picks a default category on the fresh DTO.
        ResetForm();
        await InitializeFormAsync();
    }

    /// <summary>
    /// Writes backing fields directly to avoid one notification per setter, then raises the whole
    /// set once. Categories and the creation flow are left untouched. ExpenseDate and Description
    /// must be notified because they read from the DTO that has just been replaced.
    /// </summary>
    private void ResetForm()
    {
        _newExpense = new ExpenseCreateDto { ExpenseDate = DateTime.Today };
        _amountText = string.Empty;
        _selectedCategory = null;
        _selectedFile = null;
        _fileBytes = null;
        _fileStream = null;
        _receiptPreview = string.Empty;
        _isReceiptImage = false;
        _uploadedReceiptUrl = string.Empty;
        _uploadedReceiptFileName = string.Empty;
        _hasExtractedData = false;
        _isExtracting = false;
        _showCurrencyMismatchWarning = false;
        _extractedReceiptCurrency = string.Empty;

        OnPropertyChanged(nameof(AmountText));
        OnPropertyChanged(nameof(ExpenseDate));
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(SelectedCategory));
        OnPropertyChanged(nameof(HasFile));
        OnPropertyChanged(nameof(HasNoFile));
        OnPropertyChanged(nameof(IsReceiptImage));
        OnPropertyChanged(nameof(IsNotReceiptImage));
        OnPropertyChanged(nameof(SelectedFileName));
        OnPropertyChanged(nameof(ReceiptPreview));
        OnPropertyChanged(nameof(HasExtractedData));
        OnPropertyChanged(nameof(IsExtracting));
        OnPropertyChanged(nameof(ShowExpenseForm));
        OnPropertyChanged(nameof(ShowCategoryBadge));
        OnPropertyChanged(nameof(ShowCurrencyMismatchWarning));
        OnPropertyChanged(nameof(ExtractedReceiptCurrency));

        HideError();
    }

    private async Task InitializeFormAsync()
    {
        try
        {
            IsLoading = true;
            LoadingMessage = "Loading categories...";

            // Stamp the organization currency now; SaveExpenseAsync sets it again just before
            // sending.
            _newExpense.Currency = Currency;

            var organizationId = _authService.OrganizationId;
            // An organization id of zero or below is treated as unknown, so no request is made and
            // an error is shown instead.
            if (organizationId > 0)
            {
                var categories = await _categoryApiClient.GetByOrganizationAsync(organizationId);
                // Inactive categories are dropped before display. When at least one category
                // remains, the first one is selected through the setter, which also sets
                // CategoryId and the badge.
                Categories = categories.Where(c => c.IsActive).ToList();
                
                // Auto-select first category if available
                if (Categories.Any())
                {
                    SelectedCategory = Categories.First();
                }
            }
            else
            {
                ShowError("Unable to determine your organization. Please try logging in again.");
            }
        }
        catch (UnauthorizedAccessException)
        {
            await Shell.Current.GoToAsync("//Login", true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading categories");
            ShowError("Failed to load categories. Please try again.");
        }
        finally
        {
            IsLoading = false;
            LoadingMessage = string.Empty;
        }
    }

    private async void OnSelectFileClicked(object? sender, EventArgs e)
    {
        try
        {
            // Android, iOS and macOS are limited to images, while WinUI also accepts PDF. A PDF is
            // therefore only stored, with no preview and no automatic extraction.
            var options = new PickOptions
            {
                PickerTitle = "Select a receipt",
                FileTypes = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new[] { "public.image", "public.jpeg", "public.png" } },
                        { DevicePlatform.Android, new[] { "image/*" } },
                        { DevicePlatform.WinUI, new[] { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".pdf" } },
                        { DevicePlatform.macOS, new[] { "public.image" } }
                    })
            };

            var result = await FilePicker.Default.PickAsync(options);
            if (result != null)
            {
                _selectedFile = result;
                // A file counts as an image only when its content type starts with "image/"; a
                // missing content type counts as not an image.
                _isReceiptImage = result.ContentType?.StartsWith("image/") ?? false;

                // Read file bytes
                using var stream = await result.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                // The bytes are copied out before the using blocks dispose both streams at the end
                // of this branch.
                _fileBytes = memoryStream.ToArray();

                // Set preview for images
                if (_isReceiptImage)
                {
                    // Images are previewed from their path on the device, so no upload is needed
                    // before the preview appears.
                    ReceiptPreview = result.FullPath;
                }

                NotifyFileChanged();

                // If in upload flow and file is an image, automatically upload and extract
                if (_creationFlow == ExpenseCreationFlow.UploadForExtraction && _isReceiptImage)
                {
                    await UploadAndExtractAsync();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error selecting file");
            ShowError("Failed to select file. Please try again.");
        }
    }

    /// <summary>
    /// Clearing the uploaded URL and name matters for validation: after removal the receipt no
    /// longer counts as present for Required or ReceiptOrDescription categories. HasExtractedData
    /// goes back to false, so the extraction flow hides the form again.
    /// </summary>
    private void OnRemoveFileClicked(object? sender, EventArgs e)
    {
        _selectedFile = null;
        _fileBytes = null;
        _isReceiptImage = false;
        ReceiptPreview = string.Empty;
        _uploadedReceiptUrl = string.Empty;
        _uploadedReceiptFileName = string.Empty;
        HasExtractedData = false;
        ShowCurrencyMismatchWarning = false;
        ExtractedReceiptCurrency = string.Empty;
        NotifyFileChanged();
    }

    private void NotifyFileChanged()
    {
        OnPropertyChanged(nameof(HasFile));
        OnPropertyChanged(nameof(HasNoFile));
        OnPropertyChanged(nameof(IsReceiptImage));
        OnPropertyChanged(nameof(IsNotReceiptImage));
        OnPropertyChanged(nameof(SelectedFileName));
    }

    /// <summary>
    /// Uploads the held bytes, then asks the API to extract data from the stored receipt URL, and
    /// copies any returned fields into the form. A failed upload returns without setting
    /// HasExtractedData, so the form stays hidden and the user can pick another file.
    /// </summary>
    private async Task UploadAndExtractAsync()
    {
        if (_selectedFile == null || _fileBytes == null)
        {
            return;
        }

        try
        {
            IsExtracting = true;

            // Upload the receipt
            using var uploadStream = new MemoryStream(_fileBytes);
            var uploadResult = await _expenseApiClient.UploadReceiptAsync(
                uploadStream,
                _selectedFile.FileName,
                _selectedFile.ContentType ?? "image/jpeg");

            if (uploadResult == null || !uploadResult.Success)
            {
                ShowError(uploadResult?.ErrorMessage ?? "Failed to upload receipt.");
                return;
            }

            _uploadedReceiptUrl = uploadResult.Url;
            _uploadedReceiptFileName = uploadResult.OriginalFileName;

            // Extract data from the receipt
            var extractRequest = new ReceiptExtractionRequestDto
            {
                ReceiptUrl = _uploadedReceiptUrl,
                ReceiptFileName = _uploadedReceiptFileName
            };

            var extractResult = await _expenseApiClient.ExtractReceiptDataAsync(extractRequest);

            if (extractResult != null && extractResult.Success && extractResult.Data != null)
            {
                // Pre-fill the form with extracted data
                if (extractResult.Data.Amount.HasValue)
                {
                    _newExpense.Amount = extractResult.Data.Amount.Value;
                    // The text is formatted with two decimals, so an extracted 12.5 shows as
                    // "12.50". The field and DTO are written directly, so the AmountText setter
                    // doesn't parse it again.
                    _amountText = extractResult.Data.Amount.Value.ToString("0.00");
                    OnPropertyChanged(nameof(AmountText));
                }

                if (extractResult.Data.ExpenseDate.HasValue)
                {
                    _newExpense.ExpenseDate = extractResult.Data.ExpenseDate.Value;
                    OnPropertyChanged(nameof(ExpenseDate));
                }

                if (!string.IsNullOrEmpty(extractResult.Data.Description))
                {
                    _newExpense.Description = extractResult.Data.Description;
                    OnPropertyChanged(nameof(Description));
                }

                // Try to match suggested category
                if (extractResult.Data.SuggestedCategoryId.HasValue)
                {
                    var matchedCategory = Categories.FirstOrDefault(c => c.Id == extractResult.Data.SuggestedCategoryId.Value);
                    if (matchedCategory != null)
                    {
                        SelectedCategory = matchedCategory;
                    }
                }
                else if (!string.IsNullOrEmpty(extractResult.Data.SuggestedCategoryName))
                {
                    var matchedCategory = Categories.FirstOrDefault(c =>
                        c.Name.Equals(extractResult.Data.SuggestedCategoryName, StringComparison.OrdinalIgnoreCase));
                    if (matchedCategory != null)
                    {
                        SelectedCategory = matchedCategory;
                    }
                }

                // Check currency mismatch
                if (!string.IsNullOrEmpty(extractResult.Data.Currency) &&
                    !extractResult.Data.Currency.Equals(Currency, StringComparison.OrdinalIgnoreCase))
                {
                    ExtractedReceiptCurrency = extractResult.Data.Currency;
                    ShowCurrencyMismatchWarning = true;
                }
                else
                {
                    ShowCurrencyMismatchWarning = false;
                }

                HasExtractedData = true;
                // Confidence is formatted as a whole-number percentage, so 0.87 shows as about 87
                // percent, with the exact layout set by the current culture.
                await DisplayAlert("Success", $"Receipt data extracted successfully! Confidence: {extractResult.Confidence:P0}", "OK");
            }
            else
            {
                ShowError(extractResult?.ErrorMessage ?? "Failed to extract receipt data. Please fill in the details manually.");
                // Even when extraction fails the form is revealed, so the user can type the
                // details over the already uploaded receipt.
                HasExtractedData = true;
            }
        }
        catch (UnauthorizedAccessException)
        {
            await Shell.Current.GoToAsync("//Login", true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error uploading and extracting receipt");
            ShowError("Failed to process receipt. Please try again or fill in details manually.");
            // The same applies to unexpected exceptions. An authorization failure instead sends
            // the user to login and leaves the form hidden.
            HasExtractedData = true;
        }
        finally
        {
            IsExtracting = false;
        }
    }

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        await SaveExpenseAsync();
    }

    /// <summary>
    /// Validation runs before any network call. In the manual flow the receipt is uploaded first
    /// and its URL is attached, and only then is the expense created. Any upload failure stops the
    /// save with the form left intact.
    /// </summary>
    private async Task SaveExpenseAsync()
    {
        try
        {
            if (!ValidateForm())
            {
                return;
            }

            IsLoading = true;
            LoadingMessage = "Saving expense...";

            // Upload receipt if a file is selected in the manual flow
            if (_creationFlow == ExpenseCreationFlow.Manual && _selectedFile != null && _fileBytes != null)
            {
                LoadingMessage = "Uploading receipt...";

                using var uploadStream = new MemoryStream(_fileBytes);
                var uploadResult = await _expenseApiClient.UploadReceiptAsync(
                    uploadStream,
                    _selectedFile.FileName,
                    _selectedFile.ContentType ?? "application/octet-stream");

                if (uploadResult == null || !uploadResult.Success)
                {
                    ShowError(uploadResult?.ErrorMessage ?? "Failed to upload receipt.");
                    return;
                }

                _uploadedReceiptUrl = uploadResult.Url;
                _uploadedReceiptFileName = uploadResult.OriginalFileName;
            }

            // Set receipt info
            _newExpense.ReceiptUrl = _uploadedReceiptUrl;
            _newExpense.ReceiptFileName = _uploadedReceiptFileName;
            _newExpense.Currency = Currency;

            // Ensure ExpenseDate is in UTC format
            _newExpense.ExpenseDate = DateTime.SpecifyKind(_newExpense.ExpenseDate.Date, DateTimeKind.Utc);

            LoadingMessage = "Creating expense...";
            var created = await _expenseApiClient.CreateAsync(_newExpense);

            // A null result counts as failure, and the page stays open with the form filled.
            if (created != null)
            {
                await DisplayAlert("Success", "Expense created successfully!", "OK");
                await Shell.Current.GoToAsync("//ExpensesList");
            }
            else
            {
                ShowError("Failed to create expense. Please try again.");
            }
        }
        catch (UnauthorizedAccessException)
        {
            await Shell.Current.GoToAsync("//Login", true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving expense");
            ShowError("Failed to save expense. Please try again.");
        }
        finally
        {
            IsLoading = false;
            LoadingMessage = string.Empty;
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure, which becomes the only error shown. The
    /// order is: amount greater than zero, then a category, then the receipt rule. A selected file
    /// counts as a receipt even before it is uploaded. Optional categories add no receipt check.
    /// </summary>
    private bool ValidateForm()
    {
        // Validate amount
        if (_newExpense.Amount == null || _newExpense.Amount <= 0)
        {
            ShowError("Amount is required and must be greater than 0.");
            return false;
        }

        // Validate category
        if (SelectedCategory == null)
        {
            ShowError("Please select a category.");
            return false;
        }

        // Validate receipt requirements
        if (SelectedCategory.ReceiptRequirementType == ReceiptRequirementType.Required &&
            _selectedFile == null &&
            string.IsNullOrEmpty(_uploadedReceiptUrl))
        {
            ShowError("A receipt is required for this expense category.");
            return false;
        }

        // For ReceiptOrDescription any one is enough: a selected file, an uploaded URL, or a
        // description that is not just whitespace.
        if (SelectedCategory.ReceiptRequirementType == ReceiptRequirementType.ReceiptOrDescription &&
            _selectedFile == null &&
            string.IsNullOrEmpty(_uploadedReceiptUrl) &&
            string.IsNullOrWhiteSpace(_newExpense.Description))
        {
            ShowError("Either a receipt or a description is required for this expense category.");
            return false;
        }

        HideError();
        return true;
    }

    private async void OnCancelClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//ExpensesList");
    }

    /// <summary>
    /// ErrorMessageLabel and ErrorFrame are elements named in the page's XAML. HideError only hides
    /// the frame and leaves the last message text in place.
    /// </summary>
    private void ShowError(string message)
    {
        ErrorMessageLabel.Text = message;
        ErrorFrame.IsVisible = true;
    }

    private void HideError()
    {
        ErrorFrame.IsVisible = false;
    }

    /// <summary>
    /// The new keyword hides the base page's event. Because the class lists INotifyPropertyChanged
    /// again, interface subscribers get this event, and only this class's OnPropertyChanged raises
    /// it.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
