using munificence.MoblieApp.Services;

namespace munificence.MoblieApp;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        // The theme chosen on the list page is applied again at every launch.
        ThemeService.ApplyTheme(ThemeService.GetSavedTheme());
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new AppShell());
    }
}
