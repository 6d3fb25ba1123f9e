/*
 * Builds the non-menu scenes as object graphs. Each builder first makes sure the persistent
 * objects exist, adds a main camera, then creates and links the scene's own objects. Boot sets up
 * a loader with the boot figure's planes and two faders, and PreInit sets up only a loader.
 * LegacyMap builds a column of chapter-1 buttons, chained so each unlocks the next, plus
 * decoration, cameras, labels and a fader. Trailer builds a background and a sequencer fed with
 * inactive levels and the taps that solve them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scenes 0 (boot), 2 (legacy 3D map), 3 (trailer) and 4 (pre-init), built as their scene files
/// hold them. Scene 1 is MainScene.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The order matters: an id's index sets its button's place on the map and which button it
    /// unlocks.
    /// </summary>
    static readonly string[] LegacyLevelIds =
    {
        "1_01", "1_02", "1_03", "1_04", "1_05", "1_06", "1_07", "1_08", "1_09", "1_10"
    };

    public static void Boot()
    {
        Persistent.EnsureBuilt();
        MakeMainCamera(Vector3.zero);

        // A small figure tapped once a second while the game loads.
        var holder = new GameObject("FigureHolder");
        var figure = Assets.MakeLevel("1_01");
        figure.name = "Level";
        // worldPositionStays false keeps the figure's local placement under the holder instead of
        // its world position.
        figure.transform.SetParent(holder.transform, false);

        var loader = new GameObject("InitLoader").AddComponent<InitLoader>();
        // The true argument also collects planes on inactive children.
        loader.PlanesToClick = figure.GetComponentsInChildren<Plane>(true);

        var faderIn = new GameObject("FaderIn").AddComponent<Animation>();
        // Both faders start off: the animation is disabled and the black sprite's object is
        // inactive. Show reports these two flags for the boot scene.
        faderIn.enabled = false;
        loader.faderIn = faderIn;

        loader.faderOut = new GameObject("FaderOut");
        loader.faderOut.AddComponent<SpriteRenderer>().color = Color.black;
        loader.faderOut.SetActive(false);
    }

    public static void PreInit()
    {
        Persistent.EnsureBuilt();
        MakeMainCamera(Vector3.zero);
        new GameObject("PreInitSceneLoader").AddComponent<PreInitSceneLoader>();
    }

    public static void LegacyMap()
    {
        Persistent.EnsureBuilt();

        // Y 600 is the height of the first level button, so the camera starts on it.
        var camera = MakeMainCamera(new Vector3(0, 600, -10));
        camera.orthographicSize = 5;
        camera.gameObject.AddComponent<MapCameraController>();

        // Chapter 1's buttons, each unlocking the next.
        var buttons = LegacyLevelIds.Select(MakeLevelButton).ToArray();
        for (int i = 0; i < buttons.Length; i++)
        {
            // Button i unlocks only button i+1; the last gets an empty array rather than null.
            buttons[i].levelsToUnlock = i + 1 < buttons.Length
                ? new[] { buttons[i + 1].gameObject }
                : new GameObject[0];
        }

        // 3800 is above the last level button, which MakeLevelButton puts at 600 + 9 × 300 = 3300.
        MakeColliderButton("ExitButton", new Vector3(-4, 3800, 0)).AddComponent<ExitButton>();
        MakeColliderButton("MusicButton", new Vector3(3, 3800, 0)).AddComponent<MusicButton>();
        MakeColliderButton("SoundButton", new Vector3(4, 3800, 0)).AddComponent<SoundButton>();

        var sky = new GameObject("Sky");
        sky.AddComponent<Sky>();
        var ground = new GameObject("Ground");
        ground.transform.SetParent(sky.transform);
        ground.AddComponent<Animator>().enabled = false;
        ground.AddComponent<Ground>();

        var skyCamera = new GameObject("SkyCamera");
        skyCamera.AddComponent<Camera>();
        skyCamera.AddComponent<SkyCamera>();

        new GameObject("Rotator").AddComponent<Rotator>().speed = 0.5f;

        var anchored = new GameObject("Anchored").AddComponent<Anchored>();
        anchored.c = camera;

        var background = new GameObject("Background");
        var backgroundSprite = background.AddComponent<SpriteRenderer>();
        backgroundSprite.sprite = new Sprite(new Vector2(4, 8));
        var fit = background.AddComponent<FitSpriteToCamera>();
        fit.sr = backgroundSprite;
        fit.camera = camera;

        // Trees, half transparent, swaying one at a time.
        var trees = new GameObject("ChapterTrees");
        trees.AddComponent<AlphaChanger>().alpha = 0.5f;
        var treeAnimations = new Animation[3];
        for (int i = 0; i < treeAnimations.Length; i++)
        {
            var tree = new GameObject("Tree_" + (i + 1));
            tree.transform.SetParent(trees.transform);
            tree.AddComponent<MeshRenderer>().material = new Material();
            treeAnimations[i] = tree.AddComponent<Animation>();
        }
        // The three animations are handed over in order, Tree_1 to Tree_3.
        trees.AddComponent<ChapterTreesController>().treeAnimations = treeAnimations;

        var figureCamera = new GameObject("FigureCamera");
        figureCamera.AddComponent<Camera>();
        figureCamera.AddComponent<FigureCamera>();

        var fps = new GameObject("FPSLabel");
        fps.AddComponent<TextMesh>();
        fps.AddComponent<FPSLabel>();

        var achievement = new GameObject("AchievementLabel");
        achievement.AddComponent<TextMesh>();
        achievement.AddComponent<AchievementLabel>();

        // The fader starts opaque and clears as the map opens.
        var fader = new GameObject("Fader").AddComponent<Fader>();
        var faderSprite = new GameObject("FaderSprite");
        faderSprite.transform.SetParent(fader.transform);
        fader.renderer = faderSprite.AddComponent<SpriteRenderer>();
        // Opaque black; Show reports this alpha as "fader".
        fader.renderer.color = Color.black;
    }

    static LevelButton MakeLevelButton(string levelId, int index)
    {
        // The buttons zigzag and climb: even indexes go left at x -2, odd ones right at x 2, each
        // 300 higher. So index 0 is at (-2, 600) and index 1 at (2, 900).
        var go = MakeColliderButton("Level_" + levelId, new Vector3(index % 2 == 0 ? -2 : 2, 600 + index * 300, 0));
        // Bodies: 0 shared by Perfect and Incompleted, 1 Completed, 2 spare, 3 Locked and Start.
        string[] bodies = { "BodyPerfect", "BodyCompleted", "BodySpare", "BodyLocked" };
        // All four bodies start inactive, and only the first two are handed to the button. The
        // spare and locked bodies are reached only as children by index, which Show prints as the
        // list of active bodies.
        var renderers = new MeshRenderer[bodies.Length];
        for (int i = 0; i < bodies.Length; i++)
        {
            var body = new GameObject(bodies[i]);
            body.transform.SetParent(go.transform, false);
            renderers[i] = body.AddComponent<MeshRenderer>();
            renderers[i].material = new Material();
            body.SetActive(false);
        }

        var button = go.AddComponent<LevelButton>();
        button.levelId = levelId;
        button.perfectMeshRenderer = renderers[0];
        button.completedMeshRenderer = renderers[1];
        return button;
    }

    static GameObject MakeColliderButton(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        // Show reads these two components back: the Animator for the animation state, and the
        // BoxCollider as the exit button's on/off.
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider>();
        return go;
    }

    public static void Trailer()
    {
        Persistent.EnsureBuilt();
        MakeMainCamera(Vector3.zero);

        var background = new GameObject("Background");
        var controller = background.AddComponent<BackgroundController>();
        controller.gradFX = background.AddComponent<_2dxFX_4Gradients>();
        var dark = new GameObject("MapDarkImage");
        dark.transform.SetParent(background.transform);
        dark.AddComponent<RectTransform>();
        controller.mapDarkImage = dark.AddComponent<Image>();

        var holder = new GameObject("LevelHolder");
        var sequencer = holder.AddComponent<TrailerPlaneSequencer>();
        sequencer.holderAnimator = holder.AddComponent<Animator>();
        sequencer.delayBetweenPlanes = 0.5f;
        // Chapters 1 to 3; not first levels of chapters 2 and 3, whose destroy wants the menu's
        // LevelLoader for its hint popup check.
        sequencer.levels = new[] { "1_01", "2_02", "3_02" }.Select(MakeTrailerLevel).ToArray();
    }

    /// <summary>
    /// A level placed in the scene, inactive until the sequencer shows it, with the taps that
    /// solve it (each level keeps its solution in forcedTutorialData).
    /// </summary>
    static TrailerPlaneSequencer.Level MakeTrailerLevel(string levelId)
    {
        var level = Assets.MakeLevel(levelId);
        // Kept inactive so that only the sequencer makes it visible. chapterId gets the full level
        // id, such as "2_02".
        level.SetActive(false);
        return new TrailerPlaneSequencer.Level
        {
            levelPrefab = level,
            chapterId = levelId,
            planes = level.GetComponent<FigureController>().forcedTutorialData.planesToClick
        };
    }

    static Camera MakeMainCamera(Vector3 position)
    {
        var go = new GameObject("Main Camera");
        // Camera.main looks up this tag; Show's legacy map section reads the camera height through
        // it.
        go.tag = "MainCamera";
        go.transform.position = position;
        return go.AddComponent<Camera>();
    }
}
