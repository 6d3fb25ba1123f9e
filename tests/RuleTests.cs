/*
 * Tests of tile, level, map and service rules, run in three classes that share the xunit "engine"
 * collection so they never run in parallel against the one engine. Each test first resets with
 * Engine.Fresh or starts a scene with Engine.Game from Play.Prefs progress. It then drives taps,
 * keys and waits through Engine and Host, and asserts on tile strings, saved prefs, UI state or
 * counts of logged "[sound]" lines. Layouts read as rows split by "/", with cells such as "S-"
 * (type, state) and "." for a gap. Engine.Tiles answers with "+" for lit, "-" for unlit and "#"
 * for locked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules of tiles and levels: what a tap flips by tile type, when a figure is solved, how
/// finishing, undo and the step indicator score it.
/// </summary>
[Collection("engine")]
public class TileRules
{
    /// <summary>
    /// Traced cases: tapping the centre S of a 3x3 grid lights a plus shape, while H lights its row
    /// and V its column. C passes the flip on, so "S- C- S- S-" lights three tiles. Tapping the S
    /// beside a W also puts out the W beyond the gap. O is not flipped by a neighbour but flips its
    /// neighbours when tapped. Tapping B only shows it locked, while tapping its neighbour unlocks
    /// it.
    /// </summary>
    [Theory]
    [InlineData("S- S- S-/S- S- S-/S- S- S-", 1, 1, "- + -/+ + +/- + -")]
    [InlineData("S- C- S- S-", 0, 0, "+ + + -")]
    [InlineData("S- S- S-/S- H- S-/S- S- S-", 1, 1, "- - -/+ + +/- - -")]
    [InlineData("S- S- S-/S- V- S-/S- S- S-", 1, 1, "- + -/- + -/- + -")]
    [InlineData("W+ S- . W-", 0, 0, "- + . -")]
    [InlineData("S- W+ . W+", 0, 0, "+ - . -")]
    [InlineData("S- O- S-", 0, 0, "+ - -")]
    [InlineData("S- O- S-", 0, 1, "+ + +")]
    [InlineData("B- S-", 0, 0, "# -")]
    [InlineData("B- S-", 0, 1, "- +")]
    public void TapFlipsTileAndNeighboursByType(string layout, int row, int column, string expected)
    {
        Engine.Fresh();
        var figure = Engine.Figure(layout);
        Engine.TapTile(figure, row, column);
        Assert.Equal(expected, Engine.Tiles(figure, layout));
        Assert.DoesNotContain("Exception", Engine.Errors.ToString());
    }

    /// <summary>
    /// B counts the flips it receives. The second tap on S flips it to lit, and each undo removes
    /// one flip until the count reaches zero and it shows "#" again.
    /// </summary>
    [Fact]
    public void BlockedTileLocksAgainWhenUndoBringsItsFlipsBackToZero()
    {
        Engine.Fresh();
        const string layout = "B- S-";
        var figure = Engine.Figure(layout);
        var steps = new List<string> { Engine.Tiles(figure, layout) };
        Engine.TapTile(figure, 0, 1);
        steps.Add(Engine.Tiles(figure, layout));
        Engine.TapTile(figure, 0, 1);
        steps.Add(Engine.Tiles(figure, layout));
        Host.PressKey(KeyCode.Backspace);
        // Half a second lets the undo finish before the tiles are read.
        Host.Wait(0.5f);
        steps.Add(Engine.Tiles(figure, layout));
        Host.PressKey(KeyCode.Backspace);
        Host.Wait(0.5f);
        steps.Add(Engine.Tiles(figure, layout));
        Assert.Equal(new[] { "# -", "- +", "+ -", "- +", "# -" }, steps);
    }

    /// <summary>
    /// The flip reaches B only through C's chain, yet undoing the one tap on S still relocks it.
    /// </summary>
    [Fact]
    public void UndoThroughAChainLocksItsBlockedNeighbourAgain()
    {
        Engine.Fresh();
        const string layout = "S- C- B-";
        var figure = Engine.Figure(layout);
        Engine.TapTile(figure, 0, 0);
        Assert.Equal("+ + -", Engine.Tiles(figure, layout));
        Host.PressKey(KeyCode.Backspace);
        Host.Wait(0.5f);
        Assert.Equal("- - #", Engine.Tiles(figure, layout));
    }

    /// <summary>
    /// "S+ S+" goes dark and is solved. With a B beside it, the locked tile alone keeps the figure
    /// unsolved even though no tile is lit.
    /// </summary>
    [Theory]
    [InlineData("S+ S+", true)]
    [InlineData("S+ S+ . B-", false)]
    public void SolvedOnlyWhenNoTileIsLitOrLocked(string layout, bool solved)
    {
        Engine.Fresh();
        var figure = Engine.Figure(layout);
        Engine.TapTile(figure, 0, 0);
        // Only the first two cells are checked, since the locked B shows "#".
        Assert.StartsWith("- -", Engine.Tiles(figure, layout));
        Assert.Equal(solved, figure.finished);
    }

    static string Tile(int n)
    {
        return "LevelHolder/Level/Tile_" + n;
    }

    static bool Lit(int n)
    {
        return Host.Find(Tile(n), false).GetComponent<Plane>().state;
    }

    static string StepsLeft()
    {
        return Indicator.Instance.maxTextSteps.text;
    }

    /// <summary>
    /// Tile 1 is tapped twice, which cancels itself, before tile 2 finishes the level. The finish
    /// therefore takes more steps than perfect and sounds only levelComplete. A saved 1 rises to 2,
    /// but a saved 3 stays 3.
    /// </summary>
    [Theory]
    [InlineData(1, 2)]
    [InlineData(3, 3)]
    public void FinishingOverPerfectScoreSavesCompletedButNeverLowersPerfect(int before, int after)
    {
        Engine.Game(1, Play.Prefs(p => p["1_01"] = before));
        Engine.OpenLevel("1_01");
        Engine.Tap(Tile(1));
        Engine.Tap(Tile(1));
        Engine.Tap(Tile(2), 0.5f);
        Assert.Equal(1, Engine.Count("[sound] levelComplete"));
        Assert.Equal(0, Engine.Count("[sound] levelPerfect"));
        Assert.Equal(after, PlayerPrefsExt.GetInt("1_01"));
    }

    /// <summary>
    /// Tiles 1 and 3 solve 1_04 perfectly (saved 3). After that, neither the undo button nor
    /// Backspace relights a tile or gives steps back.
    /// </summary>
    [Fact]
    public void UndoIsRefusedOnceSolved()
    {
        Engine.Game(1, Play.Prefs(p => p["1_04"] = 1));
        Engine.OpenLevel("1_04");
        Engine.Tap(Tile(1), 0.5f);
        Engine.Tap(Tile(3), 0.5f);
        Assert.Equal(3, PlayerPrefs.GetInt("1_04"));
        Engine.Tap("UndoButton", 0.2f);
        Host.PressKey(KeyCode.Backspace);
        Host.Wait(0.2f);
        Assert.Equal(new[] { false, false, false }, new[] { Lit(1), Lit(2), Lit(3) });
        Assert.Equal("0", StepsLeft());
    }

    /// <summary>
    /// After the first tap no steps remain. The further tap, undo and tap must not push the count
    /// below "0", and the crown is lost only once however many extra moves follow.
    /// </summary>
    [Fact]
    public void StepsLeftStayAtZeroAndCrownLossSoundsOnce()
    {
        Engine.Game(1, Play.Prefs());
        Engine.OpenLevel("1_01");
        Engine.Tap(Tile(1), 0.3f);
        Assert.Equal("0", StepsLeft());
        Engine.Tap(Tile(1), 0.3f);
        Engine.Tap("UndoButton", 0.3f);
        Engine.Tap(Tile(3), 0.3f);
        Assert.Equal("0", StepsLeft());
        Assert.Equal(1, Engine.Count("[sound] crownLoss"));
    }
}

/// <summary>
/// The rules of chapters, the map's buttons and the level loader.
/// </summary>
[Collection("engine")]
public class MapRules
{
    /// <summary>
    /// These pins are the mapping GetChapterId gives now, including 1 for an empty id and for a
    /// bare "7_01".
    /// </summary>
    [Theory]
    [InlineData("", 1)]
    [InlineData("Level_Tutorial_2", 3)]
    [InlineData("7_01", 1)]
    [InlineData("Level4_07", 4)]
    public void ChapterIdComesFromTheLevelId(string id, int chapter)
    {
        Assert.Equal(chapter, LevelLoader.GetChapterId(id));
    }

    /// <summary>
    /// A level is finished as LevelFinished leaves it (saved Perfect), then the map hears of it.
    /// before: the level's saved value when the map was built; opened: the first level of the
    /// chapter it may open.
    /// </summary>
    [Theory]
    [InlineData("1_10", false, 1, 0, true, 6, 2)]
    [InlineData("1_10", false, 1, 1, false, 6, 1)]
    [InlineData("6_10", true, 3, 1, false, 7, 7)]
    public void FinishingOpensNextChapterAfterTenthLevelAndBonusOnceAllPerfect(string level, bool allPerfect, int before,
        int opened, bool opens, int pages, int chapterShown)
    {
        // Rows: 1_10 finished with 2_01 still closed opens chapter 2. The same with 2_01 already
        // at 1 opens nothing and the map stays on chapter 1. With every level perfect, finishing
        // 6_10 leaves the bonus chapter 7 visible as a seventh page.
        var prefs = Play.Prefs(p =>
        {
            Play.Levels(p, 3, allPerfect ? "" : "1_");
            p[level] = before;
            p[level == "1_10" ? "2_01" : "7_01"] = opened;
        });
        Engine.Game(1, prefs);
        Engine.Tap("PlayButton", 1f);
        // Perfect is saved by hand and the map's callback is called directly instead of solving
        // the level.
        PlayerPrefsExt.SetInt(level, 3);
        FigureController.onLevelFinish(level);
        // Input is taken away exactly when a chapter opens. The check at the end proves it comes
        // back within the 3 s wait.
        Assert.Equal(opens, !UIAnimator.Instance.graphicRaycaster.enabled);
        Host.Wait(3f);

        var snap = UnityEngine.Object.FindObjectOfType<VerticalScrollSnap>();
        Assert.Equal(opens ? 1 : 0, Engine.Count("[sound] chapterUnlock"));
        Assert.Equal(pages, snap.Pages);
        Assert.InRange(snap.StartingScreen, 0, pages - 1);
        // Pages count down from the top, so with 6 pages a current page of 4 means chapter 2.
        Assert.Equal(chapterShown, snap.Pages - snap.CurrentPage);
        Assert.Equal(allPerfect ? 1 : 0, PlayerPrefsExt.GetInt("7_01"));
        if (opens)
        {
            Assert.True(UIAnimator.Instance.graphicRaycaster.enabled);
        }
    }

    /// <summary>
    /// Chapter 1 holds a 2 at 1_01, so finishing 6_10 is not all-perfect. It shows the credits,
    /// saves Credits as 1 and leaves 7_01 closed.
    /// </summary>
    [Fact]
    public void SixTenWhileNotAllPerfectShowsCreditsAndOpensNothing()
    {
        Engine.Game(1, Play.Prefs(p =>
        {
            Play.Levels(p, 3, "");
            p["1_01"] = 2;
            p["6_10"] = 1;
            p["7_01"] = 0;
        }));
        Engine.OpenLevel("6_10");
        Engine.Tap("LevelHolder/Level/Tile_1");
        Engine.Tap("LevelHolder/Level/Tile_2", 4.5f);
        Assert.True(LevelLoader.Instance.creditsVisible);
        Assert.True(UIAnimator.Instance.graphicRaycaster.enabled);
        Assert.Equal(1, PlayerPrefsExt.GetInt("Credits"));
        Assert.Equal(0, PlayerPrefsExt.GetInt("7_01"));
        Assert.Equal(0, Engine.Count("[sound] chapterUnlock"));
    }

    /// <summary>
    /// The map buttons (scene 1) and the legacy 3D buttons (scene 2) read the same saved values.
    /// </summary>
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void UnlockPassRaisesOnlyUntouchedNeighboursAndColoursByChapter(int scene)
    {
        // 1_04 rises to 1 because it follows a completed level, while 1_05 stays 0 after an
        // unplayed one. Levels already at 3 are not lowered. A completed 1_10 opens 2_01 on the
        // map, but 6_10 at 3 alone does not open 7_01.
        Engine.Game(scene, Play.Prefs(p =>
        {
            p["1_01"] = 3;
            p["1_02"] = 3;
            p["1_03"] = 2;
            p["1_10"] = 2;
            p["6_10"] = 3;
        }));
        Assert.Equal(new[] { 3, 3, 2, 1, 0 }, new[] { "1_01", "1_02", "1_03", "1_04", "1_05" }.Select(PlayerPrefsExt.GetInt));
        var colour = global::Assets.Settings.planeColors[0];
        // Completed uses chapter 1's plane colour at alpha 0.7, while perfect uses it at full
        // alpha.
        var completed = new Color(colour.r, colour.g, colour.b, 0.7f);
        if (scene == 1)
        {
            Assert.Equal(1, PlayerPrefsExt.GetInt("2_01"));
            Assert.Equal(0, PlayerPrefsExt.GetInt("7_01"));
            Assert.Equal(completed, Host.Find("Map_1_03", false).GetComponent<MapLevelButton>().bgImage.color);
        }
        else
        {
            Assert.Equal(1, PlayerPrefsExt.GetInt("1"));
            var button = Host.Find("Level_1_03", false).GetComponent<LevelButton>();
            Assert.Equal(completed, button.completedMeshRenderer.material.color);
            Assert.Equal(colour, button.perfectMeshRenderer.material.color);
        }
    }

    /// <summary>
    /// Without the TUTORIAL key, Play starts the tutorial. Level_Tutorial_3 is registered and
    /// cached but Level_Tutorial_2 is dropped. Finishing the first tutorial level must end the
    /// tutorial at the gap instead of skipping to the third, saving TUTORIAL and returning to the
    /// map.
    /// </summary>
    [Fact]
    public void TutorialEndsAtTheFirstMissingLevel()
    {
        Engine.Game(1, Play.Prefs(p => p.Remove("TUTORIAL")));
        Host.Build(() => Host.RegisterAsset("Levels/Level_Tutorial_3", global::Assets.MakeLevel("Tutorial_2")));
        LevelLoader.Instance.SetCachedLevelPaths(global::Assets.LevelPaths.Where(p => p != "Levels/Level_Tutorial_2")
            .Append("Levels/Level_Tutorial_3").ToArray());
        Engine.Tap("PlayButton", 1.5f);
        Engine.Tap("LevelHolder/Level/Tile_2", 4f);
        Assert.True(PlayerPrefsExt.HasKey("TUTORIAL"));
        Assert.False(LevelLoader.Instance.tutorialActive);
        Assert.Equal(UIAnimator.ViewState.Map, UIAnimator.currentState);
    }
}

/// <summary>
/// The back key, the load gate, the pause save, the first language and the map background.
/// </summary>
[Collection("engine")]
public class ServiceRules
{
    /// <summary>
    /// Builds a scene holding only the BackButton, and one step lets it run before any key is
    /// pressed.
    /// </summary>
    static void BackButtonOnly()
    {
        Host.Build(() => new GameObject("BackButton").AddComponent<BackButton>());
        Host.Step();
    }

    /// <summary>
    /// The older entry could always run, but while the newest refuses, Escape does nothing rather
    /// than falling back to it. Once the newest runs it is gone, so the next Escape reaches the
    /// older one.
    /// </summary>
    [Fact]
    public void EscapeTriesOnlyTheNewestEntryAndQuitsWhenNoneIsLeft()
    {
        Engine.Fresh();
        PlayerPrefsExt.LoadPlayerPrefsForce();
        BackButtonOnly();
        var ran = new List<string>();
        bool newestMay = false;
        BackButton.Add(() => ran.Add("older"), () => true);
        BackButton.Add(() => ran.Add("newest"), () => newestMay);

        Host.PressKey(KeyCode.Escape);
        Assert.Empty(ran);
        newestMay = true;
        Host.PressKey(KeyCode.Escape);
        Host.PressKey(KeyCode.Escape);
        Assert.Equal(new[] { "newest", "older" }, ran);
    }

    /// <summary>
    /// Until the prefs are loaded, Escape is ignored even though the entry's condition holds.
    /// </summary>
    [Fact]
    public void DataLoadGatesTheBackKey()
    {
        Engine.Fresh();
        BackButtonOnly();
        bool ran = false;
        BackButton.Add(() => ran = true, () => true);
        Host.PressKey(KeyCode.Escape);
        Assert.False(ran);

        PlayerPrefsExt.LoadPlayerPrefsForce();
        Host.PressKey(KeyCode.Escape);
        Assert.True(ran);
    }

    /// <summary>
    /// Scene 0 starts with no seeded file, so nothing is written until the pause. The saved line
    /// then holds the default progress in the Play.Write format.
    /// </summary>
    [Fact]
    public void PauseSavesTheLoadedProgress()
    {
        Engine.Game(0, null);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));
        Host.Pause();
        Assert.Contains("i\t1_01\t1", File.ReadAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));
    }

    /// <summary>
    /// The taps finish both tutorial levels, which must return to Main. Settings must then open and
    /// close normally again.
    /// </summary>
    [Fact]
    public void SettingsOpenAgainAfterTheTutorialStartedFromThem()
    {
        Engine.Game(1, Play.Prefs());
        Engine.Tap("SettingsButton", 1f);
        Engine.Tap("TutorialButton", 1.5f);
        Engine.Tap("LevelHolder/Level/Tile_2", 4f);
        Engine.Tap("LevelHolder/Level/Tile_1", 0.5f);
        Engine.Tap("LevelHolder/Level/Tile_4", 4f);
        Assert.Equal(UIAnimator.ViewState.Main, UIAnimator.currentState);

        Engine.Tap("SettingsButton", 1f);
        Assert.Equal(UIAnimator.ViewState.Settings, UIAnimator.currentState);
        Host.PressKey(KeyCode.Escape);
        Host.Wait(1f);
        Assert.Equal(UIAnimator.ViewState.Main, UIAnimator.currentState);
    }

    /// <summary>
    /// Only English is offered while the UI culture is German, so the first choice falls back to
    /// English and is saved.
    /// </summary>
    [Fact]
    public void FirstLanguageIsEnglishWhenTheSystemOneIsNotOffered()
    {
        Engine.Fresh();
        var source = new LanguageSource();
        source.AddLanguage("English");
        LocalizationManager.Sources.Add(source);
        var ui = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            Host.Build(() =>
            {
                var controller = new GameObject("LanguageController").AddComponent<LanguageController>();
                // languageButtons is not public, so reflection gives it an empty array and the
                // controller has no buttons to set up.
                var field = typeof(LanguageController).GetField("languageButtons",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                field.SetValue(controller, Array.CreateInstance(field.FieldType.GetElementType(), 0));
            });
            Host.Step();
        }
        finally
        {
            // The culture is restored even if the build throws, because later tests in the
            // collection run under it.
            CultureInfo.CurrentUICulture = ui;
        }
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        Assert.Equal("English", PlayerPrefsExt.GetString("PP_SAVED_LANGUAGE"));
    }

    /// <summary>
    /// Six chapters with two opened: the four unopened ones darken from 0.85 by 0.07 per step,
    /// sampled at 0, 0.2 … 1, and the opened ones stay clear. The scroll sits at the bottom, so the
    /// dark image takes the 0.85 at once. Colours are compared through Hex, so float noise within
    /// one 8-bit step does not fail the test.
    /// </summary>
    [Fact]
    public void MapGradientDarkensOnlyUnopenedChaptersAndAppliesAtOnce()
    {
        Engine.Fresh();
        SettingsManager.Instance = global::Assets.Settings;
        BackgroundController background = null;
        Host.Build(() =>
        {
            var go = new GameObject("Background");
            background = go.AddComponent<BackgroundController>();
            background.gradFX = go.AddComponent<_2dxFX_4Gradients>();
            background.mapDarkImage = new GameObject("Dark").AddComponent<Image>();
            background.mapScrollRect = new GameObject("Scroll").AddComponent<ScrollRect>();
        });
        Host.Step();
        background.mapScrollRect.verticalNormalizedPosition = 0f;
        background.UpdateMapGradient(6, 2);

        var alphas = Enumerable.Range(0, 6).Select(i => background.mapDarkImageGradient.Evaluate(i / 5f).a);
        Assert.Equal(new[] { 0.85f, 0.78f, 0.71f, 0.64f, 0f, 0f }, alphas.Select(a => (float)Math.Round(a, 3)));
        Assert.Equal(0.85f, background.mapDarkImage.color.a, 3);
        var colours = global::Assets.Settings.backgroundColors;
        Assert.Equal(Play.Hex(colours[5].color1), Play.Hex(background.topGradient.Evaluate(0f)));
        Assert.Equal(Play.Hex(colours[0].color2), Play.Hex(background.botGradient.Evaluate(1f)));
        Assert.Equal(Play.Hex(colours[5].color1), Play.Hex(background.gradFX._Color1));
    }
}
