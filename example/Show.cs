/*
 * Turns the current scene into text lines for the show command, one fact per line. Lines calls one
 * section method after another, and each looks up its own objects, through a static Instance or
 * FindObjectOfType, adding nothing when they are absent. Only the scene line always appears.
 * Several sections reach private members by reflection: they invoke the view lookup and read the
 * plane, undo and language fields. Small helpers keep each value on one line and format numbers
 * and colours without regard to culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// `show`: what a player would see, one item a line, "what: value", in a fixed order. Each part
/// is printed only when its objects are in the scene.
/// </summary>
public static class Show
{
    /// <summary>
    /// Non-public instance members only; every reflection lookup below uses these flags.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    public static void Print(TextWriter output)
    {
        foreach (string line in Lines())
        {
            output.WriteLine(line);
        }
    }

    public static List<string> Lines()
    {
        var lines = new List<string>();
        lines.Add("scene: " + Host.SceneIndex);
        // The order of these calls is the order of the sections in the output.
        Views(lines);
        Boot(lines);
        Levels(lines);
        Map(lines);
        LegacyMap(lines);
        Popup(lines);
        Background(lines);
        Language(lines);
        Sound(lines);
        Overlays(lines);
        Saved(lines);
        return lines;
    }

    static void Views(List<string> lines)
    {
        // Without the menu's animator, none of the view, tutorial, credits, input or view-text
        // lines appear.
        if (!Live(UIAnimator.Instance))
        {
            return;
        }
        lines.Add("view: " + UIAnimator.currentState + (UIAnimator.animActive ? " (sliding)" : string.Empty));
        if (Live(LevelLoader.Instance))
        {
            if (LevelLoader.Instance.tutorialActive)
            {
                lines.Add("tutorial: on");
            }
            if (LevelLoader.Instance.creditsVisible)
            {
                lines.Add("credits: on");
            }
        }
        if (!UIAnimator.Instance.graphicRaycaster.enabled)
        {
            lines.Add("input: blocked");
        }

        // The texts of the view in front (the map has its own lines).
        var view = typeof(UIAnimator).GetMethod("getViewFromState", Private)
            .Invoke(UIAnimator.Instance, new object[] { UIAnimator.currentState }) as RectTransform;
        // getViewFromState is private, so it is invoked by reflection with the current state. A
        // null result, or the map state, adds no text lines.
        if (view != null && UIAnimator.currentState != UIAnimator.ViewState.Map)
        {
            foreach (var text in view.GetComponentsInChildren<Text>())
            {
                // Disabled or empty texts are skipped, and this GetComponentsInChildren overload
                // does not return texts on inactive objects.
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                {
                    lines.Add("text " + text.name + ": " + OneLine(text.text));
                }
            }
        }
    }

    static void Boot(List<string> lines)
    {
        var loader = UnityEngine.Object.FindObjectOfType<InitLoader>();
        if (loader == null)
        {
            return;
        }
        lines.Add("fader in: " + OnOff(loader.faderIn.enabled));
        lines.Add("fader out: " + OnOff(loader.faderOut.activeSelf));
    }

    /// <summary>
    /// Every figure in the scene: the level being played, the popup's replay, the boot and trailer
    /// figures. Tiles are named by their path from the level's holder, as `tap` takes them.
    /// </summary>
    static void Levels(List<string> lines)
    {
        // InView drops the menu's level while another view is in front, so neither its tiles nor
        // the lines that depend on it appear.
        var figures = UnityEngine.Object.FindObjectsOfType<FigureController>().Where(InView).ToList();
        if (figures.Any(f => !f.isInTutorialPopup) && !string.IsNullOrEmpty(LevelLoader.LevelId))
        {
            lines.Add("level: " + LevelLoader.LevelId);
        }
        // Plane's private _blocked flag is looked up once and then read for each plane.
        var blocked = typeof(Plane).GetField("_blocked", Private);
        foreach (var figure in figures)
        {
            string prefix = figure.isInTutorialPopup ? "popup tile " : "tile ";
            foreach (var plane in figure.GetComponentsInChildren<Plane>())
            {
                // A tile's words come in this order: its type, lit or dark, then locked and
                // highlighted when they apply. A dark blocked tile therefore reads "<type> dark
                // locked".
                var state = new List<string> { plane.type.ToString(), plane.state ? "lit" : "dark" };
                if ((bool)blocked.GetValue(plane))
                {
                    state.Add("locked");
                }
                if (plane.highlightBg != null && plane.highlightBg.enabled)
                {
                    state.Add("highlighted");
                }
                // The root is the figure's parent when it has one, so the path starts with the
                // holder's name, then the figure's, then the plane's.
                lines.Add(prefix + PathOf(plane.transform, figure.transform.parent ?? figure.transform) + ": " + string.Join(" ", state));
            }
            // Only the played figure reports solved, under its object name; a popup replay never
            // does.
            if (figure.finished && !figure.isInTutorialPopup)
            {
                lines.Add("solved: " + figure.name);
            }
            Objective(lines, figure);
        }

        if (figures.Any(f => !f.isInTutorialPopup))
        {
            if (Live(Indicator.Instance))
            {
                lines.Add("steps left: " + Indicator.Instance.maxTextSteps.text);
            }
            if (Live(UndoCounterIndicator.Instance))
            {
                // A missing field, or one that is not a Func<bool>, gives null, which prints no,
                // the same as a predicate that returns false.
                var canUndo = typeof(UndoCounterIndicator).GetField("canUseUndoPredicate", Private)
                    .GetValue(UndoCounterIndicator.Instance) as Func<bool>;
                lines.Add("undo: " + (canUndo != null && canUndo() ? "yes" : "no"));
            }
        }
    }

    /// <summary>
    /// The level under the menu's level holder is seen only while a level view is in front or
    /// sliding; elsewhere the level camera looks away from it.
    /// </summary>
    static bool InView(FigureController figure)
    {
        // Popup figures, a scene without the menu's animator, and any slide all count as seen.
        // Otherwise only the Level, MainTutorial and SettingsTutorial views show the level.
        if (figure.isInTutorialPopup || !Live(UIAnimator.Instance) || UIAnimator.animActive)
        {
            return true;
        }
        var state = UIAnimator.currentState;
        return state == UIAnimator.ViewState.Level || state == UIAnimator.ViewState.MainTutorial
            || state == UIAnimator.ViewState.SettingsTutorial;
    }

    static void Objective(List<string> lines, FigureController figure)
    {
        foreach (Transform child in figure.transform)
        {
            // The search covers each direct child's whole subtree, inactive objects included.
            // Every name containing "circleok" adds a line, named after that direct child.
            foreach (var mark in child.GetComponentsInChildren<Transform>(true))
            {
                if (mark.name.Contains("circleok"))
                {
                    lines.Add("objective: " + child.name + ", check " + (mark.gameObject.activeSelf ? "shown" : "hidden"));
                }
            }
        }
    }

    static void Map(List<string> lines)
    {
        // When the menu's animator is present, the map lines appear only while Map is in front or
        // a slide runs; without it, they are always tried.
        if (Live(UIAnimator.Instance) && UIAnimator.currentState != UIAnimator.ViewState.Map && !UIAnimator.animActive)
        {
            return;
        }
        var snap = UnityEngine.Object.FindObjectOfType<VerticalScrollSnap>();
        if (snap != null)
        {
            // Pages count the other way from chapters: with 3 pages, page 0 is chapter 3 and page
            // 2 is chapter 1.
            lines.Add("map page: " + snap.CurrentPage + " (chapter " + (snap.Pages - snap.CurrentPage) + ")");
        }

        var buttons = UnityEngine.Object.FindObjectsOfType<MapLevelButton>().OrderBy(b => b.levelId, StringComparer.Ordinal);
        // Ids sort ordinally and group by the text before their first underscore, so "2_05" goes
        // under chapter 2. Each id needs an underscore.
        foreach (var chapter in buttons.GroupBy(b => b.levelId.Substring(0, b.levelId.IndexOf('_'))))
        {
            lines.Add("map chapter " + chapter.Key + ": " + string.Join(" ", chapter.Select(b => b.levelId + "=" + ButtonState(b))));
        }

        foreach (var arrow in UnityEngine.Object.FindObjectsOfType<ArrowButton>())
        {
            var button = arrow.GetComponent<Button>();
            lines.Add("arrow " + arrow.name + ": " + OnOff(button.interactable && !arrow.hidden));
        }
    }

    /// <summary>
    /// Read from the images, as a player sees the button.
    /// </summary>
    static string ButtonState(MapLevelButton button)
    {
        // The checks run in order of precedence: locked beats perfect, and perfect beats
        // completed. A background alpha below 0.95 means completed, so alpha 0.5 reads completed
        // and alpha 1 reads available.
        if (button.baseCircleImage.enabled)
        {
            return "locked";
        }
        if (button.perfectIndicator.enabled)
        {
            return "perfect";
        }
        if (button.bgImage.color.a < 0.95f)
        {
            return "completed";
        }
        return "available";
    }

    static void LegacyMap(List<string> lines)
    {
        // With no legacy buttons, this section adds no line at all, not even level or camera.
        var buttons = UnityEngine.Object.FindObjectsOfType<LevelButton>().OrderBy(b => b.levelId, StringComparer.Ordinal).ToList();
        if (buttons.Count == 0)
        {
            return;
        }
        foreach (var button in buttons)
        {
            // These are the indexes of the active direct children, joined with commas. In the
            // legacy map they are bodies 0 to 3 as Scenes builds them, so "3" means only the
            // locked body shows.
            var bodies = Enumerable.Range(0, button.transform.childCount)
                .Where(i => button.transform.GetChild(i).gameObject.activeSelf);
            var animator = button.GetComponent<Animator>();
            // GetInt gives 0 for a key that was never saved; an empty animator state prints "-".
            lines.Add("button " + button.levelId + ": saved " + PlayerPrefs.GetInt(button.levelId)
                + ", body " + string.Join(",", bodies)
                + ", anim " + (string.IsNullOrEmpty(animator.state) ? "-" : animator.state));
        }
        if (!string.IsNullOrEmpty(LevelLoader.LevelId))
        {
            lines.Add("level: " + LevelLoader.LevelId);
        }
        if (Camera.main != null)
        {
            lines.Add("camera y: " + Number(Camera.main.transform.position.y));
        }
        if (Live(Fader.Instance))
        {
            lines.Add("fader: " + Number(Fader.Instance.renderer.color.a));
        }
        Scale(lines, "sound button", UnityEngine.Object.FindObjectOfType<SoundButton>());
        Scale(lines, "music button", UnityEngine.Object.FindObjectOfType<MusicButton>());
        var exit = UnityEngine.Object.FindObjectOfType<ExitButton>();
        if (exit != null)
        {
            lines.Add("exit button: " + OnOff(exit.GetComponent<BoxCollider>().enabled));
        }
    }

    static void Scale(List<string> lines, string what, Component button)
    {
        if (button != null)
        {
            lines.Add(what + ": " + Number(button.transform.localScale.y));
        }
    }

    static void Popup(List<string> lines)
    {
        var popup = TutorialPopupController.Instance;
        if (!Live(popup))
        {
            return;
        }
        // Texts appear only while the popup is active, and only those not faded to zero alpha.
        lines.Add("popup: " + (popup.gameObject.activeInHierarchy ? "shown" : "hidden"));
        if (popup.gameObject.activeInHierarchy)
        {
            if (popup.hintTextMesh.color.a > 0)
            {
                lines.Add("popup hint: " + OneLine(popup.hintTextMesh.text));
            }
            if (popup.tapTextMesh.color.a > 0)
            {
                lines.Add("popup tap: " + OneLine(popup.tapTextMesh.text));
            }
        }
    }

    static void Background(List<string> lines)
    {
        var background = BackgroundController.Instance;
        if (!Live(background))
        {
            return;
        }
        // Colours 1 and 3 of the gradient are printed as top and bottom, followed by the dark
        // image's alpha.
        lines.Add("background: top " + Hex(background.gradFX._Color1) + " bottom " + Hex(background.gradFX._Color3)
            + " dark " + Number(background.mapDarkImage.color.a));
    }

    static void Language(List<string> lines)
    {
        var controller = UnityEngine.Object.FindObjectOfType<LanguageController>();
        if (controller == null)
        {
            return;
        }
        lines.Add("language: " + I2.Loc.LocalizationManager.CurrentLanguage);
        // languageButtons is a private collection. Each element's public shadow and language
        // fields are read by reflection on the element's own type, and every button with an
        // enabled shadow is listed, so more than one can appear.
        var buttons = typeof(LanguageController).GetField("languageButtons", Private).GetValue(controller) as IEnumerable;
        foreach (object button in buttons)
        {
            var fields = button.GetType();
            var shadow = fields.GetField("shadow").GetValue(button) as Shadow;
            if (shadow != null && shadow.enabled)
            {
                lines.Add("language button: " + fields.GetField("language").GetValue(button));
            }
        }
    }

    static void Sound(List<string> lines)
    {
        var sound = SoundController.Instance;
        if (!Live(sound))
        {
            return;
        }
        lines.Add("sound: " + OnOff(sound.toggleSound.isOn));
        lines.Add("music: " + OnOff(sound.toggleMusic.isOn));
        // The track line appears only once a clip is set; the persistent sound controller is built
        // without one.
        if (sound.track.clip != null)
        {
            lines.Add("music track: " + sound.track.clip.name + (sound.track.mute ? " (muted)" : string.Empty));
        }
    }

    static void Overlays(List<string> lines)
    {
        // Host's GUI labels come first, then text meshes, clouds and loading icons as the scene
        // finds them.
        foreach (string label in Host.GuiLabels)
        {
            lines.Add("gui: " + OneLine(label));
        }
        var popup = TutorialPopupController.Instance;
        foreach (var label in UnityEngine.Object.FindObjectsOfType<TextMesh>())
        {
            // Popup texts are left to the popup section. A label counts as the popup's when its
            // nearest TutorialPopupController parent is the current instance.
            bool inPopup = Live(popup) && label.GetComponentInParent<TutorialPopupController>() == popup;
            if (!inPopup && !string.IsNullOrEmpty(label.text))
            {
                lines.Add("label " + label.name + ": " + OneLine(label.text));
            }
        }
        foreach (var cloud in UnityEngine.Object.FindObjectsOfType<Cloud>())
        {
            var image = cloud.GetComponent<Image>();
            var position = cloud.GetComponent<RectTransform>().anchoredPosition;
            // A cloud is in view only when its image is enabled and its canvas renderer is not
            // culled.
            lines.Add("cloud " + cloud.name + ": " + (image.enabled && !image.canvasRenderer.cull ? "in view" : "out of view")
                + " at " + Number(position.x) + "," + Number(position.y));
        }
        foreach (var icon in UnityEngine.Object.FindObjectsOfType<LoadingIcon>())
        {
            lines.Add("loading icon: fill " + Number(icon.GetComponent<Image>().fillAmount));
        }
    }

    /// <summary>
    /// The saved values: the levels a chapter a line, then the other keys there are.
    /// </summary>
    static void Saved(List<string> lines)
    {
        // Only level ids with a saved value appear, grouped by their first character, so "1_03"
        // falls under chapter 1.
        foreach (var chapter in MapController.levelIds.Where(PlayerPrefs.HasKey).GroupBy(id => id.Substring(0, 1)))
        {
            lines.Add("saved chapter " + chapter.Key + ": " + string.Join(" ", chapter.Select(id => id + "=" + PlayerPrefs.GetInt(id))));
        }
        foreach (var pair in PlayerPrefs.All.Where(p => !MapController.levelIds.Contains(p.Key)).OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            lines.Add("saved " + pair.Key + ": " + pair.Value);
        }
    }

    static bool Live(UnityEngine.Object o)
    {
        return o != null;
    }

    static string OnOff(bool on)
    {
        return on ? "on" : "off";
    }

    /// <summary>
    /// The path of names from root down to t, as `tap` takes it.
    /// </summary>
    static string PathOf(Transform t, Transform root)
    {
        string path = t.name;
        // The walk stops after adding root's name, so root is included. A plane P under figure F
        // under holder H, with H as root, gives "H/F/P"; if root is not an ancestor, the path runs
        // to the top.
        for (var p = t.parent; p != null && t != root; p = p.parent)
        {
            path = p.name + "/" + path;
            t = p;
        }
        return path;
    }

    static string OneLine(string text)
    {
        // CR is dropped and LF becomes " | ", so "a\r\nb" prints as "a | b".
        return text.Replace("\r", string.Empty).Replace("\n", " | ");
    }

    static string Number(float value)
    {
        // At most two decimals, in the invariant culture: 3 prints "3", 0.5 prints "0.5" and 1.234
        // prints "1.23".
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    static string Hex(Color c)
    {
        int Byte(float v)
        {
            // Rounds to the nearest byte value and clamps. For example, 0.5 gives 127.5, which
            // Math.Round takes to the even 128, and 1.2 gives 306, which is clamped to 255.
            return Math.Clamp((int)Math.Round(v * 255), 0, 255);
        }
        // Red, green, blue, then alpha, two hex digits each: opaque black is "#000000FF".
        return "#" + Byte(c.r).ToString("X2") + Byte(c.g).ToString("X2") + Byte(c.b).ToString("X2") + Byte(c.a).ToString("X2");
    }
}
