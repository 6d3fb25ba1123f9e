using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIAnimator : MonoBehaviour
{
    public static UIAnimator Instance;
    public Canvas canvas;
    public GraphicRaycaster graphicRaycaster;

    [Space(10)]
    [Header("Holders")]
    public RectTransform leftHolder;
    public RectTransform rightHolder;
    [Space(10)]

    [Header("Views")]
    public RectTransform mainView;
    public RectTransform settingsView;
    public RectTransform mapView;
    public RectTransform levelView;
    public RectTransform tutorialView;
    public RectTransform creditsView;
    public RectTransform languageView;

    [Space]
    [Header("Level camera")]
    public Camera levelCamera;
    /// <summary>
    /// Set for the whole transition, until both the UI slide and the camera move end.
    /// </summary>
    public static bool animActive = false;
    /// <summary>
    /// Static, so it is reset only when the game starts, not per instance.
    /// </summary>
    public static ViewState currentState = ViewState.Main;

    private Vector2 leftPosition;
    private Vector2 rightPosition;
    private Vector3 cameraRightPosition;
    private Vector3 cameraLeftPosition;

    [HideInInspector]
    public float uiAnimDuration;
    [HideInInspector]
    public float levelAnimDuration;

    /// <summary>
    /// True only in the session where the language view is shown first.
    /// </summary>
    public static bool initLaguage = false;
    
    public enum ViewState
    {
        Main,
        Settings,
        Map,
        Level,
        MainTutorial,
        SettingsTutorial,
        Credits,
        Language
    }
    
    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Camera offsets are ±1.5 × orthographicSize; a size of 5 gives x = -7.5 for
        // cameraRightPosition and 7.5 for cameraLeftPosition. The camera starts at
        // cameraRightPosition, away from the level.
        cameraRightPosition = new Vector3(levelCamera.orthographicSize * -1.5f, 0, 0);
        cameraLeftPosition = new Vector3(levelCamera.orthographicSize * 1.5f, 0, 0);
        levelCamera.transform.localPosition = cameraRightPosition;

        // Off-screen slots lie two canvas widths away; a width of 1080 gives x = ±2160.
        leftPosition = new Vector2(canvas.transform.GetComponent<RectTransform>().sizeDelta.x * -2, 0);
        rightPosition = new Vector2(canvas.transform.GetComponent<RectTransform>().sizeDelta.x * 2, 0);

        // Parks every view off-screen; SetInitState then brings one to the centre.
        mainView.anchoredPosition = languageView.anchoredPosition = tutorialView.anchoredPosition = levelView.anchoredPosition = mapView.anchoredPosition = settingsView.anchoredPosition = creditsView.anchoredPosition = leftPosition;
        
        // Each duration is the time of the curve's last key, so the curve's length sets how long
        // the motion lasts; each curve needs at least one key.
        uiAnimDuration = SettingsManager.Instance.uiAnimCurve.keys[SettingsManager.Instance.uiAnimCurve.keys.Length - 1].time;
        levelAnimDuration = SettingsManager.Instance.levelAnimCurve.keys[SettingsManager.Instance.levelAnimCurve.keys.Length - 1].time;

        SetInitState();
    }

    void SetInitState()
    {
        // The key is written on the first run, so the language view opens first only once.
        if (PlayerPrefsExt.HasKey("PP_INIT_LAGUAGE"))
        {
            initLaguage = false;
            mainView.anchoredPosition = Vector2.zero;
            currentState = ViewState.Main;
        }
        else
        {
            initLaguage = true;
            // Writes the key so that later runs go straight to the main view.
            PlayerPrefsExt.SetInt("PP_INIT_LAGUAGE", 1);            
            languageView.anchoredPosition = Vector2.zero;
            currentState = ViewState.Language;
        }
    }

    public void SwitchRaycaster(bool value)
    {
        graphicRaycaster.enabled = value;
    }

    /// <summary>
    /// Main method for UI animation
    /// </summary>
    public void GoTo(ViewState newState, bool leftToRight)
    {
        // Calls made during a transition are dropped, not queued.
        if (animActive)
            return;

        if (newState == currentState)
            return;

        StartCoroutine(GoToIE(newState,leftToRight));
    }

    IEnumerator GoToIE(ViewState newState, bool toRight)
    {
        animActive = true;

        // Runs before currentState changes, so it compares against the state being left.
        ChangeBackgroundGradient(newState);

        float timer = 0.0f;

        RectTransform currentView = getViewFromState(currentState);
        RectTransform newView = getViewFromState(newState);

        // Going right, the current view rides leftHolder from the centre out to the left while the
        // new view rides rightHolder in from the right; going left, the new view comes in on
        // leftHolder from the left and the current view leaves on rightHolder to the right.
        leftHolder.anchoredPosition = (toRight) ? Vector2.zero : leftPosition;
        rightHolder.anchoredPosition = (toRight) ? rightPosition : Vector2.zero;

        // getViewFromState gives null for MainTutorial, so that side has no view to move.
        if (currentView) 
        {
            currentView.SetParent((toRight) ? leftHolder : rightHolder);
            currentView.anchoredPosition = Vector2.zero;
        }

        if (newView) 
        {
            newView.SetParent((toRight) ? rightHolder : leftHolder);
            newView.anchoredPosition = Vector2.zero;
        }

        // Level, MainTutorial and SettingsTutorial count as level states. Going from Level to
        // SettingsTutorial sets both flags, and showing wins, so the camera slides in again from
        // off-screen.
        bool showLevel = IsLevelState(newState);
        bool hideLevel = IsLevelState(currentState);

        // Credits is not a level state, so reverse matters only when hiding: leaving a level for
        // Credits moves the camera to cameraLeftPosition instead of cameraRightPosition.
        Coroutine levelRoutine = StartCoroutine(SwitchLevelIE(showLevel, hideLevel, newState == ViewState.Credits));

        while (timer < uiAnimDuration)
        {
            // Positions are set before the timer advances, so the first frame shows t = 0; the
            // call after the loop lands exactly on the curve's end.
            UpdateUIPositions(toRight, timer);

            timer += Time.deltaTime;
            yield return null;
        }

        UpdateUIPositions(toRight, uiAnimDuration);

        // SetParent keeps world position, so the old view stays off-screen and the new view stays
        // centred after leaving the holders.
        if (currentView)
            currentView.SetParent(rightHolder.parent);

        if (newView)
            newView.SetParent(leftHolder.parent);

        // Updated before the camera routine ends, while animActive stays true until it has
        // finished.
        currentState = newState;

        yield return levelRoutine;

        animActive = false;

        yield return null;
    }

    private void ChangeBackgroundGradient(ViewState newState)
    {
        // The Level, Credits and Language targets leave the background as it is; Main and Settings
        // change it only when coming from the states tested below.
        switch (newState)
        {
            case ViewState.Main:
                MapController.Instance.UpdateScrollRectState(true, false);
                if (currentState == ViewState.Map || currentState == ViewState.SettingsTutorial)
                {
                    BackgroundController.Instance.StartManualColorChangeFromCurrent(uiAnimDuration, 
                        SettingsManager.Instance.mainScreenBackgroundColor.color1,
                        SettingsManager.Instance.mainScreenBackgroundColor.color2);
                }
                break;

            case ViewState.Map:
                if (currentState == ViewState.Main || currentState == ViewState.MainTutorial)
                {
                    // The callback passed here sets a different scroll state once the map color
                    // change is done.
                    MapController.Instance.UpdateScrollRectState(true, false);
                    BackgroundController.Instance.StartManualColorChangeForMap(uiAnimDuration, 
                        () => MapController.Instance.UpdateScrollRectState(false, false));
                }
                else
                {
                    MapController.Instance.UpdateScrollRectState(false, false);
                }
                break;

            case ViewState.MainTutorial:
            case ViewState.SettingsTutorial:
                BackgroundController.Instance.StartManualColorChangeFromCurrent(uiAnimDuration, 
                    SettingsManager.Instance.backgroundColors[2].color1, SettingsManager.Instance.backgroundColors[2].color2);
                break;

            case ViewState.Settings:
                if (currentState == ViewState.SettingsTutorial)
                {
                    BackgroundController.Instance.StartManualColorChangeFromCurrent(uiAnimDuration, 
                        SettingsManager.Instance.mainScreenBackgroundColor.color1, SettingsManager.Instance.mainScreenBackgroundColor.color2);
                }
                break;
        }
    }

    /// <summary>
    /// Call only from GoTo method
    /// </summary>
    private void UpdateUIPositions(bool toRight, float timer)
    {
        // LerpUnclamped lets curve values outside 0 to 1 overshoot the end positions.
        leftHolder.anchoredPosition = Vector2.LerpUnclamped(
            (toRight) ? Vector2.zero : leftPosition,
            (toRight) ? leftPosition : Vector2.zero,
            (toRight) ? SettingsManager.Instance.uiAnimCurve.Evaluate(timer / uiAnimDuration) : SettingsManager.Instance.uiAnimCurve.Evaluate(timer / uiAnimDuration));

        rightHolder.anchoredPosition = Vector2.LerpUnclamped(
            (toRight) ? rightPosition : Vector2.zero,
            (toRight) ? Vector2.zero : rightPosition,
            (toRight) ? SettingsManager.Instance.uiAnimCurve.Evaluate(timer / uiAnimDuration) : SettingsManager.Instance.uiAnimCurve.Evaluate(timer / uiAnimDuration));
    }

    /// <summary>
    /// Call only from GoTo method
    /// </summary>
    private IEnumerator SwitchLevelIE(bool showLevel, bool hideLevel, bool reverse)
    {
        // With neither the old nor the new state a level state, the camera does not move.
        if (!showLevel && !hideLevel)
            yield break;

        float timer = 0.0f;
        while (timer < levelAnimDuration)
        {
            UpdateLevelPositions(showLevel, hideLevel, reverse, timer);

            timer += Time.deltaTime;
            yield return null;
        }

        UpdateLevelPositions(showLevel, hideLevel, reverse, levelAnimDuration);
    }

    /// <summary>
    /// Call only from SwitchLevelIE method
    /// </summary>
    private void UpdateLevelPositions(bool showLevel, bool hideLevel, bool reverse, float timer)
    {
        // When both flags are set, showing wins and the camera ends at the origin.
        if (showLevel)
        {
            levelCamera.transform.localPosition = Vector3.LerpUnclamped(
                (reverse) ? cameraLeftPosition : cameraRightPosition,
                Vector3.zero,
                SettingsManager.Instance.levelAnimCurve.Evaluate(timer / levelAnimDuration)
            );
        }
        else if (hideLevel)
        {
            levelCamera.transform.localPosition = Vector3.LerpUnclamped(
                Vector3.zero,
                (reverse) ? cameraLeftPosition : cameraRightPosition,
                SettingsManager.Instance.levelAnimCurve.Evaluate(timer / levelAnimDuration)
            );
        }
    }

    private static bool IsLevelState(ViewState newState)
    {
        return newState == ViewState.Level || newState == ViewState.MainTutorial || newState == ViewState.SettingsTutorial;
    }

    /// <summary>
    /// MainTutorial, like any state with no case here, maps to null; GoToIE checks for it.
    /// </summary>
    private RectTransform getViewFromState(ViewState state)
    { 
        switch (state)
        {
            case ViewState.Main:
                return mainView;

            case ViewState.Settings:
                return settingsView;

            case ViewState.Map:
                return mapView;

            case ViewState.Level:
                return levelView;

            case ViewState.SettingsTutorial:
                return tutorialView;

            case ViewState.Credits:
                return creditsView;

            case ViewState.Language:
                return languageView;

        }

        return null;
    }
}
