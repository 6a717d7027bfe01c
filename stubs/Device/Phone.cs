// Stand-in for the phone that the app runs on. These machines have no phone, no emulator and no
// MAUI workload, so this console program does the platform's part and nothing more: a UI thread,
// the phone's services (preferences, secure storage, file picker, browser), a window with plain
// handlers, and a text screen. It starts the app through its own MauiProgram.CreateMauiApp();
// everything after that is the app's own code.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using munificence.MoblieApp;

namespace munificence.Device;

/// <summary>
/// The phone: starts the app, prints its current screen and carries out the user's commands.
/// </summary>
public class Phone
{
    private static readonly TimeSpan BusyTimeout = TimeSpan.FromSeconds(30);

    private readonly UiThread _uiThread = new();
    private readonly DeviceFilePicker _filePicker = new();
    private readonly List<string> _notices = new();
    private readonly Shell _shell;
    private Dialog? _dialog;

    public Phone(string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        // Here preferences and secure storage are backed by files in dataFolder. In MAUI, the
        // platform's own stores hold them.
        Preferences.SetDefault(new DevicePreferences(new FileStore(Path.Combine(dataFolder, "preferences.json"))));
        SecureStorage.SetDefault(new DeviceSecureStorage(new FileStore(Path.Combine(dataFolder, "secure-storage.json"))));
        FilePicker.SetDefault(_filePicker);
        Browser.SetDefault(new DeviceBrowser(_notices.Add));

        var mauiApp = MauiProgram.CreateMauiApp();
        Services = mauiApp.Services;
        var context = new MauiContext(new PhoneServiceProvider(mauiApp.Services, this));

        var application = mauiApp.Services.GetRequiredService<IApplication>();
        var window = (Window)application.CreateWindow(null);
        window.Handler = new StandInElementHandler(context);
        _shell = (Shell)window.Page!;
        // Shell raises Navigated only once the new page exists, and a renderer creates it when
        // Shell shows another item.
        _shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Shell.CurrentItem))
                _uiThread.Dispatch(ShowCurrentPage);
        };
        _shell.Handler = new StandInViewHandler(context);
        ShowCurrentPage();
        RunUntilIdle();
    }

    /// <summary>The app's services, as MauiProgram built them.</summary>
    public IServiceProvider Services { get; }

    public Page CurrentPage => _shell.CurrentPage;

    /// <summary>
    /// Carries out one command and returns what the user then sees: a message where the command
    /// could not be carried out, else the screen.
    /// </summary>
    public string Execute(string command)
    {
        var (verb, rest) = Split(command.Trim(), ' ');
        var (target, value) = Split(rest, '=');
        string? error = verb switch
        {
            "tap" => Tap(rest),
            "type" => Type(target, value),
            "choose" => Choose(target, value),
            "date" => SetDate(target, value),
            "select" => Select(rest),
            "pull" => Pull(),
            "file" => PickFile(rest),
            "show" or "" => null,
            _ => $"Unknown command \"{verb}\". Commands: tap TEXT, type FIELD = TEXT, choose PICKER = ITEM, " +
                 "date PICKER = YYYY-MM-DD, select N, pull, file PATH, show, quit"
        };
        if (error != null)
            return error;
        RunUntilIdle();
        return Screen();
    }

    /// <summary>
    /// Reads commands, one a line, and prints the screen after each; commands that were piped in
    /// are echoed.
    /// </summary>
    public void Run(TextReader input, TextWriter output, bool echo)
    {
        output.WriteLine(Screen());
        string? line;
        while ((line = input.ReadLine()) != null && line.Trim() != "quit")
        {
            if (echo)
                output.WriteLine($"> {line}");
            output.WriteLine(Execute(line));
        }
    }

    private static (string, string) Split(string text, char separator)
    {
        var at = text.IndexOf(separator);
        return at < 0 ? (text, "") : (text[..at].Trim(), text[(at + 1)..].Trim());
    }

    private void RunUntilIdle()
    {
        if (!_uiThread.RunUntilIdle(() => _dialog == null ? 0 : 1, BusyTimeout))
            _notices.Add("[the app is still busy]");
    }

    /// <summary>
    /// What a renderer does when Shell shows a page: the page is created from its ShellContent
    /// and given to the platform, and that makes it appear.
    /// </summary>
    private void ShowCurrentPage()
    {
        var content = _shell.CurrentItem?.CurrentItem?.CurrentItem;
        if (content == null)
            return;
        // Unlike a MAUI renderer, this builds no native view. The page is only created and marked
        // platform-enabled.
        var page = ((IShellContentController)content).GetOrCreateContent();
        page.IsPlatformEnabled = true;
    }

    #region Screen

    /// <summary>The current screen as text.</summary>
    public string Screen()
    {
        var page = CurrentPage;
        var lines = new List<string>(_notices);
        _notices.Clear();
        lines.Add($"=== {page.Title} ===   (theme: {Theme()})");
        if (page.ToolbarItems.Count > 0)
            lines.Add("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(i => i.Text)));
        lines.AddRange(Visible(page).Select(v => v.Line).Where(l => l != null)!);
        if (_dialog != null)
        {
            lines.Add($"--- {_dialog.Title} ---");
            if (!string.IsNullOrEmpty(_dialog.Message))
                lines.Add(_dialog.Message);
            lines.Add(string.Join("  ", _dialog.Buttons.Select(b => $"({b})")));
        }
        return string.Join(Environment.NewLine, lines);
    }

    private static string Theme()
    {
        var theme = Application.Current?.UserAppTheme ?? AppTheme.Unspecified;
        return theme == AppTheme.Unspecified ? "System" : theme.ToString();
    }

    /// <summary>
    /// The elements that the user can see, in order, each with its line on the screen (null for
    /// containers).
    /// </summary>
    private static IEnumerable<(Element Element, string? Line)> Visible(Element element)
    {
        if (element is VisualElement { IsVisible: false })
            yield break;

        yield return (element, Describe(element));

        if (element is CollectionView list)
        {
            var number = 0;
            foreach (var item in list.ItemsSource ?? Array.Empty<object>())
            {
                var card = (View)list.ItemTemplate.CreateContent();
                card.BindingContext = item;
                var parts = Visible(card).Select(v => v.Line).Where(l => l != null);
                yield return (card, $"  #{++number}  " + string.Join(" | ", parts));
            }
            yield break;
        }

        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var visible in Visible(child))
                yield return visible;
    }

    private static string? Describe(Element element)
    {
        var description = element is VisualElement visual ? SemanticProperties.GetDescription(visual) : null;
        var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        return element switch
        {
            Label label when Text(label) is { Length: > 0 } text => IsTappable(label) ? $"<{text}>" : text,
            Entry entry => $"[{Name(entry.Placeholder, description)}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]{disabled}",
            Editor editor => $"[{Name(editor.Placeholder, description)}: {editor.Text}]{disabled}",
            Button button => $"({Name(button.Text, description)}){disabled}",
            ImageButton imageButton => $"({Name(null, description)} {Source(imageButton.Source)}){disabled}",
            Image image when Source(image.Source) is { Length: > 0 } source => $"<image {source}>",
            Picker picker => $"{{{Name(picker.Title, description)}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}}}"
                + $"  options: {string.Join(", ", picker.Items)}",
            DatePicker datePicker => $"{{{description}: {datePicker.Date?.ToString(datePicker.Format)}}}",
            ActivityIndicator { IsRunning: true } => "(busy...)",
            Frame { Content: Label, BackgroundColor: not null } frame => $"colour {frame.BackgroundColor.ToHex()}",
            _ => null
        };
    }

    private static string Name(string? text, string? description) =>
        string.IsNullOrEmpty(text) ? description ?? "" : text;

    private static string? Text(Label label) =>
        label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

    private static string? Source(ImageSource? source) => source switch
    {
        FileImageSource file => file.File,
        _ => source?.ToString()
    };

    private static bool IsTappable(Element element) => TapRecognizerOf(element) != null;

    private static TapGestureRecognizer? TapRecognizerOf(Element element) =>
        (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

    #endregion

    #region Commands

    private string? Tap(string text)
    {
        if (_dialog != null)
        {
            var button = _dialog.Buttons.FirstOrDefault(b => Same(b, text));
            if (button == null)
                return $"A dialog is open: tap one of its buttons ({string.Join(", ", _dialog.Buttons)}).";
            var dialog = _dialog;
            _dialog = null;
            dialog.Answer(button);
            return null;
        }

        var toolbarItem = CurrentPage.ToolbarItems.FirstOrDefault(i => Same(i.Text, text));
        if (toolbarItem != null)
        {
            ((IMenuItemController)toolbarItem).Activate();
            return null;
        }

        var visible = Visible(CurrentPage).Select(v => v.Element).ToList();
        var target = visible.FirstOrDefault(e => e is Button b && Same(Name(b.Text, SemanticProperties.GetDescription(b)), text)
                                             || e is ImageButton i && Same(SemanticProperties.GetDescription(i), text))
                     ?? visible.FirstOrDefault(e => e is Label l && Same(Text(l), text) || e is Span s && Same(s.Text, text));
        switch (target)
        {
            case VisualElement { IsEnabled: false }:
                return $"\"{text}\" is disabled.";
            case IButtonController button:
                button.SendClicked();
                return null;
            case Element element:
                for (var e = element; e != null; e = e.Parent)
                {
                    if (TapRecognizerOf(e) is { } recognizer)
                    {
                        recognizer.SendTapped((View)e);
                        return null;
                    }
                }
                return $"\"{text}\" does nothing when tapped.";
            default:
                return $"Nothing on the screen reads \"{text}\".";
        }
    }

    private T? Find<T>(string name, Func<T, string?> nameOf) where T : Element =>
        Visible(CurrentPage).Select(v => v.Element).OfType<T>()
            .FirstOrDefault(e => Same(nameOf(e), name) || e is VisualElement v && Same(SemanticProperties.GetDescription(v), name));

    private string? Type(string field, string text)
    {
        var input = Find<InputView>(field, e => e.Placeholder);
        if (input == null)
            return $"No field \"{field}\" on the screen.";
        if (!input.IsEnabled || input.IsReadOnly)
            return $"\"{field}\" can't be typed in.";
        input.Text = text;
        return null;
    }

    private string? Choose(string pickerName, string item)
    {
        var picker = Find<Picker>(pickerName, p => p.Title);
        if (picker == null)
            return $"No picker \"{pickerName}\" on the screen.";
        var index = picker.Items.ToList().FindIndex(i => Same(i, item));
        if (index < 0)
            return $"\"{pickerName}\" has no item \"{item}\".";
        picker.SelectedIndex = index;
        return null;
    }

    private string? SetDate(string pickerName, string date)
    {
        var picker = Find<DatePicker>(pickerName, _ => null);
        if (picker == null)
            return $"No date picker \"{pickerName}\" on the screen.";
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var value))
            return $"\"{date}\" is not a date of the form YYYY-MM-DD.";
        picker.Date = value;
        return null;
    }

    private string? Select(string number)
    {
        var list = Visible(CurrentPage).Select(v => v.Element).OfType<CollectionView>().FirstOrDefault();
        var items = list?.ItemsSource?.Cast<object>().ToList();
        if (list == null || items == null || items.Count == 0)
            return "There is no list on the screen.";
        if (!int.TryParse(number, out var n) || n < 1 || n > items.Count)
            return $"Choose a card from 1 to {items.Count}.";
        list.SelectedItem = items[n - 1];
        return null;
    }

    private string? Pull()
    {
        var refreshView = Visible(CurrentPage).Select(v => v.Element).OfType<RefreshView>().FirstOrDefault();
        if (refreshView == null)
            return "Nothing on the screen can be pulled to refresh.";
        refreshView.IsRefreshing = true;
        return null;
    }

    private string? PickFile(string path)
    {
        if (!File.Exists(path))
            return $"No file \"{path}\".";
        _filePicker.NextFile = Path.GetFullPath(path);
        return null;
    }

    private static bool Same(string? a, string b) => string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);

    #endregion

    #region Dialogs

    /// <summary>An alert or action sheet, waiting for the user's tap on one of its buttons.</summary>
    private record Dialog(string? Title, string? Message, List<string> Buttons, Action<string> Answer);

    private Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        var answer = new TaskCompletionSource<bool>();
        var buttons = new[] { alert.Accept, alert.Cancel }.OfType<string>().ToList();
        // Unlike MAUI, which shows a platform alert, this alert exists only as text on the next
        // screen. Its task completes only when a tap command names one of its buttons, so awaiting
        // code stays suspended until then. A null Accept or Cancel gives no button, and the result
        // is true only when the Accept text is tapped.
        _dialog = new Dialog(alert.Title, alert.Message, buttons, b => answer.SetResult(b == alert.Accept));
        return answer.Task;
    }

    private Task<string> ShowActionSheet(Page page, ActionSheetArguments sheet)
    {
        var answer = new TaskCompletionSource<string>();
        // Destruction and Cancel follow the other buttons, and null entries are dropped. The
        // task's result is the text of the tapped button, not null as a dismissed MAUI sheet can
        // give.
        var buttons = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).OfType<string>().ToList();
        _dialog = new Dialog(sheet.Title, null, buttons, answer.SetResult);
        return answer.Task;
    }

    /// <summary>
    /// The app's services, handed on, plus the phone's answers to the dialogs that MAUI asks for.
    /// </summary>
    private class PhoneServiceProvider(IServiceProvider appServices, Phone phone) : IServiceProvider, IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => appServices.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)phone.ShowAlert,
            "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)phone.ShowActionSheet,
            _ => (appServices as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
        };

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}");
    }

    #endregion

    #region Handlers

    /// <summary>The window's handler: no platform window behind it.</summary>
    private class StandInElementHandler : ElementHandler<IElement, object>
    {
        /// <summary>
        /// Unlike MAUI's platform handlers, this handler's platform element is a bare object and
        /// its property mapper is empty. No property change ever reaches a native view.
        /// </summary>
        public StandInElementHandler(IMauiContext context) : base(new PropertyMapper<IElement, StandInElementHandler>()) =>
            SetMauiContext(context);

        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The Shell's handler: no platform view behind it.</summary>
    private class StandInViewHandler : ViewHandler<IView, object>
    {
        /// <summary>
        /// Like the window's handler, this one gives the Shell a bare object and maps no
        /// properties, so layout and drawing never happen.
        /// </summary>
        public StandInViewHandler(IMauiContext context) : base(new PropertyMapper<IView, StandInViewHandler>()) =>
            SetMauiContext(context);

        protected override object CreatePlatformView() => new();
    }

    #endregion
}
