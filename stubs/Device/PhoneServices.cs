// Part of the device stand-in (see Phone.cs): the phone's own services that the app calls.
using System.Text.Json;

namespace munificence.Device;

/// <summary>
/// Values kept in one JSON file of the device's data folder, so that they outlive a restart of the
/// app as a phone's storage does.
/// </summary>
public class FileStore
{
    private readonly string _path;
    private readonly Dictionary<string, JsonElement> _values;

    public FileStore(string path)
    {
        _path = path;
        _values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    public bool Contains(string key) => _values.ContainsKey(key);

    public T Get<T>(string key, T defaultValue) =>
        _values.TryGetValue(key, out var value) ? value.Deserialize<T>() ?? defaultValue : defaultValue;

    public void Set<T>(string key, T value)
    {
        if (value is null)
            _values.Remove(key);
        else
            _values[key] = JsonSerializer.SerializeToElement(value);
        Save();
    }

    public bool Remove(string key)
    {
        var removed = _values.Remove(key);
        Save();
        return removed;
    }

    public void Clear(string prefix)
    {
        foreach (var key in _values.Keys.Where(k => k.StartsWith(prefix)).ToList())
            _values.Remove(key);
        Save();
    }

    private void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_values));
}

/// <summary>Preferences of the stand-in phone; a shared name prefixes its keys.</summary>
public class DevicePreferences(FileStore store) : IPreferences
{
    private static string Key(string key, string? sharedName) => $"{sharedName}/{key}";

    public bool ContainsKey(string key, string? sharedName = null) => store.Contains(Key(key, sharedName));
    public void Remove(string key, string? sharedName = null) => store.Remove(Key(key, sharedName));
    public void Clear(string? sharedName = null) => store.Clear($"{sharedName}/");
    public void Set<T>(string key, T value, string? sharedName = null) => store.Set(Key(key, sharedName), value);
    public T Get<T>(string key, T defaultValue, string? sharedName = null) => store.Get(Key(key, sharedName), defaultValue);
}

/// <summary>Secure storage of the stand-in phone (a plain file: this phone has no key store).</summary>
public class DeviceSecureStorage(FileStore store) : ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(store.Get<string?>(key, null));
    public Task SetAsync(string key, string value)
    {
        store.Set(key, value);
        return Task.CompletedTask;
    }
    public bool Remove(string key) => store.Remove(key);
    public void RemoveAll() => store.Clear("");
}

/// <summary>
/// The file picker answers with the file that the last "file" command named, or with null (the
/// user cancelled) when none was named.
/// </summary>
public class DeviceFilePicker : IFilePicker
{
    private static readonly Dictionary<string, string> ContentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".png"] = "image/png",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".gif"] = "image/gif",
        [".webp"] = "image/webp",
        [".pdf"] = "application/pdf"
    };

    public string? NextFile { get; set; }

    public Task<FileResult?> PickAsync(PickOptions? options = null) =>
        Task.FromResult<FileResult?>(NextFile == null ? null : new PickedFile(NextFile,
            ContentTypes.GetValueOrDefault(Path.GetExtension(NextFile), "application/octet-stream")));

    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) => [await PickAsync(options)];

    private class PickedFile(string fullPath, string contentType) : FileResult(fullPath, contentType)
    {
        internal override Task<Stream> PlatformOpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}

/// <summary>The browser: it tells which address it was asked to open.</summary>
public class DeviceBrowser(Action<string> show) : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        show($"[browser opened {uri}]");
        return Task.FromResult(true);
    }
}
