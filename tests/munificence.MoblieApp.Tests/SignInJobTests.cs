/*
 * Drives the Login and Forgot Password pages through an AppSession and checks the screen text each
 * step returns. Restart is used to show what survives a relaunch: the saved session, the
 * organization settings and the confirmation banner. Browser links show up as text the session
 * records.
 */
using Microsoft.Extensions.DependencyInjection;
using munificence.MoblieApp.Services;

namespace munificence.MoblieApp.Tests;

/// <summary>Jobs 1 to 6 of the Login and Forgot Password pages.</summary>
public class SignInJobTests
{
    [Fact]
    public void SignInChecksTheFieldsAndTheCredentials()
    {
        using var app = new AppSession();

        Assert.Contains("Please enter both email and password", app.Do("tap Login"));
        // SignIn's defaults succeed, so only the wrong password makes this attempt fail.
        Assert.Contains("Invalid email or password. Please try again.", app.SignIn(password: "wrong"));
        Assert.Contains("=== My Expenses ===", app.SignIn());
    }

    [Fact]
    public void ASavedSessionOpensTheListAfterARestart()
    {
        using var app = new AppSession();
        app.SignIn();

        // The stored session skips the login page after a relaunch and restores organization 1
        // with its EUR currency.
        Assert.Contains("=== My Expenses ===", app.Restart());
        var auth = app.Phone.Services.GetRequiredService<AuthService>();
        Assert.Equal((1, "EUR"), (auth.OrganizationId, auth.OrganizationCurrency));
    }

    [Fact]
    public void TheEyeShowsAndHidesThePassword()
    {
        using var app = new AppSession();
        app.Do("type Password = secret");

        // While the password is visible, the button shows the eye-off icon; hidden, the text is
        // masked as asterisks and the plain eye icon returns.
        var shown = app.Do("tap Toggle password visibility");
        Assert.Contains("[Password: secret]", shown);
        Assert.Contains("icon_eye_off.png", shown);
        var hidden = app.Do("tap Toggle password visibility");
        Assert.Contains("[Password: ******]", hidden);
        Assert.Contains("icon_eye.png", hidden);
    }

    [Fact]
    public void ForgotPasswordSendsTheEmailAndShowsTheServersAnswer()
    {
        using var app = new AppSession();
        app.Do("tap Forgot your password?");

        Assert.Contains("Please enter your email address.", app.Do("tap Reset Password"));
        // The screen shows the server's answer, and the store records a password-reset request for
        // the typed email.
        Assert.Contains("If an account with that email exists, a password reset link has been sent.",
            app.Do("type Email = someone@example.com", "tap Reset Password"));
        Assert.Contains(app.Store.Requests, r => r is { Kind: "password-reset", Email: "someone@example.com" });
        Assert.Contains("=== Login ===", app.Do("tap Sign in here"));
    }

    [Fact]
    public void RegisterOpensTheBrowserAndTheBannerShowsOnceOnReturn()
    {
        using var app = new AppSession();

        Assert.Contains("[browser opened https://app.expense-portal.example/Account/RegisterAdmin?source=mobile]",
            app.Do("type Email = new@example.com", "tap Register here"));
        // The first relaunch after registering shows the banner and keeps the typed email. A
        // second relaunch no longer shows it, so the banner is shown once.
        var back = app.Restart();
        Assert.Contains("Email confirmed — you're all set!", back);
        Assert.Contains("[Email: new@example.com]", back);
        Assert.DoesNotContain("Email confirmed", app.Restart());
    }

    [Fact]
    public void PrivacyPolicyOpensInTheBrowser()
    {
        using var app = new AppSession();

        Assert.Contains("[browser opened https://www.expense-portal.example/privacy.html]", app.Do("tap Privacy Policy"));
    }
}
