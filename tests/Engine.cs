/*
 * Resets the game's statics between in-process test runs and gives the tests ways to drive it.
 * Fresh clears the log, redirects standard error, moves persistent data to a new temporary folder
 * and optionally writes prefs there, then restores the listed static fields by reflection. Game
 * calls Fresh, then Program.Setup, then loads a scene. Tap and OpenLevel press objects by name.
 * Figure builds a tile figure from a layout string, and Tiles reads it back in the same notation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the "engine" collection share these statics, so xUnit runs them one at a time instead
/// of in parallel.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}

/// <summary>
/// In-process runs on the engine stand-in. The game keeps much in statics; Fresh puts back every
/// one a test may meet, as a new process would have them.
/// </summary>
public static class Engine
{
    /// <summary>
    /// NonPublic is included so that Get and Set can reach private statics and backing fields as
    /// well as public ones.
    /// </summary>
    const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>
    /// Fresh replaces this list rather than clearing it, so a reference taken before a Fresh keeps
    /// the earlier run's lines.
    /// </summary>
    public static List<string> Log = new List<string>();
    public static StringWriter Errors = new StringWriter();

    public static void Fresh(Dictionary<string, object> prefs = null)
    {
        Host.Reset();
        Log = new List<string>();
        // This has to come after Log is reassigned: the delegate is bound to one list instance,
        // and binding it earlier would keep filling the old list.
        Host.Log = Log.Add;
        Errors = new StringWriter();
        // Console.SetError redirects standard error for the whole process, so anything written
        // there lands in this run's Errors.
        Console.SetError(Errors);
        // Only a folder made by an earlier Fresh (its name holds "game-") is deleted; the path the
        // process started with is left alone.
        if (Application.persistentDataPath.Contains("game-"))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
        // The "N" format gives 32 hex digits without hyphens, so every Fresh gets a folder of its
        // own.
        var folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        if (prefs != null)
        {
            // Prefs are written into the new folder before any static below is reset or any scene
            // is loaded.
            Play.Write(folder, prefs);
        }

        // The DataLoaded property is reset through its backing field's name. If the property is
        // renamed, GetField returns null and SetValue throws a NullReferenceException.
        Set(typeof(PlayerPrefsExt), "<DataLoaded>k__BackingField", false);
        Set(typeof(PlayerPrefsExt), "onLoaded", null);
        ((IDictionary)Get(typeof(BackButton), "backActionsList")).Clear();
        ((IList)Get(typeof(AchievementLabel), "labels")).Clear();
        Set(typeof(MapLevelButton), "loadingLevel", false);
        Set(typeof(MapLevelButton), "idlePlaying", false);
        Set(typeof(I2.Loc.LocalizationManager), "currentLanguage", null);
        I2.Loc.LocalizationManager.Sources.Clear();
        ArrowButton.VerticalScrollSnap = null;
        SettingsManager.Instance = null;

        UIAnimator.Instance = null;
        UIAnimator.animActive = false;
        UIAnimator.currentState = UIAnimator.ViewState.Main;
        UIAnimator.initLaguage = false;
        LevelLoader.Instance = null;
        LevelLoader.LevelId = null;
        // These callbacks get empty delegates, which drops any handlers that an earlier test
        // attached.
        LevelLoader.onMap = a => { };
        LevelView.onMapButton = () => { };
        LevelView.onReloadButton = () => { };
        FigureController.onLevelFinish = a => { };
        TutorialPopupController.Instance = null;
        TutorialPopupController.onPopupHidden = () => { };
        TutorialPopupController.active = false;
        SoundController.Instance = null;
        AnalyticsController.Instance = null;
        Indicator.Instance = null;
        UndoCounterIndicator.Instance = null;
        MapController.Instance = null;
        BackgroundController.Instance = null;
        Fader.Instance = null;
        InitLoader.active = false;
        TrailerPlaneSequencer.isActive = false;
        LevelButton.loading = false;
        MapCameraController.active = false;
        Sky.turned = true;
        // A fixed seed makes UnityEngine.Random return the same sequence on every run.
        UnityEngine.Random.InitState(7);
    }

    /// <summary>
    /// The example's scenes and assets in this process, started at a scene.
    /// </summary>
    public static void Game(int scene, Dictionary<string, object> prefs)
    {
        // Fresh comes before Setup, so Setup starts from the restored statics. The half-second
        // wait after the scene load runs before control returns.
        Fresh(prefs);
        Program.Setup();
        Host.LoadScene(scene);
        Host.Wait(0.5f);
    }

    public static void Tap(string name, float wait = 0f)
    {
        var target = Host.Find(name, false);
        Assert.True(target != null, "no such object: " + name);
        // Both steps are asserted: the object must exist, and Host.Tap must report that the tap
        // landed.
        Assert.True(Host.Tap(target), "nothing to tap: " + name);
        Host.Wait(wait);
    }

    /// <summary>
    /// Play from the main view, then the map button of the level.
    /// </summary>
    public static void OpenLevel(string id)
    {
        Tap("PlayButton", 1f);
        Tap("Map_" + id, 1.5f);
        Assert.Equal(id, LevelLoader.LevelId);
    }

    public static int Count(string line)
    {
        // Only lines that equal the text exactly are counted, not lines that merely contain it.
        return Log.Count(l => l == line);
    }

    public static object Get(Type type, string field)
    {
        // GetValue(null) reads a static field. A field name that doesn't exist makes GetField
        // return null, and this line then throws.
        return type.GetField(field, Statics).GetValue(null);
    }

    public static void Set(Type type, string field, object value)
    {
        type.GetField(field, Statics).SetValue(null, value);
    }

    public static T Field<T>(object target, string field)
    {
        // The value is cast to T, so asking for the wrong type throws an InvalidCastException.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    /// <summary>
    /// A figure of tiles built as a level prefab holds them: rows split by '/', tiles by ' ', each
    /// a type letter (S simple, C chain, B blocked, H and V directional, W twin, O tap-only) and +
    /// (lit) or - (dark); '.' leaves a gap. Tiles are 285 apart, rows downward.
    /// </summary>
    public static FigureController Figure(string layout, int perfectScore = 9)
    {
        // Settings and a level id are set before the figure is built, so the components can find
        // them while the figure is being set up.
        SettingsManager.Instance = global::Assets.Settings;
        LevelLoader.LevelId = "1_01";
        FigureController figure = null;
        Host.Build(() =>
        {
            var root = new GameObject("Level");
            figure = root.AddComponent<FigureController>();
            figure.perfectScore = perfectScore;
            var rows = layout.Split('/');
            for (int r = 0; r < rows.Length; r++)
            {
                var tiles = rows[r].Split(' ');
                for (int c = 0; c < tiles.Length; c++)
                {
                    if (tiles[c] == ".")
                    {
                        continue;
                    }
                    // The row and column are joined with no separator, so row 1, column 2 gives
                    // "Tile_12". Tiles and TapTile find the tiles by this same name.
                    var go = new GameObject("Tile_" + r + c);
                    go.transform.SetParent(root.transform, false);
                    // Columns run along +x and rows along -z, 285 units apart. For example, row 2,
                    // column 1 sits at (285, 0, -570).
                    go.transform.localPosition = new Vector3(c * 285, 0, -r * 285);
                    go.AddComponent<BoxCollider>();
                    var plane = go.AddComponent<Plane>();
                    // The first character's index in "SCBHVWO" becomes the PlaneType value; for
                    // example, 'B' gives 2.
                    plane.type = (PlaneType)"SCBHVWO".IndexOf(tiles[c][0]);
                    plane.state = tiles[c][1] == '+';
                    plane.animator = go.AddComponent<Animator>();
                    var sprite = go.AddComponent<SpriteRenderer>();
                    // A single SpriteRenderer fills every sprite slot, which gives the tile
                    // something to draw in each of them.
                    plane.leftSprite = plane.rightSprite = plane.topSprite = plane.highlightBg = sprite;
                    plane.dirtFXAdditive = new _2dxFX_Additive[0];
                    plane.highlightBorder = new Plane.MultipleSpriteRenderer { sprites = new[] { sprite } };
                }
            }
        });
        Host.Step();
        return figure;
    }

    /// <summary>
    /// The figure's tiles as a player sees them, in the layout's form: + lit, - dark, # locked.
    /// </summary>
    public static string Tiles(FigureController figure, string layout)
    {
        // The layout string is walked again so that each result cell lines up with the tile built
        // from that layout cell.
        var rows = layout.Split('/');
        var result = new List<string>();
        for (int r = 0; r < rows.Length; r++)
        {
            var tiles = rows[r].Split(' ');
            var row = new List<string>();
            for (int c = 0; c < tiles.Length; c++)
            {
                var tile = figure.transform.Find("Tile_" + r + c);
                if (tile == null)
                {
                    row.Add(".");
                    continue;
                }
                var plane = tile.GetComponent<Plane>();
                // The private _blocked flag is checked first, so a locked tile shows as # whatever
                // its lit state.
                row.Add(Field<bool>(plane, "_blocked") ? "#" : plane.state ? "+" : "-");
            }
            result.Add(string.Join(" ", row));
        }
        return string.Join("/", result);
    }

    public static void TapTile(FigureController figure, int row, int column)
    {
        Host.Tap(figure.transform.Find("Tile_" + row + column).gameObject);
        // The half-second wait gives the flip time to settle before the caller reads the tiles.
        Host.Wait(0.5f);
    }
}
