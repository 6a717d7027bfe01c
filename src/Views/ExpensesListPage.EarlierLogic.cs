using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using munificence.MoblieApp.Models;
using munificence.MoblieApp.Services;
#if EXPENSES_LIST_V1
using munificence.MoblieApp.Services.ApiClient;
using munificence.MoblieApp.Shared.Models;
using munificence.MoblieApp.Shared.Services;
#endif

namespace munificence.MoblieApp.Views;

public partial class ExpensesListPage : ContentPage, INotifyPropertyChanged
{
// The page's earlier logic, replaced by ExpensesListPage.xaml.cs; kept out of the build.
#if EXPENSES_LIST_V1
    private readonly ApiClient _apiClient;
    private readonly IExpenseService _expenseService;
    private readonly INavigationService _navigationService;
    private readonly ICameraService _cameraService;
    private readonly IAuthService _authService;

    // All expenses from API
    private List<ApiExpense> _allExpenses = new();

    // Filtered/sorted expenses for display
    private List<ApiExpense> _filteredExpenses = new();

    // Sources for dropdowns
    private List<ExpenseCategoryOption> _categoryOptions = new();
    private List<ExpenseStatusOption> _statusOptions = new();
    private List<SortOption> _sortOptions = new();

    // Current filter state
    private int? _statusFilterId;

    // Current sort state
    private SortOption? _currentSortOption;
    private bool _sortDescending = false;

    /// <summary>
    /// Setters raise change notification even when the value is unchanged.
    /// </summary>
    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    private bool _isFilterExpanded;
    public bool IsFilterExpanded
    {
        get => _isFilterExpanded;
        set
        {
            _isFilterExpanded = value;
            OnPropertyChanged(nameof(IsFilterExpanded));
        }
    }

    private bool _isSortExpanded;
    public bool IsSortExpanded
    {
        get => _isSortExpanded;
        set
        {
            _isSortExpanded = value;
            OnPropertyChanged(nameof(IsSortExpanded));
        }
    }

    private string _currentFilterText = "Filter";
    public string CurrentFilterText
    {
        get => _currentFilterText;
        set
        {
            _currentFilterText = value;
            OnPropertyChanged(nameof(CurrentFilterText));
        }
    }

    private string _currentSortText = "Sort";
    public string CurrentSortText
    {
        get => _currentSortText;
        set
        {
            _currentSortText = value;
            OnPropertyChanged(nameof(CurrentSortText));
        }
    }

    private string _expensesCountText = "0 expenses";
    public string ExpensesCountText
    {
        get => _expensesCountText;
        set
        {
            _expensesCountText = value;
            OnPropertyChanged(nameof(ExpensesCountText));
        }
    }

    public List<ApiExpense> FilteredExpenses
    {
        get => _filteredExpenses;
        private set
        {
            // Replacing the list raises both FilteredExpenses and HasExpenses, because visibility
            // bindings depend on HasExpenses.
            _filteredExpenses = value;
            OnPropertyChanged(nameof(FilteredExpenses));
            OnPropertyChanged(nameof(HasExpenses));
        }
    }

    public List<ExpenseStatusOption> StatusFilterOptions => _statusOptions;

    public List<SortOption> SortOptions => _sortOptions;

    /// <summary>
    /// Derived from FilteredExpenses on every read. Code that replaces or filters the list must
    /// raise HasExpenses so the count label and list visibility follow.
    /// </summary>
    public bool HasExpenses => FilteredExpenses.Any();

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
            ErrorMessageLabel.Text = value;
            ErrorMessageLabel.IsVisible = !string.IsNullOrEmpty(value);
        }
    }

    public ExpensesListPage(
        ApiClient apiClient,
        IExpenseService expenseService,
        INavigationService navigationService,
        ICameraService cameraService,
        IAuthService authService)
    {
        InitializeComponent();

        // Every dependency is checked for null before use; a null service fails construction
        // instead of failing later in a handler.
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        _expenseService = expenseService ?? throw new ArgumentNullException(nameof(expenseService));
        _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        _cameraService = cameraService ?? throw new ArgumentNullException(nameof(cameraService));
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));

        // Build sort options with enum values for API
        _sortOptions = new List<SortOption>
        {
            new SortOption { DisplayName = "Date (Newest First)", ApiValue = nameof(ExpenseSortBy.Date) },
            new SortOption { DisplayName = "Date (Oldest First)", ApiValue = nameof(ExpenseSortBy.Date) },
            new SortOption { DisplayName = "Amount (High to Low)", ApiValue = nameof(ExpenseSortBy.Amount) },
            new SortOption { DisplayName = "Amount (Low to High)", ApiValue = nameof(ExpenseSortBy.Amount) },
            new SortOption { DisplayName = "Category (A-Z)", ApiValue = nameof(ExpenseSortBy.Category) },
            new SortOption { DisplayName = "Status (A-Z)", ApiValue = nameof(ExpenseSortBy.Status) },
            new SortOption { DisplayName = "Merchant (A-Z)", ApiValue = nameof(ExpenseSortBy.Merchant) }
        };
        // The first entry, "Date (Newest First)", is the default sort, so the list starts newest
        // first before the user picks anything from SortPicker.
        _currentSortOption = _sortOptions[0];
        BindingContext = this;

        // Load categories and statuses FIRST, then expenses
        _ = InitializeAndLoadDataAsync();
    }

    /// <summary>
    /// Load categories and statuses from API first, then load expenses
    /// </summary>
    private async Task InitializeAndLoadDataAsync()
    {
        // Categories and statuses load before expenses. A failure in either is only logged, so
        // expenses still load using whatever option lists were already held.
        await LoadCategoriesAsync();
        await LoadStatusesAsync();
        LoadExpensesInternal();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Refresh expenses when page appears
        _ = RefreshExpensesAsync();
    }

    /// <summary>
    /// Load expense categories from API
    /// </summary>
    private async Task LoadCategoriesAsync()
    {
        try
        {
            // If this call throws, _categoryOptions keeps its earlier contents, which is an empty
            // list on first load.
            _categoryOptions = await _apiClient.GetCategoriesAsync();
            Debug.WriteLine($"[ExpensesListPage] Loaded {_categoryOptions.Count} categories from API");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error loading categories: {ex.Message}");
        }
    }

    /// <summary>
    /// Load expense statuses from API
    /// </summary>
    private async Task LoadStatusesAsync()
    {
        try
        {
            _statusOptions = await _apiClient.GetStatusesAsync();
            OnPropertyChanged(nameof(StatusFilterOptions));
            Debug.WriteLine($"[ExpensesListPage] Loaded {_statusOptions.Count} statuses from API");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error loading statuses: {ex.Message}");
        }
    }

    /// <summary>
    /// Load expenses from the expense service (local or API, depending on auth state)
    /// </summary>
    private void LoadExpensesInternal()
    {
        try
        {
            // This runs synchronously on the caller's thread, so IsLoading is set and cleared
            // within one call.
            IsLoading = true;
            ErrorMessage = null;

            // Use the expense service which handles auth internally
            _allExpenses = _expenseService.GetExpenses();

            Debug.WriteLine($"[ExpensesListPage] Loaded {_allExpenses.Count} expenses");

            RefreshExpensesDisplay();
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error loading expenses: {ex.Message}";
            Debug.WriteLine($"[ExpensesListPage] Error: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            UpdateExpensesCountText();
            OnPropertyChanged(nameof(HasExpenses));
        }
    }

    /// <summary>
    /// Load expenses from API (called by refresh button)
    /// </summary>
    private async Task RefreshExpensesAsync()
    {
        try
        {
            IsLoading = true;
            ErrorMessage = null;

            // Check if user is authenticated
            if (!_authService.IsAuthenticated)
            {
                // Not logged in - use local data only
                Debug.WriteLine($"[ExpensesListPage] User not logged in, using local storage only");
                ErrorMessage = null;
                LoadExpensesInternal();
                return;
            }

            // Check connectivity
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Reload categories and statuses first
                await LoadCategoriesAsync();
                await LoadStatusesAsync();

                // User is logged in and has internet - fetch from API
                _allExpenses = await _expenseService.GetExpensesAsync();
                Debug.WriteLine($"[ExpensesListPage] Loaded {_allExpenses.Count} expenses from API");
                ErrorMessage = null; // Clear any previous error
            }
            else
            {
                // No internet - use local data silently
                Debug.WriteLine($"[ExpensesListPage] No internet, using local storage");
                ErrorMessage = null; // Don't show error to user
            }

            RefreshExpensesDisplay();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error refreshing: {ex.Message}");

            // Fall back to local/mock data. It clears ErrorMessage when it loads, so the notice
            // is set afterwards, unless the fallback failed too.
            LoadExpensesInternal();
            ErrorMessage ??= "Unable to load latest expenses. Showing cached data.";
        }
        finally
        {
            IsLoading = false;
            UpdateExpensesCountText();
            OnPropertyChanged(nameof(HasExpenses));
        }
    }

    /// <summary>
    /// Refresh the displayed expenses based on filters and sorting
    /// </summary>
    private void RefreshExpensesDisplay()
    {
        // With no status filter, displayed is the same list instance as _allExpenses. Only the
        // Where branch builds a copy, so whatever ApplySorting returns becomes FilteredExpenses.
        var displayed = _allExpenses;

        // Apply status filter
        if (_statusFilterId.HasValue)
        {
            displayed = displayed
                .Where(e => e.StatusId == _statusFilterId.Value)
                .ToList();
        }

        // Apply sorting using enum-based sort
        if (_currentSortOption != null)
        {
            // An ApiValue that does not parse as an ExpenseSortBy falls back to Date rather than
            // leaving the list unsorted.
            var sortBy = Enum.TryParse<ExpenseSortBy>(_currentSortOption.ApiValue, out var sort)
                ? sort
                : ExpenseSortBy.Date;

            // Ensure descending is honored for the first (newest) option
            var descending = _currentSortOption.DisplayName.Contains("Newest", StringComparison.OrdinalIgnoreCase)
                ? true
                : _sortDescending;

            displayed = _expenseService.ApplySorting(displayed, sortBy, descending);
        }

        FilteredExpenses = displayed;
    }

    /// <summary>
    /// Update the expenses count display
    /// </summary>
    private void UpdateExpensesCountText()
    {
        var count = FilteredExpenses.Count;
        // Singular only for exactly one item: 1 gives "1 expense", while 0 gives "0 expenses" and
        // 5 gives "5 expenses".
        ExpensesCountText = count == 1 ? "1 expense" : $"{count} expenses";
    }

    #region Button Handlers

    private async void OnNewExpenseClicked(object sender, EventArgs e)
    {
        // Check if user is logged in
        if (!_authService.IsAuthenticated)
        {
            await DisplayAlert(
                "Login Required",
                "Please login to create and manage expenses. Test expenses will be stored locally until you login.",
                "OK"
            );
            return;
        }

        // Show simple inline expense dialog (like the old new_expense.html)
        ShowNewExpenseDialog();
    }

    private void ShowNewExpenseDialog()
    {
        // Show the inline dialog overlay
        NewExpenseDialogOverlay.IsVisible = true;

        System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Showing new expense dialog");
    }

    private void HideNewExpenseDialog()
    {
        // Hide the inline dialog overlay
        NewExpenseDialogOverlay.IsVisible = false;

        System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Hiding new expense dialog");
    }

    private void OnDialogCancelClicked(object sender, EventArgs e)
    {
        HideNewExpenseDialog();
    }

    private async void OnUploadReceiptClicked(object sender, EventArgs e)
    {
        try
        {
            System.Diagnostics.Debug.WriteLine("[ExpensesListPage] OnUploadReceiptClicked START - Uploading receipt");

            HideNewExpenseDialog();
            // Yields briefly after hiding the overlay and before opening the camera.
            await Task.Delay(50);

            System.Diagnostics.Debug.WriteLine("[ExpensesListPage] About to call CapturePhotoAsync");

            // Capture photo (in test mode, returns mock image path)
            var capturedImage = await _cameraService.CapturePhotoAsync();

            System.Diagnostics.Debug.WriteLine($"[ExpensesListPage] CapturePhotoAsync returned: {capturedImage?.FileName ?? "NULL"}");

            if (capturedImage != null)
            {
                // Create a new expense entry
                var newExpense = new ApiExpense
                {
                    ExpenseId = new Random().Next(10000, 99999),
                    MerchantAddress = StaticExpenseLoader.GetRandomAddress(),
                    Currency = "AUD",
                    Attachment = capturedImage.FileName
                };

                // Set default values from static data
                if (StaticExpenseLoader.CategoryOptions.Count > 0)
                {
                    newExpense.CategoryId = StaticExpenseLoader.CategoryOptions[0].Id;
                }

                if (StaticExpenseLoader.StatusOptions.Count > 0)
                {
                    newExpense.StatusId = StaticExpenseLoader.StatusOptions[0].Id;
                }

                // Show edit details dialog with the scanned receipt
                var (editResult, _) = await _expenseService.ShowExpenseDetailsDialogAsync(newExpense);

                if (editResult)
                {
                    System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Expense saved from receipt - reloading list");

                    // Give file system time to sync
                    await Task.Delay(200);

                    // Reload expenses
                    LoadExpensesInternal();

                    // Call diagnostic to verify persistence
                    _expenseService.DiagnoseFileStatus();
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("[ExpensesListPage] No photo captured");
                await DisplayAlert("Info", "No photo captured", "OK");
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error capturing receipt: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"[ExpensesListPage] Stack trace: {ex.StackTrace}");
            await DisplayAlert("Error", $"Failed to capture receipt: {ex.Message}", "OK");
        }
    }

    private async void OnManualEntryClicked(object sender, EventArgs e)
    {
        try
        {
            System.Diagnostics.Debug.WriteLine("[ExpensesListPage] OnManualEntryClicked START - Closing dialog and opening manual entry");

            HideNewExpenseDialog();
            await Task.Delay(50);

            System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Dialog hidden, opening detail modal");

            // Create new empty expense
            var newExpense = new ApiExpense
            {
                ExpenseId = 0, // New expense
                Currency = "AUD"
            };

            // Set default category and status
            if (StaticExpenseLoader.CategoryOptions.Count > 0)
            {
                newExpense.CategoryId = StaticExpenseLoader.CategoryOptions[0].Id;
            }

            if (StaticExpenseLoader.StatusOptions.Count > 0)
            {
                newExpense.StatusId = StaticExpenseLoader.StatusOptions[0].Id;
            }

            // Show expense details dialog
            var (editResult, _) = await _expenseService.ShowExpenseDetailsDialogAsync(newExpense);

            if (editResult)
            {
                System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Expense created successfully - reloading list");

                // Give file system time to sync
                await Task.Delay(200);

                // Reload expenses
                LoadExpensesInternal();

                // Call diagnostic to verify persistence
                _expenseService.DiagnoseFileStatus();
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error creating manual expense: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"[ExpensesListPage] Stack trace: {ex.StackTrace}");
            await DisplayAlert("Error", $"Failed to create expense: {ex.Message}", "OK");
        }
    }

    private async void OnRefreshClicked(object sender, EventArgs e)
    {
        try
        {
            // RefreshExpensesAsync handles its own errors, so this alert only appears for
            // exceptions thrown outside its try block.
            await RefreshExpensesAsync();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error refreshing: {ex.Message}");
            await DisplayAlert("Error", "Failed to refresh expenses", "OK");
        }
    }

    private void OnFilterButtonClicked(object sender, EventArgs e)
    {
        IsFilterExpanded = !IsFilterExpanded;
    }

    private void OnSortButtonClicked(object sender, EventArgs e)
    {
        IsSortExpanded = !IsSortExpanded;
    }

    private void OnHelpClicked(object sender, EventArgs e)
    {
        CoachMarkOverlay.ShowOverlay();
    }

    private void OnStatusFilterChanged(object sender, EventArgs e)
    {
        // SelectedIndex is -1 when the picker is cleared, which means no status filter.
        if (StatusFilterPicker.SelectedIndex < 0)
        {
            _statusFilterId = null;
            CurrentFilterText = "Filter: All";
        }
        else
        {
            // The picker's items are StatusFilterOptions, that is _statusOptions itself, so index n
            // selects _statusOptions[n].
            var selectedStatus = _statusOptions[StatusFilterPicker.SelectedIndex];
            _statusFilterId = selectedStatus.Id;
            CurrentFilterText = $"Filter: {selectedStatus.DisplayName}";
        }

        RefreshExpensesDisplay();
        UpdateExpensesCountText();
        OnPropertyChanged(nameof(HasExpenses));
    }

    private void OnSortChanged(object sender, EventArgs e)
    {
        // An index outside SortOptions keeps the previous sort option, but the list is still
        // re-sorted and recounted below.
        if (SortPicker.SelectedIndex >= 0 && SortPicker.SelectedIndex < _sortOptions.Count)
        {
            _currentSortOption = _sortOptions[SortPicker.SelectedIndex];
            _sortDescending = _currentSortOption.DisplayName.Contains("High to Low", StringComparison.OrdinalIgnoreCase);
            CurrentSortText = $"Sort: {_currentSortOption.DisplayName}";
        }

        RefreshExpensesDisplay();
        UpdateExpensesCountText();
    }

    private void OnExpenseSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is not ApiExpense expense)
            return;

        // Clear selection
        ((CollectionView)sender).SelectedItem = null;

        // Show expense details dialog using the service
        _expenseService.ShowExpenseDetailsDialogAsync(expense)
            .ContinueWith(async task =>
            {
                if (task.IsFaulted)
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Error", "Failed to open expense", "OK"));
                    return;
                }
                var (success, message) = await task;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (success)
                    {
                        System.Diagnostics.Debug.WriteLine("[ExpensesListPage] Expense dialog returned success - reloading list");

                        // Give file system time to sync
                        await Task.Delay(200);

                        // Reload expenses
                        LoadExpensesInternal();

                        // Call diagnostic to verify persistence
                        _expenseService.DiagnoseFileStatus();
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"[ExpensesListPage] Expense dialog cancelled or failed [message: {message}]");
                    }
                });
            });
    }

    private async void OnLogoutClicked(object sender, EventArgs e)
    {
        try
        {
            Debug.WriteLine("[ExpensesListPage] Logout clicked");

            // Check if user is currently logged in
            if (!_expenseService.IsLoggedIn)
            {
                Debug.WriteLine("[ExpensesListPage] User is not logged in");
                await DisplayAlert("Info", "You are not currently logged in.", "OK");
                return;
            }

            // Debug: Log all Preferences keys FIRST to see what's stored
            Debug.WriteLine("[ExpensesListPage] === DEBUG: Checking Preferences storage ===");
            // Only keys present in Preferences are written; the session cookie is logged as SET or
            // EMPTY, never its value.
            var prefsKeys = new[] { "user_id", "username", "email", "first_name", "last_name", "role", "avatar" };
            foreach (var key in prefsKeys)
            {
                if (Preferences.ContainsKey(key))
                {
                    var value = Preferences.Get(key, "NOT FOUND");
                    Debug.WriteLine($"  {key} = {value}");
                }
            }
            Debug.WriteLine($"  session_cookie = {(string.IsNullOrEmpty(_apiClient.SessionCookie) ? "EMPTY" : "SET")}");
            Debug.WriteLine("[ExpensesListPage] === END DEBUG ===");

            // Confirm logout
            bool confirmed = await DisplayAlert("Logout",
                "Are you sure you want to logout? You will be redirected to the login page.",
                "Logout", "Cancel");

            if (!confirmed)
            {
                Debug.WriteLine("[ExpensesListPage] Logout cancelled by user");
                return;
            }

            Debug.WriteLine("[ExpensesListPage] User confirmed logout");

            // Call backend logout service to sign out locally and on server
            await _expenseService.LogoutAsync();
            Debug.WriteLine("[ExpensesListPage] Backend logout completed");

            // Verify logout was successful
            if (_expenseService.IsLoggedIn)
            {
                Debug.WriteLine("[ExpensesListPage] WARNING: User still marked as logged in after logout!");
            }
            else
            {
                Debug.WriteLine("[ExpensesListPage] VERIFIED: User successfully logged out - session cookie cleared from backend");
            }

            // Navigate to login page - retry if needed
            Debug.WriteLine("[ExpensesListPage] Navigating to login page");
            // Navigation is tried twice, 500 ms apart. A second failure is logged and swallowed,
            // so the outer catch does not report a logout error.
            try
            {
                await _navigationService.NavigateToAsync("//login");
                Debug.WriteLine("[ExpensesListPage] Navigation to login page completed successfully");
            }
            catch (Exception navEx)
            {
                Debug.WriteLine($"[ExpensesListPage] First navigation attempt failed: {navEx.Message}");
                Debug.WriteLine("[ExpensesListPage] Retrying navigation to login page...");

                // Wait a moment for UI to settle, then retry
                await Task.Delay(500);
                try
                {
                    await _navigationService.NavigateToAsync("//login");
                    Debug.WriteLine("[ExpensesListPage] Retry navigation successful");
                }
                catch (Exception retryEx)
                {
                    Debug.WriteLine($"[ExpensesListPage] Retry navigation also failed: {retryEx.Message}");
                    // Continue - logout was successful even if navigation failed
                    // User will see cached page but they are logged out
                }
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error during logout: {ex.Message}");
            Debug.WriteLine($"[ExpensesListPage] Stack trace: {ex.StackTrace}");
            await DisplayAlert("Error", "Failed to logout", "OK");
        }
    }

    private async void OnRemoveAccountClicked(object sender, EventArgs e)
    {
        try
        {
            Debug.WriteLine("[ExpensesListPage] Remove account clicked");

            // Get current user info
            var currentUser = _apiClient.GetCurrentUserInfo();
            if (currentUser == null)
            {
                await DisplayAlert("Info", "No user is currently logged in.", "OK");
                return;
            }

            // First and last name are joined and trimmed. If both are empty, the result is "", so
            // Username is used instead.
            string fullName = $"{currentUser.FirstName} {currentUser.LastName}".Trim();
            fullName = string.IsNullOrEmpty(fullName) ? currentUser.Username : fullName;

            // Ask for confirmation with password
            var confirmPage = new ConfirmPasswordPage(fullName)
            {
                Title = "Step 1: Confirm Password"
            };

            // The page is wrapped in a NavigationPage so the modal has its own navigation stack
            // and shows the Title.
            await Navigation.PushModalAsync(new NavigationPage(confirmPage));

            // Note: Password confirmation will be handled in the ConfirmPasswordPage
            // which will eventually navigate to success page or show error
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error during remove account: {ex.Message}");
            await DisplayAlert("Error", "Failed to process request", "OK");
        }
    }

    private async void OnThemeClicked(object sender, EventArgs e)
    {
        try
        {
            Debug.WriteLine("[ExpensesListPage] Theme button clicked");

            string currentTheme = Preferences.Get("app_theme", "light");
            // Any stored value other than "dark" switches to dark; with nothing stored, the
            // default "light" also switches to dark.
            string newTheme = currentTheme == "dark" ? "light" : "dark";
            // The preference is saved before the theme is applied, so a failure while applying
            // still leaves the new choice stored.
            Preferences.Set("app_theme", newTheme);
            Debug.WriteLine($"[ExpensesListPage] Theme toggled from {currentTheme} to {newTheme}");
            await App.SetAndApplyThemeAsync(newTheme);
            Application.Current?.Resources.MergedDictionaries.Add(newTheme == "dark" ? new munificence.MoblieApp.Resources.Styles.DarkTheme() : new munificence.MoblieApp.Resources.Styles.LightTheme());
            Debug.WriteLine($"[ExpensesListPage] App Colors - PrimaryColor: {Microsoft.Maui.Controls.Application.Current?.Resources["Primary"]}, White: {Microsoft.Maui.Controls.Application.Current?.Resources["White"]}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[ExpensesListPage] Error toggling theme: {ex.Message}");
            await DisplayAlert("Error", "Failed to change theme", "OK");
        }
    }

    private async void OnRefreshing(object sender, EventArgs e)
    {
        await RefreshExpensesAsync();
        // RefreshExpensesAsync catches its own exceptions, so the pull-to-refresh spinner is
        // always reset here.
        RefreshView.IsRefreshing = false;
    }

    #endregion

    #region INotifyPropertyChanged

    /// <summary>
    /// Declared with new, this event and OnPropertyChanged hide the BindableObject members.
    /// Notifications raised through them reach only subscribers of this event.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the caller's name when none is passed; every setter here passes
    /// nameof explicitly.
    /// </summary>
    protected new void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
#endif
}
