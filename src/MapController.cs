/*
 * Fills a vertical scroll-snap with chapter pages, counting opened chapters from saved level
 * states. When FigureController reports a finished level that completes a chapter, or makes every
 * regular level Perfect, it opens a chapter and jumps the scroll. It then blocks input, scrolls
 * onto the new chapter after 1.5 s through ShowNewChapter, and restores input 1 s later in
 * UnlockMap. Screens count from the top, so the newest opened chapter is screen CHAPTERS_COUNT -
 * openedChapters - 1.
 */
using UnityEngine;
using UnityEngine.UI;
public class MapController : MonoBehaviour
{
    /// <summary>
    /// Chapter 7 is the bonus chapter; its only level, "7_01", opens once every other level is
    /// Perfect.
    /// </summary>
    private const int CHAPTERS_COUNT = 7;
    public static MapController Instance;
    public GameObject[] chapters;
    public VerticalScrollSnap verticalScrollSnap;
    public BackgroundController backgroundController;
    /// <summary>
    /// Chapter 1 is always open; InitMap and UpdateMap add to this, and it selects the scroll
    /// screen and background gradient.
    /// </summary>
    private int openedChapters = 1;
    /// <summary>
    /// 61 ids in play order: ten per chapter for chapters 1 to 6, then "7_01"; AllPerfect checks
    /// all but the last.
    /// </summary>
    public static string[] levelIds = new string[]
    {
        "1_01",
        "1_02",
        "1_03",
        "1_04",
        "1_05",
        "1_06",
        "1_07",
        "1_08",
        "1_09",
        "1_10",
        "2_01",
        "2_02",
        "2_03",
        "2_04",
        "2_05",
        "2_06",
        "2_07",
        "2_08",
        "2_09",
        "2_10",
        "3_01",
        "3_02",
        "3_03",
        "3_04",
        "3_05",
        "3_06",
        "3_07",
        "3_08",
        "3_09",
        "3_10",
        "4_01",
        "4_02",
        "4_03",
        "4_04",
        "4_05",
        "4_06",
        "4_07",
        "4_08",
        "4_09",
        "4_10",
        "5_01",
        "5_02",
        "5_03",
        "5_04",
        "5_05",
        "5_06",
        "5_07",
        "5_08",
        "5_09",
        "5_10",
        "6_01",
        "6_02",
        "6_03",
        "6_04",
        "6_05",
        "6_06",
        "6_07",
        "6_08",
        "6_09",
        "6_10",
        "7_01"
    };

    private void Awake()
    {
        MapController.Instance = this;
    }

    private void Start()
    {
        this.InitMap();
        // Unsubscribed in OnDestroy so a destroyed map stops receiving level-finish events.
        FigureController.onLevelFinish += this.UpdateMap;
    }

    private void OnDestroy()
    {
        FigureController.onLevelFinish -= this.UpdateMap;
    }

    /// <summary>
    /// Example: finishing "2_10" while "3_01" is still Locked gives chapterToOpen 3, so a chapter
    /// is opened and the scroll jumps. Tutorial levels are ignored.
    /// </summary>
    private void UpdateMap(string lvlId)
    {
        if (LevelLoader.Instance.tutorialActive)
        {
            return;
        }
        int chapterToOpen = LevelLoader.GetChapterId(lvlId) + 1;
        int nextChapter = chapterToOpen;
        // True when all 60 regular levels are Perfect and "7_01" is still Locked, so it fires only
        // once.
        bool bonusUnlock = this.AllPerfect() && PlayerPrefsExt.GetInt("7_01") == (int)MapLevelButton.LevelButtonState.Locked;
        bool chapterCompleted = lvlId.Contains("_10") && PlayerPrefsExt.GetInt(chapterToOpen + "_01") == (int)MapLevelButton.LevelButtonState.Locked;
        if (chapterCompleted || bonusUnlock)
        {
            // Finishing "6_10" opens nothing on its own; chapter 7 opens only through the bonus
            // path.
            if (lvlId == "6_10" && !bonusUnlock)
            {
                return;
            }
            if (bonusUnlock)
            {
                chapterToOpen = 7;
                PlayerPrefsExt.SetInt("7_01", (int)MapLevelButton.LevelButtonState.Available);
                PlayerPrefsExt.Save();
            }
            // There is no chapter 8 to open.
            if (chapterToOpen == 8)
            {
                return;
            }
            this.openedChapters++;
            this.UpdateScrollRectState(false, false);
            this.backgroundController.isActive = false;
            this.UpdateBackroundGradients(bonusUnlock);
            if (bonusUnlock)
            {
                this.AddChapter(chapterToOpen);
                // nextChapter is the finished level's chapter plus one; finishing "6_07" gives 7,
                // so the jump goes to screen 1.
                this.verticalScrollSnap.GoToScreen(CHAPTERS_COUNT - nextChapter + 1);
            }
            else
            {
                // Example: openedChapters now 3 jumps to screen 4; ShowNewChapter then scrolls one
                // screen further, to 3.
                this.verticalScrollSnap.GoToScreen(CHAPTERS_COUNT - this.openedChapters);
            }
            // Jumps without animation, then stops snapping and UI raycasts so input is blocked
            // until UnlockMap.
            this.verticalScrollSnap.GoToTargetPageImmediately();
            this.verticalScrollSnap.isActive = false;
            UIAnimator.Instance.SwitchRaycaster(false);
            this.backgroundController.isActive = true;
            base.Invoke("ShowNewChapter", 1.5f);
        }
    }

    /// <summary>
    /// Only an exact Perfect counts; "7_01" is excluded because it is the reward.
    /// </summary>
    public bool AllPerfect()
    {
        for (int i = 0; i < MapController.levelIds.Length - 1; i++)
        {
            if (PlayerPrefsExt.GetInt(MapController.levelIds[i]) != (int)MapLevelButton.LevelButtonState.Perfect)
            {
                return false;
            }
        }
        return true;
    }
    private void ShowNewChapter()
    {
        // Example: 3 opened chapters gives screen 3; with all 7 open, -1 is clamped to 0.
        int screenIndex = CHAPTERS_COUNT - this.openedChapters - 1;
        screenIndex = Mathf.Clamp(screenIndex, 0, CHAPTERS_COUNT);
        this.verticalScrollSnap.GoToScreen(screenIndex);
        this.verticalScrollSnap.isActive = true;
        base.Invoke("UnlockMap", 1f);
        SoundController.Instance.PlayChapterUnlock();
    }

    private void UnlockMap()
    {
        UIAnimator.Instance.SwitchRaycaster(true);
        // Input and the scroll rect come back one second after the scroll to the new chapter
        // starts.
        this.verticalScrollSnap._scroll_rect.enabled = true;
    }

    /// <summary>
    /// Example: with "1_10" and "2_10" Completed or Perfect, openedChapters ends at 3. The chapter
    /// 7 page is added only when everything is Perfect, and the loop stops at chapters.Length.
    /// </summary>
    private void InitMap()
    {
        this.AddChapter(1);
        bool allPerfect = this.AllPerfect();
        // Chapters are always added but count as opened only when the previous chapter's "_10"
        // level is Completed or Perfect.
        for (int i = 2; i <= this.chapters.Length; i++)
        {
            if (i == 7 && !allPerfect)
            {
                break;
            }
            this.AddChapter(i);
            if (PlayerPrefsExt.HasKey(i - 1 + "_10") && (PlayerPrefsExt.GetInt(i - 1 + "_10") == (int)MapLevelButton.LevelButtonState.Completed || PlayerPrefsExt.GetInt(i - 1 + "_10") == (int)MapLevelButton.LevelButtonState.Perfect))
            {
                this.openedChapters++;
            }
        }
        this.UpdateBackroundGradients(allPerfect);
        this.UpdateScrollRectState(false, false);
        // Starts on the screen of the newest opened chapter, clamped as in ShowNewChapter.
        this.verticalScrollSnap.StartingScreen = Mathf.Clamp(CHAPTERS_COUNT - this.openedChapters - 1, 0, CHAPTERS_COUNT);
    }

    private void UpdateBackroundGradients(bool lAllPerfect)
    {
        // The gradient spans six chapters, or seven once the bonus chapter is shown.
        this.backgroundController.UpdateMapGradient(CHAPTERS_COUNT - ((!lAllPerfect) ? 1 : 0), this.openedChapters);
    }

    /// <summary>
    /// chapterIndex is one-based; values past the array are ignored, while 0 or less would throw
    /// IndexOutOfRangeException.
    /// </summary>
    private void AddChapter(int chapterIndex)
    {
        if (chapterIndex <= this.chapters.Length)
        {
            this.verticalScrollSnap.AddChild(this.chapters[chapterIndex - 1]);
        }
    }

    /// <summary>
    /// Enabled unless force is true, in which case value decides; every call here passes force
    /// false, so each enables the scroll rect.
    /// </summary>
    public void UpdateScrollRectState(bool force = false, bool value = false)
    {
        this.verticalScrollSnap._scroll_rect.enabled = ((!force) || value);
    }
}
