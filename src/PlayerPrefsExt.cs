using UnityEngine;

/// <summary>
/// The game's save store over PlayerPrefs. DataLoaded turns true once the saved data is loaded,
/// and Load calls its callback once, after that.
/// </summary>
public static class PlayerPrefsExt
{
    static Callback onLoaded;

    public static bool DataLoaded { get; private set; }

    public static void Load(Callback callback)
    {
        if (DataLoaded)
        {
            callback();
            return;
        }

        onLoaded = callback;
        LoadPlayerPrefsForce();
    }

    public static void LoadPlayerPrefsForce()
    {
        if (DataLoaded)
        {
            return;
        }

        // The first read loads the saved file.
        PlayerPrefs.HasKey(string.Empty);
        DataLoaded = true;

        var callback = onLoaded;
        onLoaded = null;
        if (callback != null)
        {
            callback();
        }
    }

    public static void UnsubscribeFromEvents()
    {
        onLoaded = null;
    }

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    public static int GetInt(string key) { return PlayerPrefs.GetInt(key, 0); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static string GetString(string key) { return PlayerPrefs.GetString(key, string.Empty); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
    public static void Save() { PlayerPrefs.Save(); }
}
