/*
 * Code-behind for a page that sends a password-reset request for a typed email and shows the auth
 * service's reply in a colored label. A click trims and checks the input, disables the form while
 * the call is in flight, and re-enables it whatever the outcome.
 */
using Microsoft.Extensions.Logging;
using munificence.MoblieApp.Services;

namespace munificence.MoblieApp.Views;

public partial class ForgotPasswordPage : ContentPage
{
    private readonly AuthService _authService;
    private readonly ILogger<ForgotPasswordPage> _logger;

    public ForgotPasswordPage(AuthService authService, ILogger<ForgotPasswordPage> logger)
    {
        InitializeComponent();
        _authService = authService;
        _logger = logger;
    }

    private async void OnResetPasswordClicked(object sender, EventArgs e)
    {
        var email = EmailEntry.Text?.Trim();

        // Whitespace-only input trims to empty, so it is rejected here without calling the
        // service.
        if (string.IsNullOrEmpty(email))
        {
            ShowMessage("Please enter your email address.", true);
            return;
        }

        SetLoading(true);

        try
        {
            var (success, message) = await _authService.ForgotPasswordAsync(email);
            // The service's message is shown in both cases, and a false flag makes it red.
            ShowMessage(message, !success);

            if (success)
            {
                EmailEntry.Text = string.Empty;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during password reset request");
            // Catching here matters because this handler is async void, so an escaping exception
            // would not reach any caller.
            ShowMessage("An error occurred. Please try again.", true);
        }
        finally
        {
            // This runs after success, failure or an exception, so the button and entry never stay
            // disabled.
            SetLoading(false);
        }
    }

    private async void OnBackToLoginTapped(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//Login");
    }

    private void ShowMessage(string message, bool isError)
    {
        MessageLabel.Text = message;
        MessageLabel.TextColor = isError ? Colors.Red : Color.FromArgb("#22C55E");
        MessageLabel.IsVisible = true;
    }

    private void SetLoading(bool isLoading)
    {
        LoadingIndicator.IsRunning = isLoading;
        LoadingIndicator.IsVisible = isLoading;
        ResetButton.IsEnabled = !isLoading;
        EmailEntry.IsEnabled = !isLoading;
    }
}
