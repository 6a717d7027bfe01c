/*
 * Builds the expense list page in code: a toolbar, filter and sort panels, a bound expense list
 * with an empty state, and a new-expense dialog. The dialog and coach-mark overlay sit after the
 * pull-to-refresh content in one grid, so they draw on top of it.
 */
namespace munificence.MoblieApp.Views;

public partial class ExpensesListPage : ContentPage
{
    #region Layout

    private RefreshView RefreshView = null!;
    private Button FilterButton = null!;
    private Button SortButton = null!;
    private Frame FilterSection = null!;
    private Picker StatusFilterPicker = null!;
    private Frame SortSection = null!;
    private Picker SortPicker = null!;
    private ActivityIndicator LoadingIndicator = null!;
    private Label ErrorMessageLabel = null!;
    private Label ExpensesCountLabel = null!;
    private CollectionView ExpensesCollectionView = null!;
    private Grid NewExpenseDialogOverlay = null!;
    private munificence.MoblieApp.Views.Controls.CoachMarkOverlay CoachMarkOverlay = null!;

    /// <summary>
    /// Gives Transparent when there is no application, the key is missing, or its value is not a
    /// Color.
    /// </summary>
    private static Color ResourceColor(string key) =>
        Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color
            ? color
            : Colors.Transparent;

    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "ColorConverter", new munificence.MoblieApp.Converters.ColorConverter() }
        };

        Title = "My Expenses";

        // Toolbar
        var helpItem = new ToolbarItem { Text = "?", Order = ToolbarItemOrder.Primary };
        helpItem.Clicked += OnHelpClicked;
        ToolbarItems.Add(helpItem);

        var newItem = new ToolbarItem { Text = "New", Order = ToolbarItemOrder.Primary };
        newItem.Clicked += OnNewExpenseClicked;
        ToolbarItems.Add(newItem);

        var themeItem = new ToolbarItem { Text = "Theme", Order = ToolbarItemOrder.Secondary };
        themeItem.Clicked += OnThemeClicked;
        ToolbarItems.Add(themeItem);

        var removeAccountItem = new ToolbarItem { Text = "Remove my account", Order = ToolbarItemOrder.Secondary };
        removeAccountItem.Clicked += OnRemoveAccountClicked;
        ToolbarItems.Add(removeAccountItem);

        var logoutItem = new ToolbarItem { Text = "Logout", Order = ToolbarItemOrder.Secondary };
        logoutItem.Clicked += OnLogoutClicked;
        ToolbarItems.Add(logoutItem);

        // Pull to refresh
        RefreshView = new RefreshView();
        RefreshView.Refreshing += OnRefreshing;
        SemanticProperties.SetHint(RefreshView, "Pull to refresh expense list");

        var contentStack = new VerticalStackLayout { Padding = new Thickness(15), Spacing = 15 };

        // Filter and sort buttons
        var filterSortGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };

        FilterButton = new Button();
        FilterButton.SetBinding(Button.TextProperty, nameof(CurrentFilterText));
        FilterButton.Clicked += OnFilterButtonClicked;
        FilterButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        FilterButton.TextColor = ResourceColor("Primary");
        FilterButton.BorderColor = ResourceColor("Primary");
        FilterButton.BorderWidth = 1;
        FilterButton.CornerRadius = 8;
        FilterButton.Padding = new Thickness(10, 8);
        FilterButton.FontSize = 14;
        SemanticProperties.SetDescription(FilterButton, "Filter by status");
        SemanticProperties.SetHint(FilterButton, "Open filter options");
        filterSortGrid.Children.Add(FilterButton);

        SortButton = new Button();
        Grid.SetColumn(SortButton, 1);
        SortButton.SetBinding(Button.TextProperty, nameof(CurrentSortText));
        SortButton.Clicked += OnSortButtonClicked;
        SortButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        SortButton.TextColor = ResourceColor("Primary");
        SortButton.BorderColor = ResourceColor("Primary");
        SortButton.BorderWidth = 1;
        SortButton.CornerRadius = 8;
        SortButton.Padding = new Thickness(10, 8);
        SortButton.FontSize = 14;
        SemanticProperties.SetDescription(SortButton, "Sort");
        SemanticProperties.SetHint(SortButton, "Open sort options");
        filterSortGrid.Children.Add(SortButton);

        contentStack.Children.Add(filterSortGrid);

        // Filter section
        FilterSection = new Frame { Padding = new Thickness(15), HasShadow = true, CornerRadius = 8 };
        FilterSection.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        FilterSection.SetBinding(VisualElement.IsVisibleProperty, nameof(IsFilterExpanded));

        var filterStack = new VerticalStackLayout { Spacing = 8 };
        var filterLabel = new Label { Text = "Filter by Status", FontSize = 14, FontAttributes = FontAttributes.Bold };
        filterLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray900"), ResourceColor("Gray100"));
        filterStack.Children.Add(filterLabel);

        StatusFilterPicker = new Picker { Title = "Select Status" };
        StatusFilterPicker.SelectedIndexChanged += OnStatusFilterChanged;
        StatusFilterPicker.SetBinding(Picker.ItemsSourceProperty, nameof(StatusFilterOptions));
        StatusFilterPicker.ItemDisplayBinding = new Binding("DisplayName");
        SemanticProperties.SetDescription(StatusFilterPicker, "Filter by status");
        filterStack.Children.Add(StatusFilterPicker);

        FilterSection.Content = filterStack;
        contentStack.Children.Add(FilterSection);

        // Sort section
        SortSection = new Frame { Padding = new Thickness(15), HasShadow = true, CornerRadius = 8 };
        SortSection.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        SortSection.SetBinding(VisualElement.IsVisibleProperty, nameof(IsSortExpanded));

        var sortStack = new VerticalStackLayout { Spacing = 8 };
        var sortLabel = new Label { Text = "Sort by", FontSize = 14, FontAttributes = FontAttributes.Bold };
        sortLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray900"), ResourceColor("Gray100"));
        sortStack.Children.Add(sortLabel);

        SortPicker = new Picker { Title = "Select Sort" };
        SortPicker.SelectedIndexChanged += OnSortChanged;
        SortPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SortOptions));
        SortPicker.ItemDisplayBinding = new Binding("DisplayName");
        SemanticProperties.SetDescription(SortPicker, "Sort order");
        sortStack.Children.Add(SortPicker);

        SortSection.Content = sortStack;
        contentStack.Children.Add(SortSection);

        // Loading indicator
        LoadingIndicator = new ActivityIndicator();
        LoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(IsLoading));
        LoadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(IsLoading));
        LoadingIndicator.Color = ResourceColor("Primary");
        LoadingIndicator.HeightRequest = 50;
        SemanticProperties.SetDescription(LoadingIndicator, "Loading expenses");
        contentStack.Children.Add(LoadingIndicator);

        // Error message
        ErrorMessageLabel = new Label();
        ErrorMessageLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Red, Color.FromArgb("#FF6B6B"));
        ErrorMessageLabel.IsVisible = false;
        ErrorMessageLabel.FontSize = 14;
        ErrorMessageLabel.Margin = new Thickness(0, 10, 0, 0);
        contentStack.Children.Add(ErrorMessageLabel);

        // Expenses count
        ExpensesCountLabel = new Label();
        ExpensesCountLabel.SetBinding(Label.TextProperty, nameof(ExpensesCountText));
        ExpensesCountLabel.FontSize = 14;
        ExpensesCountLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray500"), ResourceColor("Gray400"));
        ExpensesCountLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(HasExpenses));
        contentStack.Children.Add(ExpensesCountLabel);

        // Expenses list
        ExpensesCollectionView = new CollectionView();
        ExpensesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(FilteredExpenses));
        ExpensesCollectionView.SelectionMode = SelectionMode.Single;
        ExpensesCollectionView.SelectionChanged += OnExpenseSelected;
        ExpensesCollectionView.SetBinding(VisualElement.IsVisibleProperty, nameof(HasExpenses));
        SemanticProperties.SetDescription(ExpensesCollectionView, "List of expenses");
        ExpensesCollectionView.ItemTemplate = new DataTemplate(LoadDataTemplate);
        contentStack.Children.Add(ExpensesCollectionView);

        // Empty state
        var emptyStateFrame = new Frame { Padding = new Thickness(30), HasShadow = true, CornerRadius = 10 };
        emptyStateFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("Gray100"), ResourceColor("Gray900"));
        emptyStateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsEmpty");

        var emptyStateStack = new VerticalStackLayout { Spacing = 10, HorizontalOptions = LayoutOptions.Center };

        var emptyTitleLabel = new Label { Text = "No expenses found", FontSize = 18, FontAttributes = FontAttributes.Bold };
        emptyTitleLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray300"));
        emptyTitleLabel.HorizontalOptions = LayoutOptions.Center;
        emptyStateStack.Children.Add(emptyTitleLabel);

        var emptyHintLabel = new Label { Text = "Try adjusting your filters or create a new expense", FontSize = 14 };
        emptyHintLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray300"));
        emptyHintLabel.HorizontalOptions = LayoutOptions.Center;
        emptyHintLabel.HorizontalTextAlignment = TextAlignment.Center;
        emptyStateStack.Children.Add(emptyHintLabel);

        emptyStateFrame.Content = emptyStateStack;
        contentStack.Children.Add(emptyStateFrame);

        RefreshView.Content = new ScrollView { Content = contentStack };

        // New expense dialog overlay
        NewExpenseDialogOverlay = new Grid
        {
            IsVisible = false,
            InputTransparent = false,
            BackgroundColor = Color.FromArgb("#80000000")
        };

        var dialogFrame = new Frame { Padding = new Thickness(24), CornerRadius = 12 };
        dialogFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        dialogFrame.HasShadow = true;
        dialogFrame.HorizontalOptions = LayoutOptions.Center;
        dialogFrame.VerticalOptions = LayoutOptions.Center;
        dialogFrame.MinimumWidthRequest = 300;
        dialogFrame.MaximumWidthRequest = 400;
        dialogFrame.Margin = new Thickness(20);

        var dialogStack = new VerticalStackLayout { Spacing = 20 };

        var dialogTitleLabel = new Label { Text = "How would you like to add your expense?", FontSize = 18, FontAttributes = FontAttributes.Bold };
        dialogTitleLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray900"), ResourceColor("Gray100"));
        dialogTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
        dialogTitleLabel.LineBreakMode = LineBreakMode.WordWrap;
        dialogStack.Children.Add(dialogTitleLabel);

        var optionsStack = new VerticalStackLayout { Spacing = 12 };

        var uploadReceiptButton = new Button { Text = "Upload Receipt & Extract" };
        uploadReceiptButton.Clicked += OnUploadReceiptClicked;
        uploadReceiptButton.BackgroundColor = ResourceColor("Primary");
        uploadReceiptButton.TextColor = Colors.White;
        uploadReceiptButton.FontSize = 16;
        uploadReceiptButton.CornerRadius = 8;
        uploadReceiptButton.Padding = new Thickness(16, 12);
        uploadReceiptButton.HeightRequest = 50;
        SemanticProperties.SetHint(uploadReceiptButton, "Add expense by uploading a receipt");
        optionsStack.Children.Add(uploadReceiptButton);

        var recommendedLabel = new Label { Text = "Recommended", FontSize = 12 };
        recommendedLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray300"));
        recommendedLabel.HorizontalOptions = LayoutOptions.Center;
        recommendedLabel.Margin = new Thickness(0, -8, 0, 0);
        optionsStack.Children.Add(recommendedLabel);

        var manualEntryButton = new Button { Text = "Enter Details Manually" };
        manualEntryButton.Clicked += OnManualEntryClicked;
        manualEntryButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));
        manualEntryButton.TextColor = ResourceColor("Primary");
        manualEntryButton.BorderColor = ResourceColor("Primary");
        manualEntryButton.BorderWidth = 1;
        manualEntryButton.FontSize = 16;
        manualEntryButton.CornerRadius = 8;
        manualEntryButton.Padding = new Thickness(16, 12);
        manualEntryButton.HeightRequest = 50;
        SemanticProperties.SetHint(manualEntryButton, "Add expense by entering details manually");
        optionsStack.Children.Add(manualEntryButton);

        dialogStack.Children.Add(optionsStack);

        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.Clicked += OnDialogCancelClicked;
        cancelButton.BackgroundColor = Colors.Transparent;
        cancelButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray300"));
        cancelButton.FontSize = 14;
        cancelButton.MinimumHeightRequest = 44;
        SemanticProperties.SetHint(cancelButton, "Close without adding expense");
        dialogStack.Children.Add(cancelButton);

        dialogFrame.Content = dialogStack;
        NewExpenseDialogOverlay.Children.Add(dialogFrame);

        // Coach marks
        CoachMarkOverlay = new munificence.MoblieApp.Views.Controls.CoachMarkOverlay();

        var rootGrid = new Grid();
        rootGrid.Children.Add(RefreshView);
        rootGrid.Children.Add(NewExpenseDialogOverlay);
        rootGrid.Children.Add(CoachMarkOverlay);

        Content = rootGrid;
    }

    #endregion
}
