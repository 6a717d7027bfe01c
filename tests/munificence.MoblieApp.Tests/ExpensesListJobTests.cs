using munificence.Shared.Dtos;

namespace munificence.MoblieApp.Tests;

/// <summary>Jobs 7 to 15 of the expenses list.</summary>
public class ExpensesListJobTests
{
    /// <summary>
    /// Sorts the expected descriptions by where "| description |" first appears on the screen, then
    /// compares the result with the order given. The pipes tie each match to a whole card field.
    /// Example: with Team dinner at index 40 and Printer paper at index 10, the call with ("Team
    /// dinner", "Printer paper") sorts to [Printer paper, Team dinner], which differs, so the
    /// assertion fails.
    /// </summary>
    private static void AssertOrder(string screen, params string[] descriptions) =>
        Assert.Equal(descriptions, descriptions.OrderBy(d => screen.IndexOf($"| {d} |", StringComparison.Ordinal)));

    [Fact]
    public void TheListShowsTheOrganisationsExpensesAsCards()
    {
        using var app = new AppSession();

        var list = app.OpenList();
        Assert.Contains("Showing 5 expense(s)", list);
        Assert.Contains("¤310.00 | colour #EF5350 | Rejected | Team dinner | Meals | 25 Nov 2026 | Rejected: Over the per-person limit", list);
        Assert.DoesNotContain("Conference ticket", list);
    }

    [Fact]
    public void TheEmptyStateShowsWhenNothingMatches_AlsoAfterARefresh()
    {
        using var app = new AppSession();
        app.SignIn("someone@other.example", "Other2026!");

        // A pull reloads from the server, so the empty state has to survive that reload as well as
        // the filter change.
        Assert.Contains("No expenses found", app.Do("tap Filter: All", "choose Select Status = Rejected"));
        Assert.Contains("No expenses found", app.Do("pull"));
    }

    [Theory]
    [InlineData("Pending", "Train ticket to Brussels", "Printer paper")]
    [InlineData("Approved", "Hotel night in Lyon")]
    [InlineData("Rejected", "Team dinner")]
    [InlineData("Paid", "Taxi to client meeting")]
    [InlineData("All", "Train ticket to Brussels", "Printer paper", "Team dinner", "Hotel night in Lyon", "Taxi to client meeting")]
    public void TheFilterShowsOnlyThatStatus(string status, params string[] descriptions)
    {
        using var app = new AppSession();
        app.OpenList();

        // The filter goes to Paid first, so every case, "All" included, is a change away from
        // another filter. The button's label follows the current filter, so the second tap has to
        // name "Filter: Paid".
        var list = app.Do("tap Filter: All", "choose Select Status = Paid", "tap Filter: Paid", $"choose Select Status = {status}");
        Assert.Contains($"(Filter: {status})", list);
        Assert.Contains($"Showing {descriptions.Length} expense(s)", list);
        // The expected orders match the "Date (Newest First)" sort case below, because filtering
        // keeps the default sort. For example, Pending lists Train ticket before Printer paper.
        AssertOrder(list, descriptions);
    }

    [Theory]
    [InlineData("Date (Oldest First)", "Taxi to client meeting", "Hotel night in Lyon", "Team dinner", "Printer paper", "Train ticket to Brussels")]
    [InlineData("Amount (High to Low)", "Team dinner", "Hotel night in Lyon", "Train ticket to Brussels", "Taxi to client meeting", "Printer paper")]
    [InlineData("Amount (Low to High)", "Printer paper", "Taxi to client meeting", "Train ticket to Brussels", "Hotel night in Lyon", "Team dinner")]
    [InlineData("Status", "Printer paper", "Train ticket to Brussels", "Hotel night in Lyon", "Team dinner", "Taxi to client meeting")]
    [InlineData("Date (Newest First)", "Train ticket to Brussels", "Printer paper", "Team dinner", "Hotel night in Lyon", "Taxi to client meeting")]
    public void TheSortOrdersTheCards(string sort, params string[] descriptions)
    {
        using var app = new AppSession();
        app.OpenList();

        // Status is chosen first for the same reason as in the filter test, so the "Date (Newest
        // First)" case is a real change back.
        var list = app.Do("tap Sort: Date (Newest First)", "choose Select Sort = Status", "tap Sort: Status", $"choose Select Sort = {sort}");
        Assert.Contains($"(Sort: {sort})", list);
        AssertOrder(list, descriptions);
    }

    [Fact]
    public void TappingACardShowsItsDetails()
    {
        using var app = new AppSession();
        app.OpenList();

        // Card 3 under the default newest-first sort is Team dinner, after Train ticket and
        // Printer paper. The card shows its date as "25 Nov 2026", while this dialog shows it as
        // 25/11/2026.
        Assert.Contains($"--- Expense Details ---{Environment.NewLine}Amount: ¤310.00{Environment.NewLine}Description: Team dinner{Environment.NewLine}" +
                        $"Status: Rejected{Environment.NewLine}Date: 25/11/2026", app.Do("select 3"));
        Assert.DoesNotContain("Expense Details", app.Do("tap OK"));
    }

    [Fact]
    public void PullingReloadsFromTheServer()
    {
        using var app = new AppSession();
        app.OpenList();
        // The expense is added straight into the server's store, so only a pull can bring it into
        // the app. The result of TryAdd is discarded, so the "Showing 6" check is also what shows
        // the add went through.
        app.Store.TryAdd(app.Store.FindUser(AppSession.Email, AppSession.Password)!,
            new ExpenseCreateDto { Amount = 4.20m, CategoryId = 3, Description = "Stamps", ExpenseDate = new DateTime(2026, 12, 12) }, out _);

        var list = app.Do("pull");
        Assert.Contains("Showing 6 expense(s)", list);
        Assert.Contains("| Stamps |", list);
    }

    [Fact]
    public void TheWalkthroughIsTappedThroughAndDoesNotComeBackOnceFinished()
    {
        using var app = new AppSession();

        Assert.Contains("Your Expenses", app.SignIn());
        Assert.Contains("2 of 3", app.Do("tap Tap to continue"));
        var last = app.Do("tap Tap to continue");
        Assert.Contains("3 of 3", last);
        Assert.Contains("Tap to finish", last);
        Assert.DoesNotContain("of 3", app.Do("tap Tap to finish"));
        // Restart builds a new Phone on the same data folder, so the finished walkthrough has to
        // be remembered in the device's stored data. The "?" button can still reopen it at step 1.
        Assert.DoesNotContain("of 3", app.Restart());
        Assert.Contains("1 of 3", app.Do("tap ?"));
    }

    [Fact]
    public void TheChosenThemeIsAppliedSavedAndAppliedAgainAtTheNextStart()
    {
        using var app = new AppSession();
        app.OpenList();

        Assert.Contains("--- Theme (Current: System) ---", app.Do("tap Theme"));
        Assert.Contains("(theme: Dark)", app.Do("tap Dark"));
        // The theme comes back after a restart, so the choice has to be read again from the
        // device's stored data when the app starts.
        Assert.Contains("(theme: Dark)", app.Restart());
    }

    [Fact]
    public void LogoutClearsTheSession()
    {
        using var app = new AppSession();
        app.OpenList();

        Assert.Contains("=== Login ===", app.Do("tap Logout"));
        // Starting again on the same device data still opens the login screen, so logging out also
        // clears the stored session.
        Assert.Contains("=== Login ===", app.Restart());
    }

    [Fact]
    public void AccountRemovalIsRecordedOnlyWhenConfirmed()
    {
        using var app = new AppSession();
        app.OpenList();

        // Cancel goes back to the list and nothing is recorded. Only confirming sends the request,
        // which the server stores with kind "account-removal" and the signed-in user's email.
        Assert.Contains("=== My Expenses ===", app.Do("tap Remove my account", "tap Cancel"));
        Assert.Empty(app.Store.Requests);
        Assert.Contains("Your account removal request has been sent to your administrator.",
            app.Do("tap Remove my account", "tap Yes, remove my account"));
        Assert.Contains(app.Store.Requests, r => r is { Kind: "account-removal", Email: AppSession.Email });
        Assert.Contains("=== Login ===", app.Do("tap OK"));
        Assert.Contains("=== Login ===", app.Restart());
    }
}
