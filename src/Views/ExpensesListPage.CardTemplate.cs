/*
 * Builds the visual card for one expense entirely in code. It is a framed Grid of labels whose
 * text, colors and visibility are bound to properties of the item being shown. Colors and a
 * converter are fetched by key, first from the page's resources and then from the application's.
 * LoadDataTemplate returns the finished Frame typed as object. LookupResource throws when a key is
 * in neither dictionary, so every key used here must exist before a card is built.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace munificence.MoblieApp.Views;

public partial class ExpensesListPage : ContentPage
{
    /// <summary>
    /// Each call creates a fresh set of controls and sets no BindingContext, so all bindings
    /// resolve against whatever context the returned frame later receives or inherits.
    /// </summary>
    object LoadDataTemplate()
    {
        // Column 0 is Star and takes the remaining width, while column 1 is Auto and sizes to its
        // content, so the status badge and date keep their natural width and the amount and
        // category fill the rest.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            RowSpacing = 6,
            ColumnSpacing = 12
        };

        // Amount
        var amountLabel = new Label
        {
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)LookupResource("Primary"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(amountLabel, 0);
        Grid.SetColumn(amountLabel, 0);
        // "{0:C}" formats the amount as currency for the current culture, so 12.5 shows as
        // "$12.50" under en-US.
        amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", stringFormat: "{0:C}"));
        grid.Children.Add(amountLabel);

        // Status badge
        var statusLabel = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White
        };
        statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));

        var statusFrame = new Frame
        {
            Padding = new Thickness(10, 5),
            HasShadow = false,
            CornerRadius = 12,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(statusFrame, 0);
        Grid.SetColumn(statusFrame, 1);
        // The "ColorConverter" resource turns StatusColorHex into the badge background. The lookup
        // runs while the card is built, so a missing key throws before any card exists.
        statusFrame.SetBinding(VisualElement.BackgroundColorProperty,
            new Binding("StatusColorHex", converter: (IValueConverter)LookupResource("ColorConverter")));
        statusFrame.Content = statusLabel;
        grid.Children.Add(statusFrame);

        // Description
        var descriptionLabel = new Label
        {
            FontSize = 15,
            LineBreakMode = LineBreakMode.WordWrap,
            MaxLines = 2,
            Margin = new Thickness(0, 2, 0, 0)
        };
        Grid.SetRow(descriptionLabel, 1);
        // Spanning both columns gives the description the full card width, and MaxLines 2 with
        // word wrap caps it at two lines.
        Grid.SetColumnSpan(descriptionLabel, 2);
        descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
        descriptionLabel.SetAppThemeColor(Label.TextColorProperty,
            (Color)LookupResource("Gray900"), (Color)LookupResource("Gray100"));
        grid.Children.Add(descriptionLabel);

        // Category
        var categoryLabel = new Label
        {
            FontSize = 13
        };
        Grid.SetRow(categoryLabel, 2);
        Grid.SetColumn(categoryLabel, 0);
        categoryLabel.SetBinding(Label.TextProperty, new Binding("CategoryName"));
        categoryLabel.SetAppThemeColor(Label.TextColorProperty,
            (Color)LookupResource("Gray600"), (Color)LookupResource("Gray300"));
        grid.Children.Add(categoryLabel);

        // Date
        var dateLabel = new Label
        {
            FontSize = 13,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetRow(dateLabel, 2);
        Grid.SetColumn(dateLabel, 1);
        // The "dd MMM yyyy" custom format takes its month abbreviation from the current culture.
        dateLabel.SetBinding(Label.TextProperty, new Binding("ExpenseDate", stringFormat: "{0:dd MMM yyyy}"));
        dateLabel.SetAppThemeColor(Label.TextColorProperty,
            (Color)LookupResource("Gray600"), (Color)LookupResource("Gray300"));
        grid.Children.Add(dateLabel);

        // Additional info
        var additionalInfoLabel = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Italic,
            Margin = new Thickness(0, 2, 0, 0)
        };
        Grid.SetRow(additionalInfoLabel, 3);
        Grid.SetColumnSpan(additionalInfoLabel, 2);
        additionalInfoLabel.SetBinding(Label.TextProperty, new Binding("AdditionalInfo"));
        additionalInfoLabel.SetAppThemeColor(Label.TextColorProperty,
            (Color)LookupResource("Gray500"), (Color)LookupResource("Gray400"));
        // The label's visibility follows HasAdditionalInfo, so row 3 shows only when that value is
        // true.
        additionalInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAdditionalInfo"));
        grid.Children.Add(additionalInfoLabel);

        var frame = new Frame
        {
            Padding = new Thickness(15),
            HasShadow = true,
            CornerRadius = 10,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // The background switches between the "White" and "OffBlack" resources as the app theme
        // changes between light and dark.
        frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
            (Color)LookupResource("White"), (Color)LookupResource("OffBlack"));
        frame.Content = grid;

        return frame;
    }

    /// <summary>
    /// The page's own Resources are searched first, so a page key shadows an application key with
    /// the same name. Callers cast the returned object directly, so a key holding the wrong type
    /// fails at their cast, not here.
    /// </summary>
    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        // Application.Current is checked for null, so when no application exists the search skips
        // to the exception.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
