/*
 * Checks the game's jobs end to end. Most tests start the example through Play with a list of
 * commands, then assert on the text of each `show` in order (Show(i)) and on the lines printed
 * between shows (Between(from, to), where -1 is the start and a missing end means the end).
 * Saved() reads back the prefs the game wrote. Seed and Levels prepare prefs before a start.
 * States, Number and Colours turn show lines into comparable values. JsonInterface gets a
 * round-trip check. EngineJobTests runs the game in this process through Engine, in the serial
 * "engine" collection.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job, each run from the start as a player would: the example in a child
/// process, fed commands, judged on what `show` and the log print.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Chapter background gradients, indexed by chapter minus one. For example, the map page for
    /// chapter 2 is checked against Backgrounds[1].
    /// </summary>
    static readonly Settings.BackgroundGradient[] Backgrounds = global::Assets.Settings.backgroundColors;

    static string Colours(Settings.BackgroundGradient g)
    {
        // Builds the show line for a gradient, with both colours in Play.Hex form, so assertions
        // can test whether that exact line is present.
        return "background: top " + Play.Hex(g.color1) + " bottom " + Play.Hex(g.color2);
    }

    /// <summary>
    /// The states of a figure's tiles in a show, in order, e.g. "Simple lit | Chain dark": prefix
    /// "tile " or "popup tile ", level the figure's name.
    /// </summary>
    static string States(string show, string prefix, string level = "Level")
    {
        // Each matching line, for example "tile LevelHolder/Level/Tile_1: Simple lit", loses its
        // prefix and is split on ": " into its path and its state. The leading "/" means the level
        // name must begin a path segment, so "Level" matches "LevelHolder/Level/Tile_1" but not
        // "Level_1/Tile_0".
        return string.Join(" | ", show.Split('\n').Where(l => l.StartsWith(prefix))
            .Select(l => l.Substring(prefix.Length).Split(": "))
            .Where(p => ("/" + p[0]).Contains("/" + level + "/Tile_"))
            .Select(p => p[1]));
    }

    /// <summary>
    /// The look of level 1_01 before any tap: its three simple tiles, all lit.
    /// </summary>
    const string AllLit = "Simple lit | Simple lit | Simple lit";

    /// <summary>
    /// The first number of a show item, e.g. "camera y: 600" or "loading icon: fill 0.5".
    /// </summary>
    static float Number(string show, string item)
    {
        // First throws if no line has the item, or if no word in it parses as a number.
        var line = show.Split('\n').First(l => l.StartsWith(item + ": "));
        // Splitting on spaces and commas lets coordinates through. For example, "fill 0.5" gives
        // 0.5, and "at 12.5,3" gives 12.5. The invariant culture keeps '.' as the decimal mark
        // whatever the machine's locale.
        var word = line.Substring(item.Length + 2).Split(' ', ',')
            .First(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void BootTapsDemoLoadsProgressAndSavesWhenTheGameEnds()
    {
        using var play = new Play();
        // Show 0 is taken at boot, show 1 after the demo tap, show 2 at 2.2 s while the fader runs
        // out, and show 3 once the main scene has loaded.
        var first = play.Start(0, "show", "wait 1.5", "show", "wait 0.7", "show", "wait 1", "show");
        first.AssertClean();
        Assert.Equal(AllLit, States(first.Show(0), "tile "));
        Assert.Equal("Simple dark | Simple dark | Simple lit", States(first.Show(1), "tile "));
        Assert.StartsWith("scene: 0", first.Show(2));
        Assert.Contains("fader out: on", first.Show(2));
        // Scene 1 must not load before show 2, which proves the boot scene is still holding at 2.2
        // s.
        Assert.DoesNotContain("[scene] loaded 1", first.Between(-1, 2));
        Assert.Contains("[scene] loaded 1", first.Between(2, 3));
        Assert.StartsWith("scene: 1", first.Show(3));

        // The end of input closes the game, which saves the first-run defaults and the first launch.
        var saved = play.Saved();
        // After a first run, only 1_01 is saved as "1" (open) and every other level as "0".
        Assert.Equal(MapController.levelIds.Select(id => id == "1_01" ? "1" : "0"), MapController.levelIds.Select(id => saved[id]));
        Assert.Contains("[app] quit", first.Between(3));
        Assert.Equal("1", saved["PP_INIT_LAGUAGE"]);

        // Saved values come back as strings. Those that parse as integers are turned back into
        // ints so that Write stores them as numbers again.
        var edited = saved.ToDictionary(p => p.Key, p => int.TryParse(p.Value, out int n) ? n : (object)p.Value);
        // Opening 1_02 by hand proves that the second run loads the edited prefs rather than the
        // defaults.
        edited["1_02"] = 1;
        Play.Write(play.Folder, edited);
        var second = play.Start(0, "wait 3.5", "show", "quit");
        second.AssertClean();
        Assert.Contains("view: Main", second.Show(0));
        Assert.Contains("saved chapter 1: 1_01=1 1_02=1 1_03=0", second.Show(0));
    }

    [Fact]
    public void PreInitHoldsHalfASecondThenOpensMain()
    {
        using var play = new Play();
        // Show 1 comes at 0.48 s and show 2 at 0.73 s, so the switch to scene 1 must happen
        // between those two times, around the half-second hold.
        var run = play.Start(4, "show", "wait 0.48", "show", "wait 0.25", "show");
        run.AssertClean();
        Assert.StartsWith("scene: 4", run.Show(1));
        Assert.DoesNotContain("[scene] loaded 1", run.Between(-1, 1));
        Assert.Contains("[scene] loaded 1", run.Between(1, 2));
        Assert.StartsWith("scene: 1", run.Show(2));
    }

    [Fact]
    public void FirstLaunchOffersSystemLanguageThenChoiceSwitchesTextsAndLasts()
    {
        // The run's language setting names German, which the first launch must offer and save
        // before the player has chosen anything.
        using var play = new Play { Lang = "de_DE.UTF-8" };
        var run = play.Start(0, "wait 3.5", "show", "tap Lang_English", "show", "tap LanguageSubmitButton", "wait 1", "show",
            "tap SettingsButton", "wait 1", "tap LanguageButton", "wait 1", "tap Lang_German", "show",
            "tap LanguageSubmitButton", "wait 1", "show", "quit");
        run.AssertClean();
        Assert.Contains("view: Language", run.Show(0));
        Assert.Contains("text LanguageTitle: Wähle deine Sprache", run.Show(0));
        Assert.Contains("language: German\nlanguage button: German", run.Show(0));
        Assert.Contains("saved PP_SAVED_LANGUAGE: German", run.Show(0));
        Assert.Contains("text LanguageTitle: Choose your language", run.Show(1));
        Assert.Contains("language: English\nlanguage button: English", run.Show(1));
        Assert.Contains("view: Main", run.Show(2));
        Assert.Contains("text PlayButtonLabel: Play", run.Show(2));
        Assert.Contains("view: Language", run.Show(3));
        Assert.Contains("language button: German", run.Show(3));
        Assert.Contains("view: Settings", run.Show(4));
        Assert.Contains("text SettingsTitle: Einstellungen", run.Show(4));

        // A later start with the saved German choice goes straight to Main, with German texts.
        var later = play.Start(0, "wait 3.5", "show");
        Assert.Contains("view: Main", later.Show(0));
        Assert.Contains("text PlayButtonLabel: Spielen", later.Show(0));
    }

    [Fact]
    public void ViewsSlideBlendTheBackgroundAndAnswerTheBackKey()
    {
        using var play = new Play();
        play.Seed();
        // Show 1 is taken right after the Settings tap with no wait, while Main is still sliding.
        // The Play tap that follows is refused, which proves input is shut during a slide.
        var run = play.Start(0, "wait 3.5", "show", "tap SettingsButton", "show", "tap PlayButton", "wait 1", "show",
            "key Escape", "wait 1", "show", "tap PlayButton", "wait 0.25", "show", "wait 1", "show",
            "key Escape", "wait 1", "show", "key Escape", "wait 1");
        run.AssertClean();
        var main = Colours(global::Assets.Settings.mainScreenBackgroundColor);
        Assert.Contains("view: Main\n", run.Show(0));
        Assert.Contains(main, run.Show(0));
        Assert.Contains("view: Main (sliding)", run.Show(1));
        Assert.Contains("nothing to tap: PlayButton", run.Between(1, 2));
        Assert.Contains("view: Settings", run.Show(2));
        Assert.Contains("view: Main\n", run.Show(3));
        Assert.Contains("view: Main (sliding)", run.Show(4));
        // A quarter second into the slide to the map, the background is neither Main's colours nor
        // chapter 1's, because it is blending between them.
        Assert.DoesNotContain(main, run.Show(4));
        Assert.DoesNotContain(Colours(Backgrounds[0]), run.Show(4));
        Assert.Contains("view: Map", run.Show(5));
        Assert.Contains(Colours(Backgrounds[0]), run.Show(5));
        Assert.Contains("view: Main\n", run.Show(6));
        Assert.Contains(main, run.Show(6));
        Assert.DoesNotContain("[app] quit", run.Between(-1, 6));
        // The last Escape, pressed on Main, is the one that quits.
        Assert.Contains("[app] quit", run.Between(6));
    }

    [Fact]
    public void MapShowsProgressPagesByArrowsAndOpensOnlyAvailableLevels()
    {
        using var play = new Play();
        // Levels 1_01 to 1_09 are set to 3, 1_10 to 2 and 2_01 to 1. The asserts read these as
        // perfect, completed and available, with the rest locked.
        play.Seed(p =>
        {
            Play.Levels(p, 3, "1_0");
            p["1_10"] = 2;
            p["2_01"] = 1;
        });
        var run = play.Start(0, "wait 3.5", "tap PlayButton", "wait 1", "show", "tap ArrowDown_2", "wait 1", "show",
            "tap ArrowUp_1", "wait 1", "tap Map_2_02", "wait 1.5", "show", "tap Map_2_01", "wait 1.5", "show");
        run.AssertClean();
        // The map opens on the newest open chapter. Chapters count down the pages, so chapter 2 is
        // page 4 and chapter 1 is page 5, as the ArrowDown tap shows.
        Assert.Contains("map page: 4 (chapter 2)", run.Show(0));
        var perfect = string.Join(" ", Enumerable.Range(1, 9).Select(i => "1_0" + i + "=perfect"));
        Assert.Contains("map chapter 1: " + perfect + " 1_10=completed", run.Show(0));
        Assert.Contains("map chapter 2: 2_01=available 2_02=locked", run.Show(0));
        Assert.Contains("ArrowUp_6: off", run.Show(0));
        Assert.Contains("ArrowUp_2: on", run.Show(0));
        Assert.Contains(Colours(Backgrounds[1]) + " dark 0", run.Show(0));
        Assert.Contains("map page: 5 (chapter 1)", run.Show(1));
        Assert.Contains(Colours(Backgrounds[0]), run.Show(1));
        // The tap on the locked 2_02 opens nothing, so the view stays Map.
        Assert.Contains("view: Map", run.Show(2));
        Assert.Contains("map page: 4 (chapter 2)", run.Show(2));
        Assert.Contains("view: Level", run.Show(3));
        Assert.Contains("level: 2_01", run.Show(3));
    }

    [Fact]
    public void PlayLevelFlipsCountsUndoesReloadsAndSolvesPerfect()
    {
        using var play = new Play();
        play.Seed();
        const string tile = "tap LevelHolder/Level/Tile_";
        // Show 1 comes after one flip, show 2 after Undo, show 3 after a flip undone by Backspace,
        // and show 4 after a flip followed by Reload. The last part replays the level and solves
        // it with tile 2.
        var run = play.Start(0, "wait 3.5", "tap PlayButton", "wait 1", "tap Map_1_01", "wait 1.5", "show",
            tile + 1, "wait 0.5", "show", "tap UndoButton", "wait 0.5", "show", tile + 3, "key Backspace", "wait 0.5", "show",
            tile + 1, "tap ReloadButton", "wait 1.2", "show", "tap LevelMapButton", "wait 1", "show",
            "key Escape", "wait 1", "show", "tap PlayButton", "wait 1", "tap Map_1_01", "wait 1.5", tile + 2, "wait 0.5", "show", "wait 2.5", "show");
        run.AssertClean();
        Assert.Contains("[analytics] level_started user_id=not_initialized level_id=1_01", run.Between(-1, 0));
        Assert.Contains("view: Level", run.Show(0));
        Assert.Equal(AllLit, States(run.Show(0), "tile "));
        Assert.Contains("steps left: 1\nundo: no", run.Show(0));
        Assert.Equal("Simple dark | Simple dark | Simple lit", States(run.Show(1), "tile "));
        Assert.Contains("steps left: 0\nundo: yes", run.Show(1));
        Assert.Contains("[sound] tap", run.Between(0, 1));
        for (int i = 2; i <= 4; i++)
        {
            Assert.Equal(AllLit, States(run.Show(i), "tile "));
            Assert.Contains("steps left: 1\nundo: no", run.Show(i));
        }
        // The reload starts the level again, so exactly one new level_started line appears between
        // shows 3 and 4.
        Assert.Equal(1, run.Count("[analytics] level_started user_id=not_initialized level_id=1_01", 3, 4));
        Assert.Contains("view: Map", run.Show(5));
        Assert.Contains("view: Main\n", run.Show(6));
        Assert.Contains("solved: Level", run.Show(7));
        Assert.Contains("[sound] levelPerfect", run.Between(6, 7));
        Assert.Matches(@"\[analytics\] level_finished user_id=not_initialized level_id=1_01 seconds=\d+ perfect=1", run.Between(6, 7));
        Assert.Contains("view: Map", run.Show(8));
        Assert.Contains("map chapter 1: 1_01=perfect 1_02=available 1_03=locked", run.Show(8));
        // A perfect solve is saved as 3, the same value the map shows as "perfect".
        Assert.Equal("3", play.Saved()["1_01"]);
    }

    [Fact]
    public void AllPerfectOpensBonusChapterThenCreditsShowOnce()
    {
        using var play = new Play();
        play.Seed(p =>
        {
            // Every level is seeded as perfect, then 6_10 is reopened and 7_01 locked. Solving
            // 6_10 perfectly completes the set that opens chapter 7.
            Play.Levels(p, 3, "");
            p["6_10"] = 1;
            p["7_01"] = 0;
        });
        const string tile = "tap LevelHolder/Level/Tile_";
        var run = play.Start(0, "wait 3.5", "tap PlayButton", "wait 1", "tap Map_6_10", "wait 1.5", tile + 1, tile + 2,
            "wait 2.6", "show", "wait 1.6", "show", "wait 1", "show",
            "tap Map_7_01", "wait 1.5", tile + 1, tile + 3, "wait 2.6", "show", "wait 5.5", "show",
            "tap Map_7_01", "wait 1.5", tile + 1, tile + 3, "wait 3.5", "show");
        run.AssertClean();
        Assert.Contains("input: blocked", run.Show(0));
        Assert.Contains("map chapter 7: 7_01=available", run.Show(0));
        Assert.Contains("saved chapter 7: 7_01=1", run.Show(0));
        // Chapter 7 is opened and saved before show 0, but its unlock sound plays only after show
        // 0, while input is still blocked.
        Assert.DoesNotContain("[sound] chapterUnlock", run.Between(-1, 0));
        Assert.Contains("[sound] chapterUnlock", run.Between(0, 1));
        Assert.Contains("map page: 0 (chapter 7)", run.Show(1));
        Assert.DoesNotContain("credits: on", run.Show(1));
        Assert.DoesNotContain("input: blocked", run.Show(2));
        Assert.Contains("ArrowUp_6: on", run.Show(2));
        Assert.Contains("credits: on", run.Show(3));
        Assert.Contains("saved Credits: 1", run.Show(3));
        Assert.Contains("view: Map\n", run.Show(4));
        // Credits run on the first perfect solve of 7_01 and set Credits to 1. The second solve
        // does not show them again.
        Assert.DoesNotContain("credits: on", run.Show(4));
        Assert.Contains("view: Map\n", run.Show(5));
        Assert.DoesNotContain("credits: on", run.Show(5));
        Assert.Equal(1, run.Count("[sound] levelPerfect", 4, 5));
    }

    [Fact]
    public void TutorialRunsItsLevelsWithTheTileToTapBlinking()
    {
        using var play = new Play();
        // Removing the TUTORIAL pref makes the run behave as though the tutorial was never
        // finished, so Play leads into it.
        play.Seed(p => p.Remove("TUTORIAL"));
        const string tile = "tap LevelHolder/Level/Tile_";
        var run = play.Start(0, "wait 3.5", "tap PlayButton", "wait 1.5", "show", tile + 1, "show",
            tile + 2, "wait 4", "show", tile + 1, "wait 0.5", tile + 4, "wait 4", "show",
            "tap MapBackButton", "wait 1", "tap SettingsButton", "wait 1", "tap TutorialButton", "wait 1.5", "show",
            tile + 2, "wait 4", tile + 1, "wait 0.5", tile + 4, "wait 4", "show");
        run.AssertClean();
        Assert.Contains("view: MainTutorial\ntutorial: on", run.Show(0));
        Assert.Contains("level: Level_Tutorial_1", run.Show(0));
        // The highlighted tile is the one the tutorial blinks to show where to tap. Tapping a
        // different tile (show 1) leaves the highlight and the step count unchanged.
        Assert.Equal("Simple lit | Simple lit highlighted | Simple lit", States(run.Show(0), "tile "));
        Assert.Equal("Simple lit | Simple lit highlighted | Simple lit", States(run.Show(1), "tile "));
        Assert.Contains("steps left: 1", run.Show(1));
        Assert.Contains("level: Level_Tutorial_2", run.Show(2));
        Assert.StartsWith("Simple lit highlighted | Simple lit", States(run.Show(2), "tile "));
        Assert.Contains("view: Map", run.Show(3));
        Assert.DoesNotContain("tutorial: on", run.Show(3));
        // Finishing the tutorial from the map saves TUTORIAL as 0.
        Assert.Equal("0", play.Saved()["TUTORIAL"]);
        Assert.Contains("view: SettingsTutorial\ntutorial: on", run.Show(4));
        Assert.Contains("view: Main\n", run.Show(5));
        Assert.DoesNotContain("tutorial: on", run.Show(5));

        var back = play.Start(0, "wait 3.5", "tap SettingsButton", "wait 1", "tap TutorialButton", "wait 1.5", "show",
            "key Escape", "wait 1", "show");
        back.AssertClean();
        Assert.Contains("view: SettingsTutorial", back.Show(0));
        // A second run checks that Escape leaves a tutorial started from Settings and returns to
        // Main.
        Assert.False(back.Show(1).Contains("tutorial: on"), "the back key did not leave the tutorial:\n" + back.Show(1));
        Assert.Contains("view: Main\n", back.Show(1));
    }

    [Fact]
    public void ChapterFirstLevelReplaysHintThenShowsObjectiveAndItsCheck()
    {
        using var play = new Play();
        play.Seed(p =>
        {
            // All of chapter 1 is perfect and 2_01 is open, so 2_01 is the first level of its
            // chapter and opens with the hint popup.
            Play.Levels(p, 3, "1_");
            p["2_01"] = 1;
        });
        var run = play.Start(0, "wait 3.5", "tap PlayButton", "wait 1", "tap Map_2_01", "wait 2", "show",
            "key Space", "wait 0.1", "show", "wait 1.6", "show", "wait 0.9", "show",
            "tap LevelMapButton", "wait 1.5", "show", "tap LevelHolder/Level/Tile_3", "wait 0.5", "show");
        run.AssertClean();
        Assert.Contains("popup: shown\npopup hint: A chain tile passes the flip on to its neighbours", run.Show(0));
        Assert.Equal("Simple lit | Chain lit | Simple lit | Simple lit", States(run.Show(0), "popup tile "));
        Assert.Contains("popup: shown", run.Show(1));
        // The check runs against the space-split words, so it fails only on a whole "lit" token.
        Assert.DoesNotContain("lit", States(run.Show(2), "popup tile ").Split(' '));
        Assert.Contains("Chain dark", States(run.Show(2), "popup tile "));
        Assert.DoesNotContain("popup tap:", run.Show(2));
        Assert.Contains("popup tap: Tap to continue", run.Show(3));
        // While the popup is up, the level's map button cannot be tapped.
        Assert.Contains("nothing to tap: LevelMapButton", run.Between(3, 4));
        Assert.Contains("view: Level\n", run.Show(4));
        Assert.Contains("popup: hidden", run.Show(4));
        Assert.Contains("objective: Objective_2(Clone), check hidden", run.Show(4));
        Assert.Contains("solved: Level", run.Show(5));
        Assert.Contains("objective: Objective_2(Clone), check shown", run.Show(5));
    }

    [Fact]
    public void MusicTracksFollowAndTogglesSilenceAndSave()
    {
        using var play = new Play();
        play.Seed();
        const string tile = "tap LevelHolder/Level/Tile_";
        // The 61-second wait on Main lets more than one music track start before show 0.
        var run = play.Start(0, "wait 3.5", "wait 61", "show", "tap SoundToggle", "wait 0.5", "show",
            "tap PlayButton", "wait 1", "tap Map_1_01", "wait 1.5", tile + 1, "tap UndoButton", tile + 2, "wait 3.5", "show",
            "tap SoundToggle", "wait 0.5", "tap MusicToggle", "wait 0.5", "show");
        run.AssertClean();
        var tracks = run.Between(-1, 0).Split('\n').Where(l => l.StartsWith("[sound] music_")).ToList();
        Assert.True(tracks.Count >= 2, "one track only:\n" + run.Out);
        for (int i = 1; i < tracks.Count; i++)
        {
            Assert.NotEqual(tracks[i - 1], tracks[i]);
        }
        Assert.Contains("sound: on\nmusic: on", run.Show(0));
        Assert.Contains("sound: off", run.Show(1));
        Assert.Contains("saved S: 0", run.Show(1));
        Assert.Contains("saved chapter 1: 1_01=3", run.Show(2));
        // With sound off, the taps between shows 0 and 2 may log music lines only.
        Assert.DoesNotContain(run.Between(0, 2).Split('\n'), l => l.StartsWith("[sound]") && !l.StartsWith("[sound] music_"));
        Assert.Contains("[sound] tap", run.Between(2, 3));
        Assert.Contains("sound: on\nmusic: off", run.Show(3));
        Assert.Contains("(muted)", run.Show(3));
        Assert.Equal("1", play.Saved()["S"]);
        Assert.Equal("0", play.Saved()["M"]);
    }

    [Fact]
    public void LegacyMapShowsStatesScrollsTogglesSoundOpensLevelsAndExits()
    {
        using var play = new Play();
        play.Seed(p =>
        {
            p["1_01"] = 3;
            p["1_02"] = 2;
        });
        // Scene 2 is the older map. The camera starts at y 600. Dragging by -300 raises it, and it
        // keeps coasting. Dragging by 3000 pushes it back down, where it must stop no lower than
        // 500.
        var run = play.Start(2, "wait 1", "show", "drag -300", "show", "wait 2", "show", "drag 3000", "wait 2", "show",
            "tap SoundButton", "show", "tap MusicButton", "show", "tap Level_1_04", "wait 1", "show",
            "tap Level_1_03", "wait 1.5", "show", "tap ExitButton", "wait 2");
        run.AssertClean();
        Assert.Contains("button 1_01: saved 3, body 0, anim Perfect\nbutton 1_02: saved 2, body 1, anim Completed\n"
            + "button 1_03: saved 1, body 0, anim Incompleted\nbutton 1_04: saved 0, body 3, anim Incompleted", run.Show(0));
        Assert.Equal(600f, Number(run.Show(0), "camera y"));
        float dragged = Number(run.Show(1), "camera y");
        float coasted = Number(run.Show(2), "camera y");
        float down = Number(run.Show(3), "camera y");
        Assert.True(dragged > 600f && coasted > dragged, "no scroll: " + dragged + ", " + coasted);
        Assert.True(down >= 500f && down < coasted, "out of bounds: " + down);
        Assert.Contains("sound: off", run.Show(4));
        Assert.Contains("saved S: 0", run.Show(4));
        Assert.Contains("music: on", run.Show(5));
        Assert.Contains("saved M: 1", run.Show(5));
        Assert.Equal("0", play.Saved()["S"]);
        // Level 1_04 is saved as 0, so tapping it loads nothing. Tapping 1_03 reloads scene 2 with
        // that level open.
        Assert.DoesNotContain("[scene] loaded 2", run.Between(5, 6));
        Assert.DoesNotContain("level: ", run.Show(6));
        Assert.Contains("[scene] loaded 2", run.Between(6, 7));
        Assert.Contains("level: 1_03", run.Show(7));
        Assert.Contains("[app] quit", run.Between(7));
    }

    [Fact]
    public void TrailerSolvesEachLevelAndBlendsChapterColours()
    {
        using var play = new Play();
        // Scene 3 runs the trailer on its own. The shows come at 1.2, 2.2, 3.7 and 6.7 s.
        var run = play.Start(3, "wait 1.2", "show", "wait 1", "show", "wait 1.5", "show", "wait 3", "show");
        run.AssertClean();
        Assert.Contains("level: 1_01", run.Show(0));
        Assert.Contains("solved: Level", run.Show(0));
        Assert.Contains(Colours(Backgrounds[0]), run.Show(0));
        Assert.StartsWith("Simple lit | Chain lit", States(run.Show(1), "tile ", "Level_1"));
        // At 2.2 s the background is between chapter 1 and chapter 2, matching neither gradient.
        Assert.DoesNotContain(Colours(Backgrounds[0]), run.Show(1));
        Assert.DoesNotContain(Colours(Backgrounds[1]), run.Show(1));
        Assert.Contains("level: 2_02", run.Show(2));
        Assert.Contains("solved: Level", run.Show(2));
        Assert.Contains(Colours(Backgrounds[1]) + " dark 0", run.Show(2));
        Assert.Contains("level: 3_02", run.Show(3));
        Assert.Contains("solved: Level", run.Show(3));
        Assert.Contains(Colours(Backgrounds[2]), run.Show(3));
    }

    [Fact]
    public void OverlaysDrawFrameTimeAndCloudsDriftAndComeBack()
    {
        using var play = new Play();
        play.Seed();
        const int samples = 11;
        // After boot there are 11 shows, 5 s apart. Then scene 2 loads, and two more shows half a
        // second apart catch the fader clearing.
        var commands = new[] { "wait 3.5" }.Concat(Enumerable.Repeat(new[] { "show", "wait 5" }, samples).SelectMany(c => c))
            .Concat(new[] { "load 2", "wait 0.5", "show", "wait 0.5", "show" }).ToArray();
        var run = play.Start(0, commands);
        run.AssertClean();
        Assert.Contains("gui: 16.7 ms (60 fps) Res: 1080 x 1920", run.Show(0));
        Assert.Contains("cloud Cloud_3: out of view", run.Show(0));

        // Cloud_1 drifts right, Cloud_2 left; a step the other way is a comeback at the far edge.
        foreach (var (cloud, drift) in new[] { ("Cloud_1", 1), ("Cloud_2", -1) })
        {
            var lines = Enumerable.Range(0, samples)
                .Select(i => run.Show(i).Split('\n').Single(l => l.StartsWith("cloud " + cloud + ": "))).ToList();
            // Multiplying by drift makes each cloud's own direction read as rising. A rise proves
            // the drift, and a fall proves the jump back to the far edge.
            var x = lines.Select(l => drift * float.Parse(l.Split(" at ")[1].Split(',')[0], CultureInfo.InvariantCulture)).ToList();
            Assert.Contains(Enumerable.Range(1, samples - 1), i => x[i] > x[i - 1]);
            Assert.Contains(Enumerable.Range(1, samples - 1), i => x[i] < x[i - 1]);
        }
        // The loading icon's fill must change between the first two samples, which shows that it
        // animates.
        Assert.NotEqual(Number(run.Show(0), "loading icon"), Number(run.Show(1), "loading icon"));
        Assert.Matches(@"label FPSLabel: \d+", run.Show(samples));
        Assert.True(Number(run.Show(samples + 1), "fader") < Number(run.Show(samples), "fader"), "the fader does not clear");
    }

    /// <summary>
    /// A small JsonInterface type with a string, an int and a bool, used for the round-trip test
    /// below.
    /// </summary>
    class Score : JsonInterface
    {
        public string level;
        public int taps;
        public bool perfect;

        public override void ToJsonObject(Hashtable table)
        {
            table["level"] = level;
            table["taps"] = taps;
            table["perfect"] = perfect;
        }

        public override void FromJson(Hashtable table)
        {
            level = (string)table["level"];
            // Convert.ToInt32 accepts whatever boxed numeric type the parse stores, whereas a
            // plain (int) unbox would demand exactly an int.
            taps = Convert.ToInt32(table["taps"]);
            perfect = (bool)table["perfect"];
        }
    }

    [Fact]
    public void JsonInterfaceRoundTripsThroughItsString()
    {
        // The level string holds a space and quotes, so the round trip must escape and restore
        // them.
        var json = new Score { level = "3_05 \"x\"", taps = 4, perfect = true }.ToJsonString();
        var back = new Score();
        back.FromJson(json);
        Assert.Equal("3_05 \"x\"", back.level);
        Assert.Equal(4, back.taps);
        Assert.True(back.perfect);
    }
}

/// <summary>
/// This test runs in this process and resets statics through Engine, so it belongs in the serial
/// "engine" collection.
/// </summary>
[Collection("engine")]
public class EngineJobTests
{
    [Fact]
    public void AchievementLabelSetWritesEveryLiveLabel()
    {
        Engine.Fresh();
        TextMesh kept = null;
        GameObject gone = null;
        Host.Build(() =>
        {
            kept = new GameObject("Label_1").AddComponent<TextMesh>();
            kept.gameObject.AddComponent<AchievementLabel>();
            gone = new GameObject("Label_2");
            gone.AddComponent<TextMesh>();
            gone.AddComponent<AchievementLabel>();
        });
        // Set writes to every label that is alive at the time.
        AchievementLabel.Set("A");
        Assert.Equal("A", kept.text);
        Assert.Equal("A", gone.GetComponent<TextMesh>().text);
        // The TextMesh is fetched before the object is destroyed, so its text can still be read
        // afterwards.
        var goneText = gone.GetComponent<TextMesh>();
        UnityEngine.Object.Destroy(gone);
        // The step lets the destruction take effect before the next Set. The destroyed label then
        // keeps "A".
        Host.Step();
        AchievementLabel.Set("B");
        Assert.Equal("B", kept.text);
        Assert.Equal("A", goneText.text);
    }
}
