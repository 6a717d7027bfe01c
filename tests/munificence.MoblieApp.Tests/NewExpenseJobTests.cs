/*
 * Drives the new-expense page the way a user would and checks both the rendered screen text and
 * the expenses that reach app.Store. Each test opens the expense list and picks manual entry or
 * receipt upload from the New prompt. It then sends type, choose, date, file and tap commands
 * through Do. A fresh session holds six expenses, so a successful save raises the store to seven.
 */
using munificence.MoblieApp.Views;

namespace munificence.MoblieApp.Tests;

/// <summary>Jobs 16 to 18 of NewExpensePage, and the rules that saving rests on.</summary>
public class NewExpenseJobTests
{
    /// <summary>
    /// Its amount, date, description and category reappear in the pre-filled form, and its USD
    /// currency triggers the EUR warning.
    /// </summary>
    private const string ReceiptText = "Merchant: Cafe Nord\nAmount: 23.40\nDate: 2026-12-05\nDescription: Client lunch\nCategory: Meals\nCurrency: USD\n";

    /// <summary>
    /// Every manual-entry test starts here; the returned screen is the empty form, whose category
    /// picker already shows Travel.
    /// </summary>
    private static string OpenManualForm(AppSession app)
    {
        app.OpenList();
        return app.Do("tap New", "tap Enter Details Manually");
    }

    [Fact]
    public void ATypedInExpenseIsSavedWithItsReceiptAndListed()
    {
        using var app = new AppSession();

        var form = OpenManualForm(app);
        // Because the picker starts on Travel, saving without choosing a category stores
        // CategoryId 1 and falls under Travel's receipt rule.
        Assert.Contains("{Select a category: Travel}  options: Travel, Meals, Office Supplies" + Environment.NewLine, form);
        Assert.Contains("Receipt Required", form);
        // Attaching takes two steps: the file command stages the image, and the tap uploads it,
        // after which the screen shows a receipt name.
        Assert.Contains("receipt-", app.Do($"file {app.Receipt("a taxi receipt")}", "tap Attach Receipt"));
        // "0.00" is the amount field's placeholder, and the commands use it as the field's label.
        Assert.Contains("Expense created successfully!", app.Do("type 0.00 = 42.10", "date Expense date = 2026-12-09", "tap Save"));

        var list = app.Do("tap OK");
        Assert.Contains("Showing 6 expense(s)", list);
        // The list writes amounts with the generic currency sign ¤ and dates as dd MMM yyyy, while
        // the form shows dd/MM/yyyy.
        Assert.Contains("¤42.10 | colour #FFA726 | Pending | Travel | 09 Dec 2026", list);
        var saved = app.Store.Expenses[^1];
        // Currency is EUR although the test never chose one, and only the date part of ExpenseDate
        // is compared, so any time of day is ignored.
        Assert.Equal((42.10m, 1, "EUR", new DateTime(2026, 12, 9)), (saved.Amount, saved.CategoryId, saved.Currency, saved.ExpenseDate.Date));
        Assert.NotNull(saved.ReceiptUrl);
    }

    [Fact]
    public void AnUploadedReceiptPreFillsTheFormAndWarnsOfItsCurrency()
    {
        using var app = new AppSession();
        app.OpenList();
        // Choosing upload first shows the image picker, not the form.
        Assert.DoesNotContain("Expense Details", app.Do("tap New", "tap Upload Receipt & Extract"));

        var form = app.Do($"file {app.Receipt(ReceiptText)}", "tap Select Receipt Image");
        Assert.Contains("Receipt data extracted successfully!", form);
        Assert.Contains("[0.00: 23.40]", form);
        Assert.Contains("{Expense date: 05/12/2026}", form);
        Assert.Contains("{Select a category: Meals}", form);
        Assert.Contains("[Enter expense details...: Client lunch]", form);
        Assert.Contains("Receipt currency detected as USD. All expenses must be submitted in EUR", form);

        // The first OK dismisses the extraction message, so Save can then be tapped on the form.
        Assert.Contains("Expense created successfully!", app.Do("tap OK", "tap Save"));
        Assert.Contains("| Client lunch | Meals | 05 Dec 2026", app.Do("tap OK"));
        Assert.Equal((23.40m, 2), (app.Store.Expenses[^1].Amount, app.Store.Expenses[^1].CategoryId));
        Assert.NotNull(app.Store.Expenses[^1].ReceiptUrl);
    }

    [Fact]
    public void AFailedExtractionShowsTheErrorAndStillOpensTheForm()
    {
        using var app = new AppSession();
        app.OpenList();

        // This text contains none of the receipt fields, so extraction fails, yet the form still
        // opens for manual entry.
        var form = app.Do("tap New", "tap Upload Receipt & Extract", $"file {app.Receipt("no receipt lines")}", "tap Select Receipt Image");
        Assert.Contains("Failed to extract receipt data", form);
        Assert.Contains("Expense Details", form);
    }

    [Fact]
    public void CancelSavesNothing()
    {
        using var app = new AppSession();
        app.OpenList();

        // Cancel on the choice prompt closes it, and Cancel on a half-filled form returns to the
        // list with the store still at six.
        Assert.DoesNotContain("How would you like to add your expense?", app.Do("tap New", "tap Cancel"));
        Assert.Contains("=== My Expenses ===", app.Do("tap New", "tap Enter Details Manually", "type 0.00 = 9", "tap Cancel"));
        Assert.Equal(6, app.Store.Expenses.Count);
    }

    /// <summary>
    /// Rows hit the checks in order: an empty or negative amount, then a missing category. Travel
    /// needs a receipt, Meals needs a receipt or a non-blank description, and Office Supplies needs
    /// neither.
    /// </summary>
    [Theory]
    [InlineData("", "Office Supplies", "", "Amount is required and must be greater than 0.")]
    [InlineData("-5", "Office Supplies", "", "Amount is required and must be greater than 0.")]
    [InlineData("12", null, "", "Please select a category.")]
    [InlineData("12", "Travel", "", "A receipt is required for this expense category.")]
    [InlineData("12", "Meals", "   ", "Either a receipt or a description is required for this expense category.")]
    [InlineData("12", "Office Supplies", "", "Expense created successfully!")]
    public void SavingChecksTheAmountTheCategoryAndItsReceiptRule(string amount, string? category, string description, string expected)
    {
        using var app = new AppSession();
        OpenManualForm(app);
        // A null category still chooses Travel here and is cleared on the page below.
        app.Do($"type 0.00 = {amount}", $"choose Select a category = {category ?? "Travel"}");
        // Typed text is trimmed by the device, and no user can clear the category: both are set
        // on the page's bound properties.
        var page = (NewExpensePage)app.Phone.CurrentPage;
        page.Description = description;
        if (category == null)
            page.SelectedCategory = null;

        Assert.Contains(expected, app.Do("tap Save"));
        // Only a successful save adds an expense, taking the count from six to seven.
        Assert.Equal(expected.StartsWith("Expense created") ? 7 : 6, app.Store.Expenses.Count);
    }

    /// <summary>
    /// "1,234.50" reads as 1234.50 because the invariant culture treats the comma as a group
    /// separator. "12.5|abc" types 12.5 and then abc, which fails to parse, so 12.5 is kept.
    /// </summary>
    [Theory]
    [InlineData("1,234.50", 1234.50)]
    [InlineData("12.5|abc", 12.5)]
    public void TheAmountIsReadInTheInvariantCultureAndKeepsTheLastGoodValue(string typed, decimal saved)
    {
        using var app = new AppSession();
        OpenManualForm(app);
        // Each part separated by | is typed in turn into the amount field.
        foreach (var text in typed.Split('|'))
            app.Do($"type 0.00 = {text}");

        app.Do("choose Select a category = Office Supplies", "tap Save");
        Assert.Equal(saved, app.Store.Expenses[^1].Amount);
    }
}
