/*
 * Checks the display rules and error paths directly, without driving screens, apart from the API
 * calls, which resolve clients from a session's service container. They cover the status colour
 * and note chosen for an expense and the colour converter's fallback. They also show that a
 * sign-in answer without a token fails and that every API client turns a missing or unaccepted
 * token into UnauthorizedAccessException.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Graphics;
using munificence.MoblieApp.Converters;
using munificence.MoblieApp.Dtos;
using munificence.MoblieApp.Services;
using munificence.MoblieApp.Views;
using munificence.Shared.Dtos;

namespace munificence.MoblieApp.Tests;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Statuses 0 to 3 each have their own colour, and any other id, such as 7, falls back to dark
    /// grey.
    /// </summary>
    [Theory]
    [InlineData(0, "#FFA726")]
    [InlineData(1, "#66BB6A")]
    [InlineData(2, "#EF5350")]
    [InlineData(3, "#42A5F5")]
    [InlineData(7, "#505050")]
    public void EachStatusHasItsColour(int statusId, string colour)
    {
        Assert.Equal(colour, new ExpenseDisplayItem(new ExpenseDto { StatusId = statusId }).StatusColorHex);
    }

    /// <summary>
    /// With a rejection reason always present, PaidOn wins over ApprovedOn and ApprovedOn wins over
    /// the rejection, so only one note shows.
    /// </summary>
    [Theory]
    [InlineData(true, true, "Paid on 20/11/2026")]
    [InlineData(false, true, "Approved on 28/11/2026")]
    [InlineData(false, false, "Rejected: Over budget")]
    public void OnlyOneNoteShows_PaidBeforeApprovedBeforeRejected(bool paid, bool approved, string note)
    {
        var item = new ExpenseDisplayItem(new ExpenseDto
        {
            PaidOn = paid ? new DateTime(2026, 11, 20) : null,
            ApprovedOn = approved ? new DateTime(2026, 11, 28) : null,
            RejectionReason = "Over budget"
        });

        // Each row has a note, so HasAdditionalInfo is true in all three.
        Assert.Equal((note, true), (item.AdditionalInfo, item.HasAdditionalInfo));
    }

    [Fact]
    public void AnExpenseWithoutANoteHidesIt()
    {
        Assert.False(new ExpenseDisplayItem(new ExpenseDto()).HasAdditionalInfo);
    }

    /// <summary>
    /// Only a hex string converts, while null and a non-string value both give grey #808080.
    /// </summary>
    [Theory]
    [InlineData("#EF5350", "#EF5350")]
    [InlineData(null, "#808080")]
    [InlineData(42, "#808080")]
    public void TheColorConverterReadsHexAndFallsBackToGray(object? value, string colour)
    {
        var converted = (Color)new ColorConverter().Convert(value, typeof(Color), null, System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(colour, converted.ToHex());
    }

    [Fact]
    public void ASuccessAnswerWithoutATokenIsAFailedSignIn()
    {
        // The handler answers 200 with this body to any request, so the failure comes only from
        // the empty token.
        var http = new HttpClient(new Answer("""{"token":"","organizationId":1}""")) { BaseAddress = new Uri("http://api.invalid/") };
        var auth = new AuthService(http, NullLogger<AuthService>.Instance);

        // A 200 answer alone is not enough: sign-in returns false, and the service stays
        // unauthenticated.
        Assert.False(Task.Run(() => auth.LoginAsync("a@b.c", "pw")).Result);
        Assert.False(auth.IsAuthenticated);
    }

    /// <summary>
    /// Each entry resolves its client from the given provider, so one theory covers every API call.
    /// </summary>
    public static TheoryData<Func<IServiceProvider, Task>> ApiCalls => new()
    {
        s => s.GetRequiredService<ExpenseApiClient>().GetAllAsync(1),
        s => s.GetRequiredService<ExpenseApiClient>().CreateAsync(new ExpenseCreateDto()),
        s => s.GetRequiredService<ExpenseApiClient>().UploadReceiptAsync(new MemoryStream([1]), "r.png", "image/png"),
        s => s.GetRequiredService<ExpenseApiClient>().ExtractReceiptDataAsync(new ReceiptExtractionRequestDto()),
        s => s.GetRequiredService<CategoryApiClient>().GetByOrganizationAsync(1)
    };

    [Theory]
    [MemberData(nameof(ApiCalls))]
    public void NoTokenAndAnUnauthorizedAnswerBecomeUnauthorizedAccess(Func<IServiceProvider, Task> send)
    {
        using var app = new AppSession();
        var services = app.Phone.Services;

        Assert.IsType<UnauthorizedAccessException>(Failure(() => send(services)));
        // After the first check, a token is set that the second call must still reject.
        services.GetRequiredService<AuthService>().SetToken("1.1.forged");
        Assert.IsType<UnauthorizedAccessException>(Failure(() => send(services)));
    }

    /// <summary>
    /// Returns the exception a call throws, or null if it completes.
    /// </summary>
    private static Exception? Failure(Func<Task> send)
    {
        try
        {
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException, so IsType sees UnauthorizedAccessException itself.
            Task.Run(send).GetAwaiter().GetResult();
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    private sealed class Answer(string json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
    }
}
