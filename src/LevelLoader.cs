/*
 * Loads level prefabs from Resources by matching a serialized list of paths, puts the instance
 * under levelHolder, and drives the menu views through uiAnimator and BackButton handlers. A map
 * level goes from MapLevelButton to PrepareMapLevel (instantiate), then LoadLevel (switch view,
 * store the finish callback), then GoToMap, which runs that callback and raises onMap. The
 * tutorial runs Level_Tutorial_1, 2 and so on in order: while tutorialActive is set, GoToMap loads
 * the next index and swaps it in through Reload, and the first index with no cached path ends the
 * tutorial. MapController and MapLevelButton reach this object through the static Instance.
 */
using System;
using System.Collections;
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
    /// <summary>
    /// Joined with currentTutorialIndex, so index 2 gives "Level_Tutorial_2", which GetLevelPrefab
    /// looks up as "Levels/Level_Tutorial_2" because tutorial loads pass maplevel false.
    /// </summary>
    private const string TUTORIAL_LEVEL_PREFIX = "Level_Tutorial_";

    /// <summary>
    /// Unprefixed id of the level being built, set by CreateLevel and OnTutorialLevelCompleted
    /// before the prefab finishes loading; LevelChapter derives its chapter from it.
    /// </summary>
    public static string LevelId;
    /// <summary>
    /// Set in Awake; if several loaders exist, the last one to wake is the one used.
    /// </summary>
    public static LevelLoader Instance;
    public Transform levelHolder;
    public UIAnimator uiAnimator;
    public Animator initAnimation;
    public Animator holderAnimator;
    /// <summary>
    /// Starts as an empty lambda so the calls below need no null check when nothing is subscribed;
    /// true is passed after a finished map level or a tutorial begun from the main screen, false
    /// otherwise.
    /// </summary>
    public static Action<bool> onMap = (bool a) =>
    {
    };
    /// <summary>
    /// Set by LoadLevel and run by GoToMap on a finished level and by ShowFinalCredits; it is only
    /// replaced by the next LoadLevel.
    /// </summary>
    private Action onCurrentLevelFinish;
    private GameObject currentLevelPrefab;
    private GameObject createdLevel;
    /// <summary>
    /// The fresh copy built by Reload; ClearOldLevel promotes it to createdLevel.
    /// </summary>
    private GameObject createdReloadLevel;
    public bool tutorialActive;
    public bool tutorialActiveFromSettings;
    [SerializeField]
    private string[] cachedLevelsPrefabPaths;
    [SerializeField]
    private GameObject[] cachedHintsObjectives;
    /// <summary>
    /// One-based; StartTutorial resets it to 1 and each completed tutorial level adds 1.
    /// </summary>
    private int currentTutorialIndex = 1;
    public static int LevelChapter
    {
        get
        {
            return GetChapterId(LevelId);
        }
    }
    public bool creditsVisible;
    public bool reloading;

    /// <summary>
    /// Null or empty gives 1, any id containing "Tutorial" gives 3, "7_01" or anything containing
    /// "Loading" gives 1; otherwise the digit four characters from the end is used.
    /// </summary>
    public static int GetChapterId(string lvlId)
    {
        if (string.IsNullOrEmpty(lvlId))
        {
            return 1;
        }
        if (lvlId.Contains("Tutorial"))
        {
            return 3;
        }
        if (lvlId.Contains("7_01") || lvlId.Contains("Loading"))
        {
            return 1;
        }
        // For "4_10" the index is 0, giving 4; for "Level2_05" it is 5, giving 2. int.Parse throws
        // FormatException if that character is not a digit.
        return int.Parse(lvlId[lvlId.Length - 4].ToString());
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Unity's object bool test is false when the field is unassigned or the Animator was
        // destroyed.
        if (this.initAnimation)
        {
            this.initAnimation.Play("Init");
        }
    }

    /// <summary>
    /// Linear search by GameObject name; the first match wins and null is returned when none
    /// matches.
    /// </summary>
    public GameObject GetHintObjective(string name)
    {
        for (int i = 0; i < this.cachedHintsObjectives.Length; i++)
        {
            if (this.cachedHintsObjectives[i].name.Equals(name))
            {
                return this.cachedHintsObjectives[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Example: name "2_05" with maplevel true becomes "Levels/Level2_05". A path absent from
    /// cachedLevelsPrefabPaths is never requested from Resources; the callback then gets null, and
    /// it is called once either way.
    /// </summary>
    public IEnumerator GetLevelPrefab(string name, Action<GameObject> onLevelLoaded, bool maplevel = false)
    {
        name = "Levels/" + (maplevel ? "Level" : string.Empty) + name;
        GameObject loadedLevel = null;
        for (int i = 0; i < this.cachedLevelsPrefabPaths.Length; i++)
        {
            if (this.cachedLevelsPrefabPaths[i].Equals(name))
            {
                ResourceRequest levelLoadAsync = Resources.LoadAsync(this.cachedLevelsPrefabPaths[i]);
                // Yielding the ResourceRequest suspends this coroutine until the asynchronous load
                // completes.
                yield return levelLoadAsync;
                // The as cast leaves null if the asset is not a GameObject.
                loadedLevel = (levelLoadAsync.asset as GameObject);
                break;
            }
        }
        // OnTutorialLevelCompleted depends on receiving null here to detect the end of the
        // tutorial sequence.
        onLevelLoaded(loadedLevel);
        yield return null;
        yield break;
    }

    public void SetCachedLevelPaths(string[] levels)
    {
        this.cachedLevelsPrefabPaths = levels;
    }

    /// <summary>
    /// The "TUTORIAL" key is written when the tutorial sequence runs out, so only a first play goes
    /// through the tutorial; later plays open the map and register the back handler that returns to
    /// Main.
    /// </summary>
    public void OnPlayButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        if (PlayerPrefsExt.HasKey("TUTORIAL"))
        {
            this.uiAnimator.GoTo(UIAnimator.ViewState.Map, true);
            BackButton.Add(this.OnMainMapButton, (() => !UIAnimator.animActive));
            return;
        }
        base.StartCoroutine(this.StartTutorial(true));
    }

    public void TutorialButtonPressed()
    {
        // Settings is left for the tutorial, so its back action goes with it.
        BackButton.Remove(this.OnBackFromSettingsButton);
        // The back action leaves the tutorial, allowed only when no view animation and no tutorial
        // popup is active.
        BackButton.Add(this.GoToMapFromTutorial, (() => !UIAnimator.animActive && !TutorialPopupController.active));
        base.StartCoroutine(this.StartTutorial(false));
    }
    /// <summary>
    /// Flags are set before the load so that GoToMap, called when a tutorial level ends, takes the
    /// tutorial branch; tutorialActiveFromSettings later picks Main or Map as the exit view.
    /// </summary>
    public IEnumerator StartTutorial(bool fromMainScreen = true)
    {
        this.tutorialActive = true;
        this.uiAnimator.GoTo((!fromMainScreen) ? UIAnimator.ViewState.SettingsTutorial : UIAnimator.ViewState.MainTutorial, true);
        this.tutorialActiveFromSettings = !fromMainScreen;
        this.currentTutorialIndex = 1;
        string lvlId = LevelLoader.TUTORIAL_LEVEL_PREFIX + this.currentTutorialIndex.ToString();
        // Waiting for CreateLevel to finish ensures createdLevel holds the new instance before it
        // is activated below.
        yield return base.StartCoroutine(this.CreateLevel(lvlId, false));
        this.createdLevel.SetActive(true);
        yield break;
    }

    /// <summary>
    /// Removes itself from the back stack, undoing the registration made in OnPlayButton.
    /// </summary>
    public void OnMainMapButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        BackButton.Remove(this.OnMainMapButton);
        this.uiAnimator.GoTo(UIAnimator.ViewState.Main, false);
    }

    /// <summary>
    /// Saves the chosen language; during the first-run language pick (initLaguage) it clears that
    /// flag and goes to Main, otherwise it returns to Settings.
    /// </summary>
    public void OnLanguageSubmitButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        BackButton.Remove(this.OnLanguageSubmitButton);
        PlayerPrefsExt.Save();
        if (UIAnimator.initLaguage)
        {
            UIAnimator.initLaguage = false;
            this.uiAnimator.GoTo(UIAnimator.ViewState.Main, true);
        }
        else
        {
            this.uiAnimator.GoTo(UIAnimator.ViewState.Settings, true);
        }
    }

    /// <summary>
    /// Registers OnLanguageSubmitButton as the back action, so pressing back confirms the language.
    /// </summary>
    public void OnLanguageButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        BackButton.Add(this.OnLanguageSubmitButton, (() => !UIAnimator.animActive));
        this.uiAnimator.GoTo(UIAnimator.ViewState.Language, false);
    }

    /// <summary>
    /// Only switches to the Level view and remembers the callback; the level itself was already
    /// instantiated by PrepareMapLevel. A null id does nothing.
    /// </summary>
    public void LoadLevel(string lvlId, Action onLevelFinish)
    {
        if (lvlId != null)
        {
            this.uiAnimator.GoTo(UIAnimator.ViewState.Level, true);
            this.onCurrentLevelFinish = onLevelFinish;
        }
    }

    /// <summary>
    /// Passes mapLevel true, so the prefab path gets the "Level" prefix.
    /// </summary>
    public IEnumerator PrepareMapLevel(string lvlId)
    {
        yield return base.StartCoroutine(this.CreateLevel(lvlId, true));
        yield break;
    }

    /// <summary>
    /// Clears the holder first, so only one level exists under levelHolder once the new one is
    /// added.
    /// </summary>
    private IEnumerator CreateLevel(string lvlId, bool mapLevel = false)
    {
        this.ClearLevelHolder();
        LevelLoader.LevelId = lvlId;
        yield return base.StartCoroutine(this.GetLevelPrefab(LevelLoader.LevelId, delegate (GameObject levelPrefab)
        {
            this.currentLevelPrefab = levelPrefab;
            // Instantiate then SetParent keeps world placement, so local position, scale and
            // rotation are reset afterwards to seat the level exactly at the holder's origin.
            this.createdLevel = UnityEngine.Object.Instantiate<GameObject>(this.currentLevelPrefab);
            this.createdLevel.name = "Level";
            this.createdLevel.transform.SetParent(this.levelHolder);
            this.createdLevel.transform.localPosition = Vector3.zero;
            this.createdLevel.transform.localScale = Vector3.one;
            this.createdLevel.transform.localRotation = Quaternion.identity;
        }, mapLevel));
        yield break;
    }

    /// <summary>
    /// While the tutorial is active, the finish moves on to the next tutorial level and no view
    /// change happens here. Otherwise a finished level with a callback runs it (MapLevelButton
    /// passes its Awake, which recomputes unlocks) before onMap(true) lets the buttons play their
    /// unlock animation.
    /// </summary>
    public void GoToMap(bool levelFinished = false)
    {
        if (this.tutorialActive)
        {
            base.StartCoroutine(this.OnTutorialLevelCompleted());
            return;
        }
        if (levelFinished && this.onCurrentLevelFinish != null)
        {
            this.onCurrentLevelFinish();
            LevelLoader.onMap(true);
        }
        else
        {
            LevelLoader.onMap(false);
        }
        this.uiAnimator.GoTo(UIAnimator.ViewState.Map, false);
    }

    /// <summary>
    /// Example: after Level_Tutorial_1 the index becomes 2; if "Levels/Level_Tutorial_2" is not
    /// cached the prefab is null, TUTORIAL is saved so OnPlayButton skips the tutorial from then
    /// on, and the views return through GoToMapFromTutorial.
    /// </summary>
    private IEnumerator OnTutorialLevelCompleted()
    {
        this.currentTutorialIndex++;
        this.currentLevelPrefab = null;
        string tutLvlId = LevelLoader.TUTORIAL_LEVEL_PREFIX + this.currentTutorialIndex.ToString();
        LevelLoader.LevelId = tutLvlId;
        yield return base.StartCoroutine(this.GetLevelPrefab(tutLvlId, delegate (GameObject levelPrefab)
        {
            this.currentLevelPrefab = levelPrefab;
            if (this.currentLevelPrefab == null)
            {
                PlayerPrefsExt.SetInt("TUTORIAL", 0);
                PlayerPrefsExt.Save();
                this.GoToMapFromTutorial();
            }
            else
            {
                // Reload instantiates currentLevelPrefab, now the next tutorial level, so the
                // reload transition doubles as the step to that level.
                this.Reload();
            }
        }, false));
        yield break;
    }
    /// <summary>
    /// Treats reaching the credits as finishing the level, then shows Credits and schedules
    /// HideFinalCredits by name after 5 seconds.
    /// </summary>
    public void ShowFinalCredits()
    {
        if (this.onCurrentLevelFinish != null)
        {
            this.onCurrentLevelFinish();
            LevelLoader.onMap(true);
        }
        this.creditsVisible = true;
        this.uiAnimator.GoTo(UIAnimator.ViewState.Credits, true);
        base.Invoke("HideFinalCredits", 5f);
    }

    /// <summary>
    /// The creditsVisible check makes this safe to reach twice; once the view has been hidden, the
    /// delayed Invoke does nothing.
    /// </summary>
    public void HideFinalCredits()
    {
        if (!this.creditsVisible)
        {
            return;
        }
        this.creditsVisible = false;
        this.uiAnimator.GoTo(UIAnimator.ViewState.Map, false);
    }

    /// <summary>
    /// A tutorial opened from Settings returns to Main with onMap(false); one from the main screen
    /// goes to the Map with onMap(true). Both tutorial flags are cleared last.
    /// </summary>
    public void GoToMapFromTutorial()
    {
        BackButton.Remove(this.GoToMapFromTutorial);
        if (this.tutorialActiveFromSettings)
        {
            LevelLoader.onMap(false);
            this.uiAnimator.GoTo(UIAnimator.ViewState.Main, false);
        }
        else
        {
            LevelLoader.onMap(true);
            this.uiAnimator.GoTo(UIAnimator.ViewState.Map, false);
        }
        this.tutorialActiveFromSettings = (this.tutorialActive = false);
    }

    /// <summary>
    /// DestroyImmediate removes the child at once, so childCount falls on each pass; with the
    /// deferred Destroy the count would not change until the frame ends and the loop would not end.
    /// </summary>
    public void ClearLevelHolder()
    {
        while (this.levelHolder.childCount > 0)
        {
            UnityEngine.Object.DestroyImmediate(this.levelHolder.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// The reloading flag blocks a second call for the second until ClearOldLevel runs.
    /// currentLevelPrefab must be set. The copy is named "Level_1" and parked at local (-3200, 0,
    /// -3200) while the holder's Animator, reset by Rebind, plays "Reload" from its start.
    /// </summary>
    public void Reload()
    {
        if (this.reloading)
        {
            return;
        }
        this.reloading = true;
        this.createdReloadLevel = UnityEngine.Object.Instantiate<GameObject>(this.currentLevelPrefab);
        this.createdReloadLevel.name = "Level_1";
        this.createdReloadLevel.transform.SetParent(this.levelHolder);
        this.holderAnimator.Rebind();
        this.holderAnimator.Play("Reload");
        this.createdReloadLevel.transform.localPosition = new Vector3(-3200f, 0f, -3200f);
        this.createdLevel.transform.localPosition = Vector3.zero;
        base.Invoke("ClearOldLevel", 1f);
    }

    /// <summary>
    /// Renames the copy to "Level", destroys the old instance and lets Reload run again.
    /// </summary>
    private void ClearOldLevel()
    {
        this.createdReloadLevel.name = "Level";
        UnityEngine.Object.Destroy(this.createdLevel);
        this.createdLevel = this.createdReloadLevel;
        this.reloading = false;
    }

    /// <summary>
    /// Pairs with OnBackFromSettingsButton, which removes this back registration.
    /// </summary>
    public void OnSettingsButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        this.uiAnimator.GoTo(UIAnimator.ViewState.Settings, false);
        BackButton.Add(this.OnBackFromSettingsButton, (() => !UIAnimator.animActive));
    }

    public void OnBackFromSettingsButton()
    {
        if (UIAnimator.animActive)
        {
            return;
        }
        BackButton.Remove(this.OnBackFromSettingsButton);
        this.uiAnimator.GoTo(UIAnimator.ViewState.Main, true);
    }
}
