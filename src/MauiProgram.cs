using Microsoft.Extensions.Logging;
using munificence.MoblieApp.Services;
using munificence.MoblieApp.Views;

namespace munificence.MoblieApp;

public static class MauiProgram
{
    /// <summary>
    /// The API's address unless the environment variable API_BASE_URL names another one.
    /// </summary>
    private const string ProductionApiBaseUrl = "https://app.expense-portal.example/";

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

#if DEBUG
        builder.Logging.AddDebug();
#endif

        // One HttpClient for every service: AuthService puts the session token on it.
        var apiBaseUrl = Environment.GetEnvironmentVariable("API_BASE_URL");
        builder.Services.AddSingleton(new HttpClient
        {
            BaseAddress = new Uri(string.IsNullOrEmpty(apiBaseUrl) ? ProductionApiBaseUrl : apiBaseUrl)
        });

        // AuthService holds the session, so the whole app shares one.
        builder.Services.AddSingleton<AuthService>();
        builder.Services.AddSingleton<ExpenseApiClient>();
        builder.Services.AddSingleton<CategoryApiClient>();

        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<ForgotPasswordPage>();
        builder.Services.AddTransient<ExpensesListPage>();
        builder.Services.AddTransient<NewExpensePage>();

        return builder.Build();
    }
}
