/*
 * Builds, once per run, the objects that all scenes share, and wires them together. EnsureBuilt
 * returns at once when a SettingsManager already exists, so each scene builder can call it first
 * and only the first scene loaded builds the set. The sound controller gets child audio sources
 * for its effects and its track, a list of music clips, and a canvas with two toggles whose
 * changes call back into it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The objects that live through scene loads, as the boot scene holds them: each calls
/// DontDestroyOnLoad itself in Awake. Built once, by whichever scene comes first.
/// </summary>
public static class Persistent
{
    public static void EnsureBuilt()
    {
        // The SettingsManager stands for the whole set, since all of these are built together.
        // Finding it means the rest exist too, and building again would add duplicates.
        if (Object.FindObjectOfType<SettingsManager>() != null)
        {
            return;
        }

        new GameObject("DataController").AddComponent<DataController>();

        var settings = new GameObject("SettingsManager").AddComponent<SettingsManager>();
        settings.settings = Assets.Settings;

        BuildSoundController();

        new GameObject("BackButton").AddComponent<BackButton>();
        new GameObject("FPSDisplay").AddComponent<FPSDisplay>();
    }

    static void BuildSoundController()
    {
        var go = new GameObject("SoundController");
        var sound = go.AddComponent<SoundController>();

        // Each source sits on its own child, named after it, so it moves and lives with the
        // controller.
        AudioSource Source(string name, AudioClip clip)
        {
            var child = new GameObject(name);
            child.transform.SetParent(go.transform);
            var source = child.AddComponent<AudioSource>();
            source.clip = clip;
            return source;
        }

        // The track starts with no clip; the music clips are kept apart in clips.
        sound.track = Source("Track", null);
        sound.tap = Source("Tap", new AudioClip("tap", 0.2f));
        sound.levelPerfect = Source("LevelPerfect", new AudioClip("levelPerfect", 2f));
        sound.levelComplete = Source("LevelComplete", new AudioClip("levelComplete", 2f));
        sound.crownLoss = Source("CrownLoss", new AudioClip("crownLoss", 1f));
        sound.chapterUnlock = Source("ChapterUnlock", new AudioClip("chapterUnlock", 2.5f));
        sound.clips = new[]
        {
            new AudioClip("music_1", 45f),
            new AudioClip("music_2", 60f),
            new AudioClip("music_3", 30f)
        };

        // The toggles sit on a canvas of their own under the controller, so they go where it goes.
        var canvas = new GameObject("SoundCanvas");
        canvas.transform.SetParent(go.transform);
        canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();

        Toggle MakeToggle(string name, float y)
        {
            var t = new GameObject(name);
            t.transform.SetParent(canvas.transform);
            var rect = t.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(200, 200);
            rect.anchoredPosition = new Vector2(0, y);
            t.AddComponent<Image>();
            var toggle = t.AddComponent<Toggle>();
            toggle.isOn = true;
            t.AddComponent<UIButtonSound>();
            return toggle;
        }

        // The sound toggle sits at y -300 and the music toggle at y -550, 250 below it; both start
        // on.
        sound.toggleSound = MakeToggle("SoundToggle", -300);
        // The new value is dropped: every change calls SwitchSound, whatever the toggle now shows.
        sound.toggleSound.onValueChanged.AddListener(on => sound.SwitchSound());
        sound.toggleMusic = MakeToggle("MusicToggle", -550);
        sound.toggleMusic.onValueChanged.AddListener(on => sound.SwitchMusic());
    }
}
