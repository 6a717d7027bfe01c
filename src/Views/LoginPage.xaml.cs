/*
 * Login screen logic: each time the page appears it initializes the auth service and jumps to the
 * expenses list if a session exists, otherwise it may show a post-registration banner.
 * Registration works through shared Preferences state: tapping register stores a pending flag and
 * any typed email before opening the browser, and the next appearance reads, uses and removes both
 * keys. Login validates the fields, disables input through SetLoading while awaiting the auth
 * service, then navigates or shows an error.
 */
using Microsoft.Extensions.Logging;
using munificence.MoblieApp.Models;
using munificence.MoblieApp.Services;
using System.Diagnostics.CodeAnalysis;

namespace munificence.MoblieApp.Views;

public partial class LoginPage
{
    private readonly AuthService _authService;
    private readonly ILogger<LoginPage> _logger;
    private bool _isLoading = false;
    private bool _isPasswordVisible = false;
    /// <summary>
    /// Preferences keys written by OnRegisterTapped and read then removed by
    /// ShowPostRegistrationBanner; both must keep the same names.
    /// </summary>
    private const string RegistrationPendingKey = "registration_pending";
    private const string RegistrationEmailKey = "registration_email";

    public LoginPage(AuthService authService, ILogger<LoginPage> logger)
    {
        InitializeComponent();
        _authService = authService;
        _logger = logger;
    }

    /// <summary>
    /// Runs on every appearance, not only the first, so the session check and banner check repeat
    /// whenever the user returns to this page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Initialize auth service
        await _authService.InitializeAsync();

        // If already logged in, navigate to main app
        if (_authService.IsAuthenticated)
        {
            await Shell.Current.GoToAsync("//ExpensesList");
            return;
        }

        // Show confirmation banner if user is returning from registration
        ShowPostRegistrationBanner();
    }

    /// <summary>
    /// Removing both keys after reading means the banner appears once per registration trip. The
    /// stored email only fills an empty entry, so text typed after returning is kept.
    /// </summary>
    private void ShowPostRegistrationBanner()
    {
        if (Preferences.Get(RegistrationPendingKey, false))
        {
            var email = Preferences.Get(RegistrationEmailKey, string.Empty);

            // Pre-fill email if we have it
            if (!string.IsNullOrEmpty(email) && string.IsNullOrEmpty(EmailEntry.Text))
                EmailEntry.Text = email;

            ConfirmationBanner.IsVisible = true;
            ConfirmationBannerTitle.Text = "Email confirmed — you're all set!";
            // The message depends only on whether an email was stored; if none was typed before
            // registering, the generic wording is used.
            ConfirmationBannerMessage.Text = string.IsNullOrEmpty(email)
                ? "If you've confirmed your email, sign in below with your new account."
                : "Your email has been pre-filled. Just enter your password to sign in.";

            Preferences.Remove(RegistrationPendingKey);
            Preferences.Remove(RegistrationEmailKey);
        }
    }

    private async void OnLoginClicked(object? sender, EventArgs e)
    {
        // Only the email is trimmed, so an email of spaces counts as empty below, while a password
        // of spaces passes validation.
        var email = EmailEntry.Text?.Trim() ?? string.Empty;
        var password = PasswordEntry.Text ?? string.Empty;

        // Validation
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            ShowError("Please enter both email and password");
            return;
        }

        try
        {
            SetLoading(true);
            ErrorMessageLabel.IsVisible = false;
            // Clears the previous attempt's error and the banner so stale messages are not left on
            // screen.
            ConfirmationBanner.IsVisible = false;

            var success = await _authService.LoginAsync(email, password);

            if (success)
            {
                _logger.LogInformation("User logged in successfully");

                // Navigate to main app
                await Shell.Current.GoToAsync("//ExpensesList");
            }
            else
            {
                // A false result means the credentials were rejected; an exception instead gets
                // logged and shows a generic message.
                ShowError("Invalid email or password. Please try again.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during login");
            ShowError("An error occurred during login. Please try again.");
        }
        finally
        {
            // Runs after success, rejection or exception, so the form is always re-enabled.
            SetLoading(false);
        }
    }

    /// <summary>
    /// Disabling the button and both entries during a request stops a second tap from starting a
    /// parallel login.
    /// </summary>
    private void SetLoading(bool isLoading)
    {
        _isLoading = isLoading;
        LoginButton.IsEnabled = !isLoading;
        LoadingIndicator.IsRunning = isLoading;
        LoadingIndicator.IsVisible = isLoading;
        EmailEntry.IsEnabled = !isLoading;
        PasswordEntry.IsEnabled = !isLoading;
    }

    private void ShowError(string message)
    {
        ErrorMessageLabel.Text = message;
        ErrorMessageLabel.IsVisible = true;
    }

    private void OnPasswordVisibilityToggled(object? sender, EventArgs e)
    {
        _isPasswordVisible = !_isPasswordVisible;
        // IsPassword is the inverse of the flag: visible means unmasked, and the icon switches to
        // match.
        PasswordEntry.IsPassword = !_isPasswordVisible;
        PasswordVisibilityButton.Source = _isPasswordVisible ? "icon_eye_off.png" : "icon_eye.png";
    }

    private async void OnForgotPasswordTapped(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//ForgotPassword");
    }

    private async void OnRegisterTapped(object? sender, EventArgs e)
    {
        // The flag is set before leaving for the browser so the next OnAppearing knows to show the
        // banner.
        Preferences.Set(RegistrationPendingKey, true);
        // The email typed so far is pre-filled when the user comes back to sign in.
        var email = EmailEntry.Text?.Trim();
        if (!string.IsNullOrEmpty(email))
            Preferences.Set(RegistrationEmailKey, email);
        await Browser.OpenAsync("https://app.expense-portal.example/Account/RegisterAdmin?source=mobile", BrowserLaunchMode.SystemPreferred);
    }
    private async void OnPrivacyPolicyTapped(object? sender, EventArgs e)
    {
        await Browser.OpenAsync("https://www.expense-portal.example/privacy.html", BrowserLaunchMode.SystemPreferred);
    }
}
