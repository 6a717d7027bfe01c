/*
 * Displays the signed-in user's expenses as a filterable, sortable list, binds the page to itself
 * and offers new-expense, theme, help, logout and account-removal actions. Each appearance on the
 * current Shell page runs auth checks under a semaphore, then loads expenses from the API into an
 * unfiltered collection. Every filter, sort or reload then rebuilds the displayed collection from
 * that list. The _isNavigatingAway flag is shared by the appearance, logout and account-removal
 * paths, so a load does not start while the page is heading to the login route.
 */
using Microsoft.Extensions.Logging;
using munificence.MoblieApp.Services;
using munificence.Shared.Data;
using munificence.Shared.Dtos;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace munificence.MoblieApp.Views;

public partial class ExpensesListPage : ContentPage, INotifyPropertyChanged
{
    private readonly AuthService _authService;
    private readonly ExpenseApiClient _expenseApiClient;
    private readonly ILogger<ExpensesListPage> _logger;
    
    /// <summary>
    /// Unfiltered copy of the last successful API result; every filter or sort change is recomputed
    /// from this list.
    /// </summary>
    private ObservableCollection<ExpenseDto> _allExpenses = new();
    /// <summary>
    /// Displayed items, refilled in place by ApplyFiltersAndSort rather than replaced, so the
    /// FilteredExpenses setter's notifications are not triggered that way.
    /// </summary>
    private ObservableCollection<ExpenseDisplayItem> _filteredExpenses = new();
    
    private bool _isLoading;
    private bool _isRefreshing;
    /// <summary>
    /// Null means no status filter, which matches the "All" option.
    /// </summary>
    private ExpenseStatus? _selectedStatusFilter;
    private SortOption? _selectedSort;

    public List<StatusFilterOption> StatusFilterOptions { get; set; } = new();
    public List<SortOption> SortOptions { get; set; } = new();

    public ExpensesListPage(AuthService authService, ExpenseApiClient expenseApiClient, ILogger<ExpensesListPage> logger)
    {
        // Runs before InitializeFilterAndSortOptions because that method uses the XAML-named
        // pickers, which exist only after this call.
        InitializeComponent();
        _authService = authService;
        _expenseApiClient = expenseApiClient;
        _logger = logger;
        
        BindingContext = this;
        InitializeFilterAndSortOptions();
    }

    public ObservableCollection<ExpenseDisplayItem> FilteredExpenses
    {
        get => _filteredExpenses;
        set
        {
            _filteredExpenses = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasExpenses));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(ExpensesCountText));
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set { _isLoading = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsEmpty)); }
    }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        set { _isRefreshing = value; OnPropertyChanged(); }
    }

    public bool HasExpenses => FilteredExpenses.Count > 0;
    /// <summary>
    /// False while loading, so the empty state stays hidden during a fetch even though the list is
    /// still empty.
    /// </summary>
    public bool IsEmpty => !IsLoading && FilteredExpenses.Count == 0;
    public string ExpensesCountText => $"Showing {FilteredExpenses.Count} expense(s)";

    /// <summary>Tracks whether we're navigating away to prevent duplicate logout/login navigation</summary>
    private bool _isNavigatingAway;
    
    /// <summary>Prevents rapid navigation attempts</summary>
    private SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Clears the flag so that leaving the page does not block the next appearance from loading
    /// data.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _isNavigatingAway = false;
    }

    /// <summary>
    /// The semaphore is tried with a zero timeout, so an overlapping appearance returns at once
    /// instead of queuing a second load. The checks are repeated after each await because the
    /// current page or auth state may change while awaiting.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // Prevent navigation if we're already navigating away
        if (_isNavigatingAway)
            return;
        
        // Only proceed if this page is actually current
        if (Shell.Current.CurrentPage != this)
            return;
        
        // Use semaphore to ensure only one navigation check runs at a time
        if (!await _navigationSemaphore.WaitAsync(0)) // Don't wait, just check if available
            return;
        
        try
        {
            // Check again after acquiring semaphore
            if (_isNavigatingAway)
                return;
                
            // Verify page is still current after acquiring semaphore
            if (Shell.Current.CurrentPage != this)
                return;
            
            // Verify we have authentication before loading data
            if (!_authService.IsAuthenticated)
            {
                // Authentication might still be loading: wait for the restore to end, so a session
                // that it brings back loads the list on this appearance.
                await _authService.InitializeAsync();
                
                // If still not authenticated, stop here
                if (!_authService.IsAuthenticated)
                    return;
            }
            else
            {
                // On the already-authenticated path, initialization is still awaited before
                // loading.
                await _authService.InitializeAsync();
            }
            
            // Final check before loading data
            if (_isNavigatingAway)
                return;
                
            if (Shell.Current.CurrentPage != this)
                return;
            
            // Re-read here because the awaited initialization may have changed the auth state.
            if (!_authService.IsAuthenticated)
                return;
            
            await LoadExpensesAsync();
            
            // Show walkthrough for first-time users
            if (!Preferences.Get("has_seen_walkthrough", false))
                StartWalkthrough();
        }
        finally
        {
            // Reached only after the semaphore was acquired, since the early returns above the try
            // never enter it; the count check keeps the release from exceeding the maximum of one.
            if (_navigationSemaphore.CurrentCount == 0)
                _navigationSemaphore.Release();
        }
    }

    private void InitializeFilterAndSortOptions()
    {
        StatusFilterOptions = new List<StatusFilterOption>
        {
            new StatusFilterOption { DisplayName = "All", Status = null },
            new StatusFilterOption { DisplayName = "Pending", Status = ExpenseStatus.Pending },
            new StatusFilterOption { DisplayName = "Approved", Status = ExpenseStatus.Approved },
            new StatusFilterOption { DisplayName = "Paid", Status = ExpenseStatus.Paid },
            new StatusFilterOption { DisplayName = "Rejected", Status = ExpenseStatus.Rejected }
        };

        SortOptions = new List<SortOption>
        {
            new SortOption { DisplayName = "Date (Newest First)", SortType = SortType.DateDescending },
            new SortOption { DisplayName = "Date (Oldest First)", SortType = SortType.DateAscending },
            new SortOption { DisplayName = "Amount (High to Low)", SortType = SortType.AmountDescending },
            new SortOption { DisplayName = "Amount (Low to High)", SortType = SortType.AmountAscending },
            new SortOption { DisplayName = "Status", SortType = SortType.Status }
        };

        StatusFilterPicker.ItemsSource = StatusFilterOptions;
        SortPicker.ItemsSource = SortOptions;
        // Index 0 selects "All" and "Date (Newest First)"; _selectedSort is also set directly so
        // sorting has a value even before any picker event arrives.
        StatusFilterPicker.SelectedIndex = 0;
        SortPicker.SelectedIndex = 0;
        _selectedSort = SortOptions[0];
    }

    /// <summary>
    /// When the API call throws, _allExpenses is not cleared, because Clear runs only after the
    /// await returns, so the previous list stays on screen under the error message.
    /// </summary>
    private async Task LoadExpensesAsync()
    {
        try
        {
            IsLoading = true;
            ErrorMessageLabel.IsVisible = false;

            // The second argument is passed as null.
            var expenses = await _expenseApiClient.GetAllAsync(_authService.OrganizationId, null);
            _allExpenses.Clear();
            foreach (var expense in expenses) _allExpenses.Add(expense);
            ApplyFiltersAndSort();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading expenses");
            ShowError("Failed to load expenses. Please try again.");
        }
        finally
        {
            // Both flags are reset whether the load succeeds or fails, which also ends a
            // pull-to-refresh started by OnRefreshing.
            IsLoading = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Filters by status, then sorts. For example, with the Approved filter and "Amount (High to
    /// Low)", only items whose StatusId equals (int)ExpenseStatus.Approved remain, largest amount
    /// first. LINQ ordering is stable, so ties such as equal StatusId keep the API order.
    /// </summary>
    private void ApplyFiltersAndSort()
    {
        IEnumerable<ExpenseDto> filtered = _allExpenses.AsEnumerable();
        if (_selectedStatusFilter.HasValue)
            filtered = filtered.Where(e => e.StatusId == (int)_selectedStatusFilter.Value);

        if (_selectedSort != null)
        {
            filtered = _selectedSort.SortType switch
            {
                SortType.DateDescending => filtered.OrderByDescending(e => e.ExpenseDate),
                SortType.DateAscending => filtered.OrderBy(e => e.ExpenseDate),
                SortType.AmountDescending => filtered.OrderByDescending(e => e.Amount),
                SortType.AmountAscending => filtered.OrderBy(e => e.Amount),
                SortType.Status => filtered.OrderBy(e => e.StatusId),
                _ => filtered.OrderByDescending(e => e.ExpenseDate)
            };
        }
        else
            filtered = filtered.OrderByDescending(e => e.ExpenseDate);

        // Materialized before Clear so the query over _allExpenses is fully evaluated before the
        // bound collection changes.
        var displayItems = filtered.Select(e => new ExpenseDisplayItem(e)).ToList();
        FilteredExpenses.Clear();
        foreach (var item in displayItems) FilteredExpenses.Add(item);
        // Raised by hand because clearing and re-adding items does not go through the
        // FilteredExpenses setter that normally raises these.
        OnPropertyChanged(nameof(HasExpenses));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(ExpensesCountText));
    }

    /// <summary>
    /// Selecting an option applies it at once, refreshes the filter label and collapses the filter
    /// panel; a non-StatusFilterOption or null selection is ignored.
    /// </summary>
    private void OnStatusFilterChanged(object sender, EventArgs e)
    {
        if (StatusFilterPicker.SelectedItem is StatusFilterOption selected)
        {
            _selectedStatusFilter = selected.Status;
            ApplyFiltersAndSort();
            OnPropertyChanged(nameof(CurrentFilterText));
            IsFilterExpanded = false;
        }
    }

    /// <summary>
    /// Mirrors the status handler for the sort picker, collapsing the sort panel after applying.
    /// </summary>
    private void OnSortChanged(object sender, EventArgs e)
    {
        if (SortPicker.SelectedItem is SortOption selected)
        {
            _selectedSort = selected;
            ApplyFiltersAndSort();
            OnPropertyChanged(nameof(CurrentSortText));
            IsSortExpanded = false;
        }
    }

    // Filter/Sort State
    private bool _isFilterExpanded;
    public bool IsFilterExpanded
    {
        get => _isFilterExpanded;
        set { _isFilterExpanded = value; OnPropertyChanged(); }
    }

    private bool _isSortExpanded;
    public bool IsSortExpanded
    {
        get => _isSortExpanded;
        set { _isSortExpanded = value; OnPropertyChanged(); }
    }
    
    /// <summary>
    /// The null Status of the "All" option matches a null _selectedStatusFilter, so no filter reads
    /// "Filter: All".
    /// </summary>
    public string CurrentFilterText => $"Filter: {StatusFilterOptions.FirstOrDefault(o => o.Status == _selectedStatusFilter)?.DisplayName ?? "All"}";
    public string CurrentSortText => $"Sort: {_selectedSort?.DisplayName ?? "Date (Newest First)"}";

    /// <summary>
    /// The filter and sort panels are mutually exclusive: opening one closes the other, while
    /// closing one leaves the other as it was.
    /// </summary>
    private void OnFilterButtonClicked(object sender, EventArgs e)
    {
        IsFilterExpanded = !IsFilterExpanded;
        if (IsFilterExpanded) IsSortExpanded = false;
    }

    private void OnSortButtonClicked(object sender, EventArgs e)
    {
        IsSortExpanded = !IsSortExpanded;
        if (IsSortExpanded) IsFilterExpanded = false;
    }

    private async void OnExpenseSelected(object sender, SelectionChangedEventArgs e)
    {
        // A null or empty selection fails this pattern test, so the event raised by clearing
        // SelectedItem below does nothing.
        if (e.CurrentSelection.FirstOrDefault() is ExpenseDisplayItem item)
        {
            // Cleared so that tapping the same expense again raises a new selection change and
            // reopens the details.
            ExpensesCollectionView.SelectedItem = null;
            // The amount uses the current culture's currency format, while the date is always
            // day/month/year.
            await DisplayAlert("Expense Details",
                $"Amount: {item.Amount:C}\n" +
                $"Description: {item.Description}\n" +
                $"Status: {item.Status}\n" +
                $"Date: {item.ExpenseDate:dd/MM/yyyy}",
                "OK");
        }
    }

    private void OnNewExpenseClicked(object sender, EventArgs e)
    {
        // Shows a chooser overlay; the two handlers below hide it and open the same route with a
        // different flow query value.
        NewExpenseDialogOverlay.IsVisible = true;
    }

    private async void OnUploadReceiptClicked(object sender, EventArgs e)
    {
        NewExpenseDialogOverlay.IsVisible = false;
        await Shell.Current.GoToAsync("//NewExpense?flow=UploadForExtraction");
    }

    private async void OnManualEntryClicked(object sender, EventArgs e)
    {
        NewExpenseDialogOverlay.IsVisible = false;
        await Shell.Current.GoToAsync("//NewExpense?flow=Manual");
    }

    private void OnDialogCancelClicked(object sender, EventArgs e)
    {
        NewExpenseDialogOverlay.IsVisible = false;
    }

    /// <summary>
    /// Asks for confirmation, sends the removal request, then logs out and returns to the login
    /// route only when the request reports success.
    /// </summary>
    private async void OnRemoveAccountClicked(object sender, EventArgs e)
    {
        var confirm = await DisplayAlert(
            "Remove Account",
            "Are you sure you want to request account removal? Your administrator will be notified and your account will be deactivated.",
            "Yes, remove my account",
            "Cancel");

        if (!confirm)
            return;

        try
        {
            var (success, error) = await _authService.RequestAccountRemovalAsync();

            if (success)
            {
                await DisplayAlert("Request Sent", "Your account removal request has been sent to your administrator.", "OK");
                // Set before logout so that OnAppearing and OnLogoutClicked bail out while the
                // logout and navigation are in progress.
                _isNavigatingAway = true;
                await _authService.LogoutAsync();
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.GoToAsync("//Login", true);
                });
                // This is reached only if logout and navigation did not throw; the catch below
                // clears the flag when they do.
                _isNavigatingAway = false;
            }
            else
            {
                _logger.LogError("Account removal request failed: {Message}", error);
                // The error text returned by the auth service is shown to the user as is.
                await DisplayAlert("Error", error, "OK");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error requesting account removal");
            // Cleared so that a failed removal leaves the page able to load and log out again.
            _isNavigatingAway = false;
            await DisplayAlert("Error", "An error occurred. Please try again.", "OK");
        }
    }

    /// <summary>
    /// A click while the flag is already set is ignored, so repeated taps do not start a second
    /// logout.
    /// </summary>
    private async void OnLogoutClicked(object sender, EventArgs e)
    {
        if (_isNavigatingAway)
            return;

        try
        {
            _isNavigatingAway = true;
            await _authService.LogoutAsync();
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync("//Login", true);
            });
        }
        catch (Exception ex)
        {
            // Navigation to login is still attempted after a failed logout, so the user leaves
            // this page either way.
            _logger.LogError(ex, "Error during logout");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync("//Login", true);
            });
        }
        finally
        {
            // Reset whether logout succeeded or failed, so the page can act again if it is shown
            // later.
            _isNavigatingAway = false;
        }
    }

    private async void OnThemeClicked(object sender, EventArgs e)
    {
        var currentTheme = ThemeService.GetSavedTheme();
        var action = await DisplayActionSheet(
            $"Theme (Current: {currentTheme})",
            "Cancel",
            null,
            "Light", "Dark", "System");

        // The action sheet returns null when dismissed without a choice, so both null and "Cancel"
        // leave the theme unchanged.
        if (action != null && action != "Cancel")
        {
            ThemeService.SaveAndApplyTheme(action);
        }
    }

    private void OnHelpClicked(object sender, EventArgs e)
    {
        StartWalkthrough();
    }

    /// <summary>
    /// Builds a fixed three-step coach-mark tour; it is started from OnAppearing for first-time
    /// users and from the Help button at any time.
    /// </summary>
    private void StartWalkthrough()
    {
        var steps = new List<Models.CoachMarkStep>
        {
            new Models.CoachMarkStep
            {
                Title = "Your Expenses",
                Description = "This is where all your submitted expenses appear. Pull down to refresh the list.",
                Position = Models.CoachMarkPosition.Center
            },
            new Models.CoachMarkStep
            {
                Title = "Filter & Sort",
                Description = "Use the Filter and Sort buttons to narrow down expenses by status or change the sort order.",
                Position = Models.CoachMarkPosition.Top
            },
            new Models.CoachMarkStep
            {
                Title = "Add an Expense",
                Description = "Tap \"New\" in the toolbar to submit a new expense. You can upload a receipt for automatic extraction or enter details manually.",
                Position = Models.CoachMarkPosition.Top
            }
        };

        // Removing before adding leaves one handler attached, however often Help is tapped.
        CoachMarkOverlay.Completed -= OnWalkthroughCompleted;
        CoachMarkOverlay.Completed += OnWalkthroughCompleted;
        CoachMarkOverlay.Start(steps);
    }

    /// <summary>
    /// Runs only when the overlay reports completion, so a tour left unfinished starts again on the
    /// next appearance.
    /// </summary>
    private void OnWalkthroughCompleted(object? sender, EventArgs e)
    {
        Preferences.Set("has_seen_walkthrough", true);
    }

    private void ShowError(string message)
    {
        ErrorMessageLabel.Text = message;
        ErrorMessageLabel.IsVisible = true;
    }

    /// <summary>
    /// LoadExpensesAsync already clears IsRefreshing in its finally block; the control's own flag
    /// is also cleared directly after the load.
    /// </summary>
    private async void OnRefreshing(object sender, EventArgs e)
    {
        IsRefreshing = true;
        await LoadExpensesAsync();
        RefreshView.IsRefreshing = false;
    }

    /// <summary>
    /// Declared with new so this class has its own event. Because INotifyPropertyChanged is listed
    /// again on the class, the interface maps to this event rather than the inherited one.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raises only the event declared above; the calling property's name is supplied by
    /// CallerMemberName when no name is passed.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
