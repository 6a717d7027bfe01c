using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using munificence.Device;
using munificence.ExpenseApi;

// The device stand-in sets process-wide state (the dispatcher, the phone's services).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace munificence.MoblieApp.Tests;

/// <summary>
/// The app as a user runs it: MauiProgram.CreateMauiApp() on the device stand-in, against the API
/// stand-in on 127.0.0.1 with a free port, driven by the user's commands.
/// </summary>
public sealed class AppSession : IDisposable
{
    public const string Email = "staff@munificence.example", Password = "Expenses2026!";

    private readonly SynchronizationContext? _testContext = SynchronizationContext.Current;
    private readonly string _folder = Directory.CreateTempSubdirectory("munificence-tests-").FullName;
    private readonly WebApplication _api;

    public AppSession()
    {
        // The phone's locale, so that amounts and dates read the same on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _api = ExpenseApi.ExpenseApi.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning",
            "--ReceiptsFolder", Path.Combine(_folder, "receipts")]);
        Task.Run(() => _api.StartAsync()).Wait();
        Environment.SetEnvironmentVariable("API_BASE_URL", _api.Urls.First() + "/");
        Phone = new Phone(Path.Combine(_folder, "device"));
    }

    public Phone Phone { get; private set; }

    /// <summary>What the API stand-in holds.</summary>
    public ExpenseStore Store => _api.Services.GetRequiredService<ExpenseStore>();

    /// <summary>Carries out the commands and returns the screen after the last one.</summary>
    public string Do(params string[] commands)
    {
        var screen = "";
        foreach (var command in commands)
            screen = Phone.Execute(command);
        return screen;
    }

    public string SignIn(string email = Email, string password = Password) =>
        Do($"type Email = {email}", $"type Password = {password}", "tap Login");

    /// <summary>Signs in and taps through the first-visit walkthrough.</summary>
    public string OpenList()
    {
        SignIn();
        return Do("tap Tap to continue", "tap Tap to continue", "tap Tap to finish");
    }

    /// <summary>Quits the app and starts it again on the same device data.</summary>
    public string Restart()
    {
        Phone = new Phone(Path.Combine(_folder, "device"));
        return Phone.Screen();
    }

    /// <summary>
    /// A receipt image as the extraction stand-in reads it: text lines in the file's bytes.
    /// </summary>
    public string Receipt(string text)
    {
        var path = Path.Combine(_folder, $"receipt-{Guid.NewGuid():N}.png");
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose()
    {
        Task.Run(() => _api.StopAsync()).Wait();
        SynchronizationContext.SetSynchronizationContext(_testContext);
        Directory.Delete(_folder, recursive: true);
    }
}
