using System;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene 1 (main), as its scene file holds it: the menu canvas with its seven views, the level
/// camera and holder, the map of chapters, the hint popup, the language buttons and the
/// controllers, joined as the game's fields and calls imply. Roots are made in the order their
/// Start must run: MapController fills the map before BackgroundController sets the main screen's
/// colours and before the scroll snap reads its pages.
/// </summary>
public static class MainScene
{
    const float Width = 1080f;
    const float Height = 1920f;

    public static void Build()
    {
        Persistent.EnsureBuilt();

        new GameObject("AnalyticsController").AddComponent<AnalyticsController>();
        var map = new GameObject("MapController").AddComponent<MapController>();

        var backgroundGo = new GameObject("Background");
        backgroundGo.AddComponent<SpriteRenderer>();
        var background = backgroundGo.AddComponent<BackgroundController>();
        background.gradFX = backgroundGo.AddComponent<_2dxFX_4Gradients>();
        background.topGradient = new Gradient();
        background.botGradient = new Gradient();
        background.mapDarkImageGradient = new Gradient();

        var loader = new GameObject("LevelLoader").AddComponent<LevelLoader>();
        var language = new GameObject("LanguageController").AddComponent<LanguageController>();

        var cameraGo = new GameObject("LevelCamera");
        cameraGo.tag = "MainCamera";
        var levelCamera = cameraGo.AddComponent<Camera>();
        levelCamera.orthographicSize = 5f;

        // Levels are laid out in steps of 285; the root scales them to the camera's few units.
        var levelRoot = new GameObject("LevelRoot");
        levelRoot.transform.localScale = Vector3.one * 0.003f;
        var levelHolder = new GameObject("LevelHolder");
        levelHolder.transform.SetParent(levelRoot.transform, false);

        var canvasGo = UI("Canvas", null, 0, 0, Width, Height);
        canvasGo.AddComponent<Canvas>();
        var raycaster = canvasGo.AddComponent<GraphicRaycaster>();
        var ui = canvasGo.AddComponent<UIAnimator>();
        ui.canvas = canvasGo.GetComponent<Canvas>();
        ui.graphicRaycaster = raycaster;
        ui.levelCamera = levelCamera;
        var canvas = canvasGo.transform;

        background.mapDarkImage = Img("MapDarkImage", canvas, 0, 0, Width, Height);
        background.mapDarkImage.color = Color.clear;

        // The views slide within a holder of their own, under the loading icon and popup blocker.
        var views = View("Views", canvas);
        ui.mainView = View("MainView", views);
        ui.settingsView = View("SettingsView", views);
        ui.mapView = View("MapView", views);
        ui.levelView = View("LevelView", views);
        ui.tutorialView = View("TutorialView", views);
        ui.creditsView = View("CreditsView", views);
        ui.languageView = View("LanguageView", views);
        ui.leftHolder = View("LeftHolder", views);
        ui.rightHolder = View("RightHolder", views);

        // Main
        var main = ui.mainView.transform;
        Label("Title", main, "Title", 0, 600);
        UIButton("PlayButton", main, 0, 0, loader.OnPlayButton, "Play");
        UIButton("SettingsButton", main, 0, -250, loader.OnSettingsButton, "Settings");
        MakeCloud("Cloud_1", ui.mainView, true, UIAnimator.ViewState.Main, 400);
        MakeCloud("Cloud_2", ui.mainView, false, UIAnimator.ViewState.Main, -400);

        // Settings
        var settings = ui.settingsView.transform;
        Label("SettingsTitle", settings, "Settings", 0, 700);
        UIButton("LanguageButton", settings, 0, 200, loader.OnLanguageButton, "Language");
        UIButton("TutorialButton", settings, 0, -50, loader.TutorialButtonPressed, "Tutorial");
        UIButton("SettingsBackButton", settings, 0, -800, loader.OnBackFromSettingsButton, "Back");

        // Tutorial (from Settings; the main screen's tutorial has no view of its own)
        Label("TutorialText", ui.tutorialView.transform, "Tut_text_1", 0, 700);
        Label("TutorialText2", ui.tutorialView.transform, "Tut_text_2", 0, -700);

        // Credits
        var credits = ui.creditsView.transform;
        Label("CreditsTitle", credits, "Credits_Title", 0, 300);
        Label("CreditsText", credits, "Credits_Text", 0, 0);
        UIButton("CreditsCloseButton", credits, 0, -700, loader.HideFinalCredits, "Close");

        // Language
        var languageView = ui.languageView.transform;
        Label("LanguageTitle", languageView, "Language_Title", 0, 600);
        var english = LanguageButton("Lang_English", languageView, -250, "English", "English", language);
        var german = LanguageButton("Lang_German", languageView, 250, "German", "Deutsch", language);
        SetLanguageButtons(language, english, german);
        UIButton("LanguageSubmitButton", languageView, 0, -600, loader.OnLanguageSubmitButton, "Ok");

        // Level
        var levelView = ui.levelView.gameObject.AddComponent<LevelView>();
        var level = ui.levelView.transform;
        BuildIndicator(level);
        BuildUndo(level);
        UIButton("ReloadButton", level, 350, 800, levelView.ReloadButton, "Reload");
        UIButton("LevelMapButton", level, -350, 800, levelView.MapButton, "Map");

        // Map
        BuildMap(map, background, ui.mapView, loader);
        UIButton("MapBackButton", ui.mapView.transform, -400, 850, loader.OnMainMapButton, "Back");
        MakeCloud("Cloud_3", ui.mapView, true, UIAnimator.ViewState.Map, 0);

        var loading = Img("LoadingIcon", canvas, 450, -850, 80, 80).gameObject.AddComponent<LoadingIcon>();
        loading.rotateSpeed = 180f;

        var blocker = Img("PopupBlocker", canvas, 0, 0, Width, Height).gameObject;
        blocker.GetComponent<Image>().color = Color.clear;
        blocker.SetActive(false);

        // The canvas's own animator plays the menu's "Init" animation.
        loader.levelHolder = levelHolder.transform;
        loader.uiAnimator = ui;
        loader.initAnimation = canvasGo.AddComponent<Animator>();
        loader.holderAnimator = levelHolder.AddComponent<Animator>();
        loader.SetCachedLevelPaths(Assets.LevelPaths);
        SetField(loader, "cachedHintsObjectives", Assets.HintObjectives);

        BuildPopup(blocker);
    }

    // ---- parts ----

    /// <summary>
    /// The hint popup: a world object on its own sorting layer with its overlay, level and tile
    /// holders and texts; its animator's clips call back at their ends.
    /// </summary>
    static void BuildPopup(GameObject blocker)
    {
        var go = new GameObject("TutorialPopup");
        go.transform.localScale = Vector3.one * 0.003f;
        go.AddComponent<SpriteRenderer>().sortingLayerID = 3;
        var animator = go.AddComponent<Animator>();
        animator.AddEvent("Show", 0.5f, "OnShowAnimEnd");
        animator.AddEvent("Hide", 0.5f, "OnHideAnimEnd");
        var popup = go.AddComponent<TutorialPopupController>();
        popup.animator = animator;
        popup.planeDelay = 0.3f;
        popup.onLevelStartDelay = 0.5f;
        popup.onLevelFinishDelay = 0.5f;
        popup.canvasBlocker = blocker;
        popup.tilesGameObjects = Assets.PopupTiles;

        // The overlay has a collider, so a player can tap it to dismiss the popup.
        var overlay = Child("PopupOverlay", go.transform);
        overlay.AddComponent<BoxCollider>();
        popup.overlaySpriteRenderer = overlay.AddComponent<SpriteRenderer>();
        popup.overlaySpriteRenderer.color = Color.clear;
        popup.levelHolder = Child("PopupLevelHolder", go.transform).transform;
        popup.tilesHolder = Child("PopupTilesHolder", go.transform).transform;
        popup.tilesHolder.localPosition = new Vector3(0, 600, 0);

        var hint = Child("HintText", go.transform);
        hint.transform.localPosition = new Vector3(0, 900, 0);
        popup.hintTextMesh = hint.AddComponent<TextMesh>();
        popup.hitTextLocalize = hint.AddComponent<Localize>();

        var tap = Child("TapText", go.transform);
        tap.transform.localPosition = new Vector3(0, -900, 0);
        popup.tapTextMesh = tap.AddComponent<TextMesh>();
        tap.AddComponent<Localize>().Term = "Popup_Tap";
    }

    static void BuildIndicator(Transform parent)
    {
        var go = UI("Indicator", parent, 0, 800, 200, 200);
        var indicator = go.AddComponent<Indicator>();
        indicator.animator = go.AddComponent<Animator>();
        indicator.indicatorCavasGroup = go.AddComponent<CanvasGroup>();
        indicator.IndicatorBgImage = Img("IndicatorBg", go.transform, 0, 0, 200, 200);
        indicator.maxTextSteps = MakeText("StepsText", go.transform, 0, 0);
    }

    static void BuildUndo(Transform parent)
    {
        var go = UI("UndoIndicator", parent, 0, -800, 200, 200);
        var undo = go.AddComponent<UndoCounterIndicator>();
        undo.animator = go.AddComponent<Animator>();
        undo.indicatorBgImage = Img("UndoBg", go.transform, 0, 0, 200, 200);
        undo.counterText = MakeText("UndoCounterText", go.transform, 0, 0);
        UIButton("UndoButton", parent, 0, -650, undo.OnUndoButton, "Undo");
    }

    /// <summary>
    /// The map: a paged scroll whose pages MapController adds from its chapters (kept meanwhile
    /// in an inactive store), chapters 1 to 6 of ten buttons and chapter 7 of one, each page with
    /// its title and arrows.
    /// </summary>
    static void BuildMap(MapController map, BackgroundController background, RectTransform mapView, LevelLoader loader)
    {
        var scrollGo = UI("MapScroll", mapView, 0, 0, Width, Height);
        var scroll = scrollGo.AddComponent<ScrollRect>();
        scroll.content = UI("MapContent", scrollGo.transform, 0, 0, Width, Height).GetComponent<RectTransform>();
        var snap = scrollGo.AddComponent<VerticalScrollSnap>();
        snap._scroll_rect = scroll;

        var store = UI("ChapterStore", mapView, 0, 0, Width, Height);
        store.SetActive(false);

        map.verticalScrollSnap = snap;
        map.backgroundController = background;
        background.mapScrollRect = scroll;
        map.chapters = new GameObject[7];

        for (int chapter = 1; chapter <= 7; chapter++)
        {
            var page = UI("Chapter_" + chapter, store.transform, 0, 0, Width, Height);
            map.chapters[chapter - 1] = page;
            Label("ChapterTitle_" + chapter, page.transform, "Chapter_" + chapter, 0, 750);

            int count = chapter == 7 ? 1 : 10;
            var buttons = new MapLevelButton[count];
            for (int i = 0; i < count; i++)
            {
                string id = chapter + "_" + (i + 1).ToString("00");
                buttons[i] = MapButton(id, page.transform, i % 2 == 0 ? -250 : 250, -700 + i * 150, i + 1);
            }
            for (int i = 0; i < count; i++)
            {
                buttons[i].levelButtonsToUnlock = i + 1 < count ? new[] { buttons[i + 1] } : new MapLevelButton[0];
            }

            // "Up" arrows lead to the next chapter, "Down" ones back; the one on chapter 6 waits
            // for every level to be perfect.
            if (chapter < 7)
            {
                Arrow("ArrowUp_" + chapter, page.transform, 880, chapter == 6 ? "6_10" : string.Empty);
            }
            if (chapter > 1)
            {
                Arrow("ArrowDown_" + chapter, page.transform, -880, string.Empty);
            }
        }
    }

    /// <summary>
    /// A map button: child 0 is the body holding the images (the unlock animation moves it),
    /// child 1 the stick to the next button. The Unlock clip calls back at its start and end.
    /// </summary>
    static MapLevelButton MapButton(string id, Transform page, float x, float y, int number)
    {
        var go = UI("Map_" + id, page, x, y, 160, 160);
        var body = UI("Body", go.transform, 0, 0, 160, 160).transform;
        var stick = Img("Stick", go.transform, 0, 75, 20, 150);

        var button = go.AddComponent<MapLevelButton>();
        button.levelId = id;
        button.baseCircleImage = Img("BaseCircle", body, 0, 0, 160, 160);
        button.shadowImage = Img("Shadow", body, 0, -10, 160, 160);
        button.bgImage = Img("Bg", body, 0, 0, 150, 150);
        button.borderImage = Img("Border", body, 0, 0, 160, 160);
        button.dirtImage = Img("Dirt", body, 0, 0, 150, 150);
        button.dirtAdditive = button.dirtImage.gameObject.AddComponent<_2dxFX_Additive>();
        button.perfectIndicator = Img("Perfect", body, 0, 0, 80, 80);
        button.levelNumberText = MakeText("Number", body, 0, 0);
        button.levelNumberText.text = number.ToString();
        button.stickImagesToShow = new[] { stick };

        button.animator = go.AddComponent<Animator>();
        button.animator.AddEvent("Unlock", 0.1f, "OnAnimStart");
        button.animator.AddEvent("Unlock", 0.6f, "OnAnimEnd");

        go.AddComponent<Image>().color = Color.clear;
        go.AddComponent<Button>().onClick.AddListener(button.OnClick);
        go.AddComponent<UIButtonSound>();
        return button;
    }

    static void Arrow(string name, Transform page, float y, string lvlIdToCheck)
    {
        var go = UI(name, page, 0, y, 150, 100);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        go.AddComponent<ArrowButton>().lvlIdToCheck = lvlIdToCheck;
        go.AddComponent<UIButtonSound>();
    }

    /// <summary>
    /// A language button: picks the language through LanguageController (which saves it and marks
    /// the button) and through I2's SetLanguage; its shadow and label show the selection.
    /// </summary>
    static GameObject LanguageButton(string name, Transform parent, float x, string language, string caption, LanguageController controller)
    {
        var go = UI(name, parent, x, 0, 400, 150);
        go.AddComponent<Image>();
        go.AddComponent<Shadow>();
        var label = MakeText(name + "Label", go.transform, 0, 0);
        label.text = caption;
        var setLanguage = go.AddComponent<SetLanguage>();
        setLanguage._Language = language;
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(() => controller.SetLanguage(language));
        button.onClick.AddListener(setLanguage.ApplyLanguage);
        go.AddComponent<UIButtonSound>();
        return go;
    }

    /// <summary>
    /// LanguageController.languageButtons is a private array of a private serializable class, as
    /// the scene file fills it: one entry per language button.
    /// </summary>
    static void SetLanguageButtons(LanguageController controller, params GameObject[] buttons)
    {
        var entryType = typeof(LanguageController).GetNestedType("LanguageButton", BindingFlags.NonPublic);
        var entries = Array.CreateInstance(entryType, buttons.Length);
        for (int i = 0; i < buttons.Length; i++)
        {
            var entry = Activator.CreateInstance(entryType, true);
            entryType.GetField("language").SetValue(entry, buttons[i].GetComponent<SetLanguage>()._Language);
            entryType.GetField("shadow").SetValue(entry, buttons[i].GetComponent<Shadow>());
            entryType.GetField("text").SetValue(entry, buttons[i].GetComponentInChildren<Text>());
            entries.SetValue(entry, i);
        }
        SetField(controller, "languageButtons", entries);
    }

    /// <summary>
    /// A cloud drifting over its view. Scaled a little past its rect, so that where Cloud.Refresh
    /// places it, just touching the view's edge, it already overlaps the view and is not culled.
    /// </summary>
    static void MakeCloud(string name, RectTransform view, bool left, UIAnimator.ViewState state, float y)
    {
        var image = Img(name, view, 0, y, 300, 150);
        image.transform.localScale = Vector3.one * 1.2f;
        image.raycastTarget = false;
        var cloud = image.gameObject.AddComponent<Cloud>();
        cloud.LeftDirection = left;
        cloud.ParentRectTransform = view;
        cloud.ViewState = state;
    }

    // ---- helpers ----

    static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject UI(string name, Transform parent, float x, float y, float w, float h)
    {
        var go = new GameObject(name);
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(w, h);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        rect.anchoredPosition = new Vector2(x, y);
        return go;
    }

    static RectTransform View(string name, Transform parent)
    {
        return UI(name, parent, 0, 0, Width, Height).GetComponent<RectTransform>();
    }

    static Image Img(string name, Transform parent, float x, float y, float w, float h)
    {
        return UI(name, parent, x, y, w, h).AddComponent<Image>();
    }

    static Text MakeText(string name, Transform parent, float x, float y)
    {
        return UI(name, parent, x, y, 400, 100).AddComponent<Text>();
    }

    /// <summary>
    /// A text whose words come from a localization term.
    /// </summary>
    static Text Label(string name, Transform parent, string term, float x, float y)
    {
        var text = MakeText(name, parent, x, y);
        text.gameObject.AddComponent<Localize>().Term = term;
        return text;
    }

    static Button UIButton(string name, Transform parent, float x, float y, UnityAction onClick, string term)
    {
        var go = UI(name, parent, x, y, 400, 150);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        go.AddComponent<UIButtonSound>();
        Label(name + "Label", go.transform, term, 0, 0);
        return button;
    }
}
