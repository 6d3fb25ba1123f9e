/// <summary>
/// A parameterless callback, which PlayerPrefsExt.Load runs once the saved data has loaded.
/// </summary>
public delegate void Callback();
