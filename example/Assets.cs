using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The project's assets, as the Unity project holds them: the Settings asset, the level prefabs
/// under Resources/Levels, the popup tiles, the hint objectives and the language source.
/// </summary>
public static class Assets
{
    const float GridStep = 285f;

    const PlaneType S = PlaneType.Simple;
    const PlaneType C = PlaneType.Chain;
    const PlaneType B = PlaneType.Blocked;
    const PlaneType H = PlaneType.DirectionalHorizontal;
    const PlaneType V = PlaneType.DirectionalVertical;
    const PlaneType W = PlaneType.Twin;
    const PlaneType O = PlaneType.TapOnly;

    /// <summary>
    /// A level layout: tiles at grid positions (x, z in steps of 285), lit or dark, and the taps
    /// that solve it (tile indices, in order). Each solution is the fewest taps there are, checked
    /// by hand against Plane.OnClick: Simple flips itself and its four neighbours; Chain, when a
    /// neighbour flips it, flips its own neighbours too; Blocked can't be tapped and its first flip
    /// only unlocks it; Directional flips only its row or column neighbours; a Twin's flip sets every
    /// Twin to its new state; TapOnly is never flipped by a neighbour.
    /// </summary>
    class Template
    {
        public readonly (PlaneType type, float x, float z, bool lit)[] tiles;
        public readonly int[] solution;

        public Template(int[] solution, params (PlaneType, float, float, bool)[] tiles)
        {
            this.solution = solution;
            this.tiles = tiles;
        }
    }

    static readonly Dictionary<string, Template> Templates = new Dictionary<string, Template>
    {
        // Simple: the middle tile flips the row.
        { "row3", new Template(new[] { 1 }, (S, -1, 0, true), (S, 0, 0, true), (S, 1, 0, true)) },
        { "cross", new Template(new[] { 0 }, (S, 0, 0, true), (S, 1, 0, true), (S, -1, 0, true), (S, 0, 1, true), (S, 0, -1, true)) },
        { "corner", new Template(new[] { 0 }, (S, -0.5f, -0.5f, true), (S, 0.5f, -0.5f, true), (S, -0.5f, 0.5f, true), (S, 0.5f, 0.5f, false)) },
        { "gap3", new Template(new[] { 0, 2 }, (S, -1, 0, true), (S, 0, 0, false), (S, 1, 0, true)) },
        { "row4", new Template(new[] { 0, 3 }, (S, -1.5f, 0, true), (S, -0.5f, 0, true), (S, 0.5f, 0, true), (S, 1.5f, 0, true)) },
        // Chain: tile 3 flips the chain, which flips the far end.
        { "chain4", new Template(new[] { 2 }, (S, -1.5f, 0, true), (C, -0.5f, 0, true), (S, 0.5f, 0, true), (S, 1.5f, 0, true)) },
        { "chainL", new Template(new[] { 2, 4 }, (S, -1, 0, true), (C, 0, 0, true), (S, 1, 0, false), (S, 0, 1, false), (S, 1, 1, false)) },
        // Blocked: a neighbour's flip unlocks it.
        { "block3", new Template(new[] { 1 }, (B, -1, 0, false), (S, 0, 0, true), (S, 1, 0, true)) },
        { "block4", new Template(new[] { 1, 3 }, (B, -1.5f, 0, false), (S, -0.5f, 0, true), (S, 0.5f, 0, false), (S, 1.5f, 0, true)) },
        // Directional: only the row (horizontal) or the column (vertical) flips.
        { "horiz", new Template(new[] { 1 }, (S, -1, 0, true), (H, 0, 0, true), (S, 1, 0, true), (S, 0, 1, false)) },
        { "vert", new Template(new[] { 1 }, (S, 0, -1, true), (V, 0, 0, true), (S, 0, 1, true), (S, 1, 0, false)) },
        { "hv", new Template(new[] { 0, 4 }, (H, -0.5f, 0, true), (V, 0.5f, 0, false), (S, -1.5f, 0, true), (S, 0.5f, 1, false), (S, 0.5f, -1, true)) },
        // Twin: every twin takes the flipped twin's state.
        { "twin3", new Template(new[] { 0 }, (W, -0.5f, -0.5f, true), (S, 0.5f, -0.5f, true), (W, 0.5f, 0.5f, true)) },
        { "twin4", new Template(new[] { 3 }, (W, -1.5f, 0, true), (S, -0.5f, 0, false), (S, 0.5f, 0, true), (W, 1.5f, 0, true)) },
        { "twinmix", new Template(new[] { 1, 3 }, (W, -1, 0, true), (S, 0, 0, false), (W, 1, 0, true), (S, 0, 1, false)) },
        // TapOnly: only a direct tap flips it.
        { "tap2", new Template(new[] { 0 }, (O, -0.5f, 0, true), (S, 0.5f, 0, true)) },
        { "tap3", new Template(new[] { 0, 1 }, (O, -1, 0, true), (S, 0, 0, false), (S, 1, 0, true)) },
        { "mix", new Template(new[] { 0, 2 }, (O, -1.5f, 0, true), (S, -0.5f, 0, false), (C, 0.5f, 0, true), (B, 1.5f, 0, false), (S, 0.5f, 1, true)) },
    };

    /// <summary>
    /// The templates of each chapter, cycled over its levels; the first one brings in the
    /// chapter's tile type and is also its hint popup's level.
    /// </summary>
    static readonly string[][] ChapterTemplates =
    {
        new[] { "row3", "cross", "corner", "gap3", "row4" },
        new[] { "chain4", "chainL", "row4", "cross", "gap3" },
        new[] { "block3", "block4", "chainL", "gap3" },
        new[] { "horiz", "vert", "hv", "block4" },
        new[] { "twin3", "twin4", "twinmix", "hv" },
        new[] { "tap2", "tap3", "mix", "twinmix" },
        new[] { "mix" },
    };

    static Settings settings;
    static LanguageSource languageSource;

    /// <summary>
    /// The Settings asset (made on first use, remade by Build).
    /// </summary>
    public static Settings Settings
    {
        get
        {
            if (settings == null)
            {
                settings = MakeSettings();
            }
            return settings;
        }
    }

    public static string[] LevelPaths { get; private set; } = new string[0];
    public static GameObject[] PopupTiles { get; private set; } = new GameObject[0];
    public static GameObject[] HintObjectives { get; private set; } = new GameObject[0];

    public static void Build()
    {
        settings = MakeSettings();
        var paths = new List<string>();
        var popupTiles = new List<GameObject>();
        var objectives = new List<GameObject>();

        Host.Build(() =>
        {
            foreach (string id in MapController.levelIds)
            {
                Register("Levels/Level" + id, MakeLevel(id), paths);
            }
            for (int i = 1; i <= 2; i++)
            {
                Register("Levels/Level_Tutorial_" + i, MakeLevel("Tutorial_" + i), paths);
            }
            for (int chapter = 2; chapter <= 6; chapter++)
            {
                Register("Levels/PopupTutorial_0" + chapter, MakeLevel("PopupTutorial_0" + chapter), paths);

                // The picture of the chapter's new tile that the popup shows beside its replay.
                string type = Templates[ChapterTemplates[chapter - 1][0]].tiles[TypeTile(chapter)].type.ToString();
                var tile = new GameObject("PopupTutorial_0" + chapter + "_" + type);
                tile.AddComponent<SpriteRenderer>();
                Host.MakeAsset(tile);
                popupTiles.Add(tile);
            }
            for (int chapter = 1; chapter <= 6; chapter++)
            {
                var objective = new GameObject("Objective_" + chapter);
                objective.AddComponent<SpriteRenderer>();
                var check = new GameObject("circleok");
                check.transform.SetParent(objective.transform, false);
                check.AddComponent<SpriteRenderer>();
                Host.MakeAsset(objective);
                objectives.Add(objective);
            }
        });

        LevelPaths = paths.ToArray();
        PopupTiles = popupTiles.ToArray();
        HintObjectives = objectives.ToArray();
        BuildLanguageSource();
    }

    static void Register(string path, GameObject level, List<string> paths)
    {
        Host.RegisterAsset(path, level);
        paths.Add(path);
    }

    /// <summary>
    /// The first tile of the chapter's first template that has the chapter's new type.
    /// </summary>
    static int TypeTile(int chapter)
    {
        var tiles = Templates[ChapterTemplates[chapter - 1][0]].tiles;
        for (int i = 0; i < tiles.Length; i++)
        {
            if (tiles[i].type != PlaneType.Simple)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// One level hierarchy, not marked as asset. id: a map level ("3_05"), "Tutorial_N" or
    /// "PopupTutorial_0N". Every level keeps its solution in forcedTutorialData.planesToClick
    /// (the popup replays it); only the tutorial levels force it.
    /// </summary>
    public static GameObject MakeLevel(string id)
    {
        string rootName = "Level" + id;
        string template;
        string objective = string.Empty;
        string hint = string.Empty;
        bool forced = false;

        if (id.StartsWith("Tutorial_"))
        {
            rootName = "Level_" + id;
            template = id == "Tutorial_1" ? "row3" : "row4";
            forced = true;
        }
        else if (id.StartsWith("PopupTutorial_0"))
        {
            rootName = id;
            template = ChapterTemplates[int.Parse(id.Substring(id.Length - 1)) - 1][0];
        }
        else
        {
            int chapter = id[0] - '0';
            int number = int.Parse(id.Substring(2));
            string[] list = ChapterTemplates[chapter - 1];
            template = list[(number - 1) % list.Length];
            // The first level of chapters 2 to 6, and 1_05, show a hint objective.
            if ((number == 1 && chapter >= 2 && chapter <= 6) || id == "1_05")
            {
                objective = "Objective_" + chapter;
                hint = "Hint_" + chapter;
            }
        }

        var t = Templates[template];
        var root = new GameObject(rootName);
        var figure = root.AddComponent<FigureController>();
        figure.perfectScore = t.solution.Length;
        figure.objectiveGOName = objective;
        figure.hintTextTerm = hint;
        figure.isForcedTutorial = forced;

        var planes = new Plane[t.tiles.Length];
        for (int i = 0; i < t.tiles.Length; i++)
        {
            var tile = t.tiles[i];
            planes[i] = MakeTile("Tile_" + (i + 1), root.transform, tile.type, tile.lit,
                new Vector3(tile.x * GridStep, 0, tile.z * GridStep));
            planes[i].figureController = figure;
        }

        var solution = new Plane[t.solution.Length];
        for (int i = 0; i < solution.Length; i++)
        {
            solution[i] = planes[t.solution[i]];
        }
        figure.forcedTutorialData = new FigureController.ForcedTutorialData { planesToClick = solution };
        return root;
    }

    /// <summary>
    /// A tile: collider for taps, animator, the three faces, dirt, highlight border and background;
    /// a locked tile also has its indicator.
    /// </summary>
    static Plane MakeTile(string name, Transform parent, PlaneType type, bool lit, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.AddComponent<BoxCollider>();
        var plane = go.AddComponent<Plane>();
        plane.type = type;
        plane.state = lit;
        plane.animator = go.AddComponent<Animator>();

        SpriteRenderer Part(string partName)
        {
            var part = new GameObject(partName);
            part.transform.SetParent(go.transform, false);
            return part.AddComponent<SpriteRenderer>();
        }

        plane.leftSprite = Part("Left");
        plane.rightSprite = Part("Right");
        plane.topSprite = Part("Top");
        plane.topDirtSprite = Part("TopDirt");
        plane.dirtFXAdditive = new[] { plane.topDirtSprite.gameObject.AddComponent<_2dxFX_Additive>() };
        if (type == PlaneType.Blocked)
        {
            plane.topIndicatorSprite = Part("TopIndicator");
        }
        plane.highlightBorder = new Plane.MultipleSpriteRenderer { sprites = new[] { Part("HighlightBorder"), Part("HighlightGlow") } };
        plane.highlightBg = Part("HighlightBg");
        return plane;
    }

    static Settings MakeSettings()
    {
        var s = ScriptableObject.CreateInstance<Settings>();
        s.planeBlockedColor = new Color(0.35f, 0.35f, 0.4f);
        s.planeDisabledColor = new Color(0.2f, 0.22f, 0.28f);
        s.planeHighlightAnimDuration = 0.2f;
        s.planeDirtFade = 0.5f;
        s.planeColors = new[]
        {
            new Color(0.2f, 0.8f, 0.7f),
            new Color(1f, 0.6f, 0.2f),
            new Color(0.95f, 0.35f, 0.6f),
            new Color(0.3f, 0.55f, 1f),
            new Color(0.45f, 0.85f, 0.3f),
            new Color(0.65f, 0.4f, 0.95f),
            new Color(1f, 0.85f, 0.25f),
        };
        s.mainScreenBackgroundColor = Gradient(0.25f, 0.6f, 0.85f, 0.1f, 0.2f, 0.45f);
        s.backgroundColors = new[]
        {
            Gradient(0.55f, 0.85f, 0.8f, 0.1f, 0.35f, 0.4f),
            Gradient(1f, 0.8f, 0.55f, 0.5f, 0.25f, 0.1f),
            Gradient(1f, 0.7f, 0.8f, 0.45f, 0.1f, 0.3f),
            Gradient(0.6f, 0.75f, 1f, 0.1f, 0.2f, 0.5f),
            Gradient(0.7f, 0.95f, 0.6f, 0.15f, 0.4f, 0.1f),
            Gradient(0.8f, 0.7f, 1f, 0.3f, 0.15f, 0.45f),
            Gradient(1f, 0.95f, 0.6f, 0.5f, 0.4f, 0.1f),
        };
        s.baseCircleLockedColor = new Color(0.5f, 0.5f, 0.55f);
        s.borderColor = Color.white;
        s.shadowColor = new Color(0f, 0f, 0f, 0.3f);
        s.levelNumberTextColor = Color.white;
        s.perfectIndicatorColor = new Color(1f, 0.85f, 0.2f);
        s.availableBackgroundColor = new Color(0.9f, 0.9f, 0.9f);
        s.uiAnimCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
        s.levelAnimCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
        s.objectiveHeight = 200f;
        s.hintHeight = 200f;
        s.objectiveScaleCoff = 1f;
        s.hintScaleCoff = 1f;
        s.dirtFadingValue = 0.6f;
        return s;
    }

    static Settings.BackgroundGradient Gradient(float r1, float g1, float b1, float r2, float g2, float b2)
    {
        return new Settings.BackgroundGradient { color1 = new Color(r1, g1, b1), color2 = new Color(r2, g2, b2) };
    }

    /// <summary>
    /// English and German, with every term the game reads and the scene's texts use.
    /// </summary>
    static void BuildLanguageSource()
    {
        if (languageSource != null)
        {
            LocalizationManager.Sources.Remove(languageSource);
        }
        var source = new LanguageSource();
        source.AddLanguage("English");
        source.AddLanguage("German");

        source.AddTerm("Title", "Tiles", "Kacheln");
        source.AddTerm("Play", "Play", "Spielen");
        source.AddTerm("Settings", "Settings", "Einstellungen");
        source.AddTerm("Back", "Back", "Zurück");
        source.AddTerm("Language", "Language", "Sprache");
        source.AddTerm("Language_Title", "Choose your language", "Wähle deine Sprache");
        source.AddTerm("Ok", "OK", "OK");
        source.AddTerm("Tutorial", "Tutorial", "Anleitung");
        source.AddTerm("Map", "Map", "Karte");
        source.AddTerm("Reload", "Restart", "Neustart");
        source.AddTerm("Undo", "Undo", "Zurücknehmen");
        source.AddTerm("Close", "Close", "Schließen");
        source.AddTerm("Credits_Title", "Thank you for playing!", "Danke fürs Spielen!");
        source.AddTerm("Credits_Text", "A puzzle game of tiles", "Ein Rätselspiel mit Kacheln");
        source.AddTerm("Tut_text_1", "Tap the glowing tile", "Tippe auf die leuchtende Kachel");
        source.AddTerm("Tut_text_2", "Turn every tile off", "Schalte alle Kacheln aus");
        source.AddTerm("Popup_Tap", "Tap to continue", "Tippe, um weiterzumachen");
        for (int chapter = 1; chapter <= 7; chapter++)
        {
            source.AddTerm("Chapter_" + chapter, "Chapter " + chapter, "Kapitel " + chapter);
        }
        source.AddTerm("Tutorial_Popup_Chapter_2", "A chain tile passes the flip on to its neighbours",
            "Eine Kettenkachel gibt das Umdrehen an ihre Nachbarn weiter");
        source.AddTerm("Tutorial_Popup_Chapter_3", "A locked tile opens when a neighbour flips it",
            "Eine gesperrte Kachel öffnet sich, wenn ein Nachbar sie umdreht");
        source.AddTerm("Tutorial_Popup_Chapter_4", "Arrow tiles flip only along their arrow",
            "Pfeilkacheln drehen nur in Pfeilrichtung um");
        source.AddTerm("Tutorial_Popup_Chapter_5", "Twin tiles always match each other",
            "Zwillingskacheln sind immer gleich");
        source.AddTerm("Tutorial_Popup_Chapter_6", "Some tiles flip only when tapped",
            "Manche Kacheln drehen sich nur, wenn man sie antippt");
        source.AddTerm("Hint_1", "Reach the star", "Erreiche den Stern");
        source.AddTerm("Hint_2", "Use the chain", "Nutze die Kette");
        source.AddTerm("Hint_3", "Open the lock", "Öffne das Schloss");
        source.AddTerm("Hint_4", "Follow the arrows", "Folge den Pfeilen");
        source.AddTerm("Hint_5", "Match the twins", "Gleiche die Zwillinge an");
        source.AddTerm("Hint_6", "Tap it yourself", "Tippe selbst");

        languageSource = source;
        LocalizationManager.Sources.Add(source);
    }
}
