namespace munificence.MoblieApp.Services;

/// <summary>
/// Keeps the user's theme choice ("Light", "Dark" or "System") in Preferences and applies it to
/// the running app.
/// </summary>
public static class ThemeService
{
    private const string ThemePreferenceKey = "app_theme";

    public static string GetSavedTheme() => Preferences.Get(ThemePreferenceKey, "System");

    public static void SaveAndApplyTheme(string theme)
    {
        Preferences.Set(ThemePreferenceKey, theme);
        ApplyTheme(theme);
    }

    /// <summary>
    /// Any value other than "Light" or "Dark" follows the system theme.
    /// </summary>
    public static void ApplyTheme(string theme)
    {
        if (Application.Current == null)
            return;

        Application.Current.UserAppTheme = theme switch
        {
            "Light" => AppTheme.Light,
            "Dark" => AppTheme.Dark,
            _ => AppTheme.Unspecified
        };
    }
}
