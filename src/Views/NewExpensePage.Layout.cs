/*
 * Builds the expense page's controls in code, binding their values and visibility by property name
 * to the binding context and wiring toolbar and button clicks to handlers.
 */
namespace munificence.MoblieApp.Views;

public partial class NewExpensePage : ContentPage
{
    private Frame ErrorFrame = null!;
    private Label ErrorMessageLabel = null!;
    private Entry AmountEntry = null!;
    private DatePicker ExpenseDatePicker = null!;
    private Picker CategoryPicker = null!;
    private Editor DescriptionEditor = null!;

    private static Color ResourceColor(string key) => (Color)Application.Current!.Resources[key];

    private void InitializeComponent()
    {
        Title = "New Expense";

        var cancelItem = new ToolbarItem { Text = "Cancel", Order = ToolbarItemOrder.Primary };
        cancelItem.Clicked += OnCancelClicked;
        ToolbarItems.Add(cancelItem);

        var saveItem = new ToolbarItem { Text = "Save", Order = ToolbarItemOrder.Primary };
        saveItem.Clicked += OnSaveClicked;
        ToolbarItems.Add(saveItem);

        var root = new VerticalStackLayout { Padding = new Thickness(20), Spacing = 15 };

        // Error banner
        ErrorFrame = new Frame
        {
            IsVisible = false,
            Padding = new Thickness(12),
            CornerRadius = 8,
            BorderColor = Color.FromArgb("#EF5350")
        };
        ErrorFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#FFEBEE"), Color.FromArgb("#3E1012"));
        var errorRow = new HorizontalStackLayout { Spacing = 10 };
        errorRow.Children.Add(new Label
        {
            Text = "⚠",
            FontSize = 18,
            TextColor = Color.FromArgb("#EF5350"),
            VerticalOptions = LayoutOptions.Center
        });
        ErrorMessageLabel = new Label
        {
            FontSize = 14,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };
        ErrorMessageLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#C62828"), Color.FromArgb("#FF8A80"));
        errorRow.Children.Add(ErrorMessageLabel);
        ErrorFrame.Content = errorRow;
        root.Children.Add(ErrorFrame);

        // Loading state
        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        loadingIndicator.Color = ResourceColor("Primary");
        loadingIndicator.HorizontalOptions = LayoutOptions.Center;
        SemanticProperties.SetDescription(loadingIndicator, "Loading");
        root.Children.Add(loadingIndicator);

        var loadingLabel = new Label();
        loadingLabel.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
        loadingLabel.SetBinding(Label.TextProperty, "LoadingMessage");
        loadingLabel.HorizontalOptions = LayoutOptions.Center;
        loadingLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray500"), ResourceColor("Gray400"));
        root.Children.Add(loadingLabel);

        // Receipt upload section
        var uploadFrame = new Frame();
        uploadFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowUploadSection");
        uploadFrame.Padding = new Thickness(15);
        uploadFrame.HasShadow = true;
        uploadFrame.CornerRadius = 10;
        uploadFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("Gray100"), ResourceColor("Gray900"));

        var uploadStack = new VerticalStackLayout { Spacing = 10 };
        uploadStack.Children.Add(new Label
        {
            Text = "Upload Receipt",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold
        });

        var uploadHint = new Label { Text = "Select an image of your receipt to automatically extract expense details." };
        uploadHint.SetAppThemeColor(Label.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray300"));
        uploadStack.Children.Add(uploadHint);

        var selectButton = new Button { Text = "Select Receipt Image" };
        selectButton.Clicked += OnSelectFileClicked;
        selectButton.SetBinding(VisualElement.IsVisibleProperty, "HasNoFile");
        selectButton.BackgroundColor = ResourceColor("Primary");
        SemanticProperties.SetHint(selectButton, "Choose a receipt image to upload");
        uploadStack.Children.Add(selectButton);

        var fileFrame = new Frame();
        fileFrame.SetBinding(VisualElement.IsVisibleProperty, "HasFile");
        fileFrame.Padding = new Thickness(10);
        fileFrame.CornerRadius = 8;
        fileFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));

        var fileStack = new VerticalStackLayout { Spacing = 10 };

        var receiptPreview = new Image();
        receiptPreview.SetBinding(Image.SourceProperty, "ReceiptPreview");
        receiptPreview.SetBinding(VisualElement.IsVisibleProperty, "IsReceiptImage");
        receiptPreview.HeightRequest = 200;
        receiptPreview.Aspect = Aspect.AspectFit;
        SemanticProperties.SetDescription(receiptPreview, "Receipt image preview");
        fileStack.Children.Add(receiptPreview);

        var fileNameLabel = new Label();
        fileNameLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNotReceiptImage");
        fileNameLabel.SetBinding(Label.TextProperty, "SelectedFileName");
        fileNameLabel.FontAttributes = FontAttributes.Bold;
        fileNameLabel.HorizontalOptions = LayoutOptions.Center;
        fileStack.Children.Add(fileNameLabel);

        var removeRow = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
        var removeButton = new Button { Text = "Remove" };
        removeButton.Clicked += OnRemoveFileClicked;
        removeButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("Gray300"), ResourceColor("Gray600"));
        removeButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("Gray600"), ResourceColor("Gray200"));
        SemanticProperties.SetHint(removeButton, "Remove selected receipt");
        removeRow.Children.Add(removeButton);
        fileStack.Children.Add(removeRow);

        var extractingFrame = new Frame();
        extractingFrame.SetBinding(VisualElement.IsVisibleProperty, "IsExtracting");
        extractingFrame.Padding = new Thickness(10);
        extractingFrame.BackgroundColor = ResourceColor("Primary");
        extractingFrame.CornerRadius = 5;
        var extractingRow = new HorizontalStackLayout { Spacing = 10, HorizontalOptions = LayoutOptions.Center };
        extractingRow.Children.Add(new ActivityIndicator
        {
            IsRunning = true,
            Color = Colors.White,
            WidthRequest = 20,
            HeightRequest = 20
        });
        extractingRow.Children.Add(new Label { Text = "Extracting data...", TextColor = Colors.White });
        extractingFrame.Content = extractingRow;
        fileStack.Children.Add(extractingFrame);

        var extractedFrame = new Frame();
        extractedFrame.SetBinding(VisualElement.IsVisibleProperty, "HasExtractedData");
        extractedFrame.Padding = new Thickness(10);
        extractedFrame.BackgroundColor = Color.FromArgb("#66BB6A");
        extractedFrame.CornerRadius = 5;
        extractedFrame.Content = new Label
        {
            Text = "Data extracted successfully!",
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center
        };
        fileStack.Children.Add(extractedFrame);

        fileFrame.Content = fileStack;
        uploadStack.Children.Add(fileFrame);
        uploadFrame.Content = uploadStack;
        root.Children.Add(uploadFrame);

        // Expense form
        var formFrame = new Frame();
        formFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowExpenseForm");
        formFrame.Padding = new Thickness(15);
        formFrame.HasShadow = true;
        formFrame.CornerRadius = 10;
        formFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("OffBlack"));

        var formStack = new VerticalStackLayout { Spacing = 15 };
        formStack.Children.Add(new Label
        {
            Text = "Expense Details",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold
        });

        // Amount
        var amountStack = new VerticalStackLayout { Spacing = 5 };
        amountStack.Children.Add(new Label { Text = "Amount *", FontAttributes = FontAttributes.Bold });
        AmountEntry = new Entry { Placeholder = "0.00", Keyboard = Keyboard.Numeric };
        AmountEntry.SetBinding(Entry.TextProperty, new Binding("AmountText", BindingMode.TwoWay));
        SemanticProperties.SetDescription(AmountEntry, "Expense amount");
        amountStack.Children.Add(AmountEntry);
        formStack.Children.Add(amountStack);

        // Currency
        var currencyStack = new VerticalStackLayout { Spacing = 5 };
        currencyStack.Children.Add(new Label { Text = "Currency", FontAttributes = FontAttributes.Bold });

        var currencyGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8,
            VerticalOptions = LayoutOptions.Center
        };

        var currencyEntry = new Entry();
        currencyEntry.SetBinding(Entry.TextProperty, "Currency");
        currencyEntry.IsReadOnly = true;
        currencyEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("Gray100"), ResourceColor("Gray900"));
        SemanticProperties.SetDescription(currencyEntry, "Currency");
        currencyGrid.Add(currencyEntry, 0);

        var currencyInfo = new Image
        {
            Source = ImageSource.FromFile("info_circle.png"),
            WidthRequest = 20,
            HeightRequest = 20,
            VerticalOptions = LayoutOptions.Center
        };
        currencyInfo.SetBinding(SemanticProperties.DescriptionProperty, "CurrencyTooltipText");
        currencyGrid.Add(currencyInfo, 1);
        currencyStack.Children.Add(currencyGrid);

        var mismatchFrame = new Frame();
        mismatchFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowCurrencyMismatchWarning");
        mismatchFrame.Padding = new Thickness(12);
        mismatchFrame.CornerRadius = 8;
        mismatchFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#FFF3E0"), Color.FromArgb("#3E2C10"));
        mismatchFrame.BorderColor = Color.FromArgb("#FFA726");

        var mismatchLabel = new Label();
        mismatchLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#E65100"), Color.FromArgb("#FFB74D"));
        mismatchLabel.FontSize = 13;
        mismatchLabel.LineBreakMode = LineBreakMode.WordWrap;

        var mismatchText = new FormattedString();
        mismatchText.Spans.Add(new Span { Text = "Receipt currency detected as " });
        var detectedCurrencySpan = new Span();
        detectedCurrencySpan.SetBinding(Span.TextProperty, "ExtractedReceiptCurrency");
        detectedCurrencySpan.FontAttributes = FontAttributes.Bold;
        mismatchText.Spans.Add(detectedCurrencySpan);
        mismatchText.Spans.Add(new Span { Text = ". All expenses must be submitted in " });
        var requiredCurrencySpan = new Span();
        requiredCurrencySpan.SetBinding(Span.TextProperty, "Currency");
        requiredCurrencySpan.FontAttributes = FontAttributes.Bold;
        mismatchText.Spans.Add(requiredCurrencySpan);
        mismatchText.Spans.Add(new Span { Text = ", please convert the amount before submitting." });
        mismatchLabel.FormattedText = mismatchText;

        mismatchFrame.Content = mismatchLabel;
        currencyStack.Children.Add(mismatchFrame);
        formStack.Children.Add(currencyStack);

        // Date
        var dateStack = new VerticalStackLayout { Spacing = 5 };
        dateStack.Children.Add(new Label { Text = "Date *", FontAttributes = FontAttributes.Bold });
        ExpenseDatePicker = new DatePicker();
        ExpenseDatePicker.SetBinding(DatePicker.DateProperty, new Binding("ExpenseDate", BindingMode.TwoWay));
        ExpenseDatePicker.Format = "dd/MM/yyyy";
        SemanticProperties.SetDescription(ExpenseDatePicker, "Expense date");
        dateStack.Children.Add(ExpenseDatePicker);
        formStack.Children.Add(dateStack);

        // Category
        var categoryStack = new VerticalStackLayout { Spacing = 5 };
        categoryStack.Children.Add(new Label { Text = "Category *", FontAttributes = FontAttributes.Bold });
        CategoryPicker = new Picker { Title = "Select a category" };
        CategoryPicker.SetBinding(Picker.ItemsSourceProperty, "Categories");
        CategoryPicker.ItemDisplayBinding = new Binding("Name");
        CategoryPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCategory", BindingMode.TwoWay));
        SemanticProperties.SetDescription(CategoryPicker, "Expense category");
        categoryStack.Children.Add(CategoryPicker);

        var categoryBadge = new Frame();
        categoryBadge.SetBinding(VisualElement.IsVisibleProperty, "ShowCategoryBadge");
        categoryBadge.Padding = new Thickness(8, 4);
        categoryBadge.CornerRadius = 12;
        categoryBadge.SetBinding(VisualElement.BackgroundColorProperty, "CategoryBadgeColor");
        categoryBadge.HorizontalOptions = LayoutOptions.Start;
        var categoryBadgeLabel = new Label();
        categoryBadgeLabel.SetBinding(Label.TextProperty, "CategoryBadgeText");
        categoryBadgeLabel.TextColor = Colors.White;
        categoryBadgeLabel.FontSize = 12;
        categoryBadge.Content = categoryBadgeLabel;
        categoryStack.Children.Add(categoryBadge);
        formStack.Children.Add(categoryStack);

        // Description
        var descriptionStack = new VerticalStackLayout { Spacing = 5 };
        descriptionStack.Children.Add(new Label { Text = "Description", FontAttributes = FontAttributes.Bold });
        DescriptionEditor = new Editor { Placeholder = "Enter expense details..." };
        DescriptionEditor.SetBinding(Editor.TextProperty, new Binding("Description", BindingMode.TwoWay));
        DescriptionEditor.HeightRequest = 80;
        DescriptionEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        SemanticProperties.SetDescription(DescriptionEditor, "Expense description");
        descriptionStack.Children.Add(DescriptionEditor);
        formStack.Children.Add(descriptionStack);

        // Manual receipt attachment
        var manualReceiptStack = new VerticalStackLayout { Spacing = 5 };
        manualReceiptStack.SetBinding(VisualElement.IsVisibleProperty, "ShowManualReceiptSection");

        var receiptTitle = new FormattedString();
        receiptTitle.Spans.Add(new Span { Text = "Receipt" });
        var receiptRequiredSpan = new Span();
        receiptRequiredSpan.SetBinding(Span.TextProperty, "ReceiptRequiredIndicator");
        receiptTitle.Spans.Add(receiptRequiredSpan);
        manualReceiptStack.Children.Add(new Label
        {
            FontAttributes = FontAttributes.Bold,
            FormattedText = receiptTitle
        });

        var attachButton = new Button { Text = "Attach Receipt" };
        attachButton.Clicked += OnSelectFileClicked;
        attachButton.SetBinding(VisualElement.IsVisibleProperty, "HasNoFile");
        attachButton.BackgroundColor = ResourceColor("Primary");
        attachButton.TextColor = Colors.White;
        SemanticProperties.SetHint(attachButton, "Attach a receipt image");
        manualReceiptStack.Children.Add(attachButton);

        var attachedFrame = new Frame();
        attachedFrame.SetBinding(VisualElement.IsVisibleProperty, "HasFile");
        attachedFrame.Padding = new Thickness(10);
        attachedFrame.CornerRadius = 8;
        attachedFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("Gray100"), ResourceColor("Gray900"));

        var attachedRow = new HorizontalStackLayout { Spacing = 10 };

        var attachedThumbnail = new Image();
        attachedThumbnail.SetBinding(Image.SourceProperty, "ReceiptPreview");
        attachedThumbnail.SetBinding(VisualElement.IsVisibleProperty, "IsReceiptImage");
        attachedThumbnail.WidthRequest = 60;
        attachedThumbnail.HeightRequest = 60;
        attachedThumbnail.Aspect = Aspect.AspectFit;
        SemanticProperties.SetDescription(attachedThumbnail, "Attached receipt");
        attachedRow.Children.Add(attachedThumbnail);

        var attachedNameLabel = new Label();
        attachedNameLabel.SetBinding(Label.TextProperty, "SelectedFileName");
        attachedNameLabel.VerticalOptions = LayoutOptions.Center;
        attachedNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
        attachedRow.Children.Add(attachedNameLabel);

        var removeAttachedButton = new Button { Text = "X" };
        removeAttachedButton.Clicked += OnRemoveFileClicked;
        removeAttachedButton.BackgroundColor = Colors.Transparent;
        removeAttachedButton.SetAppThemeColor(Button.TextColorProperty, ResourceColor("Gray500"), ResourceColor("Gray400"));
        removeAttachedButton.MinimumWidthRequest = 44;
        removeAttachedButton.MinimumHeightRequest = 44;
        removeAttachedButton.Padding = new Thickness(8, 0);
        removeAttachedButton.VerticalOptions = LayoutOptions.Center;
        SemanticProperties.SetDescription(removeAttachedButton, "Remove receipt");
        SemanticProperties.SetHint(removeAttachedButton, "Remove attached receipt");
        attachedRow.Children.Add(removeAttachedButton);

        attachedFrame.Content = attachedRow;
        manualReceiptStack.Children.Add(attachedFrame);
        formStack.Children.Add(manualReceiptStack);

        formFrame.Content = formStack;
        root.Children.Add(formFrame);

        Content = new ScrollView { Content = root };
    }
}
