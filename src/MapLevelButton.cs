/*
 * Each button shows one level's saved state, read from PlayerPrefsExt under levelId as a
 * LevelButtonState number, by choosing which images are visible. Awake promotes the linked
 * buttons, and the next chapter's first level, from Locked to Available once this level is
 * Completed or Perfect. Init runs at Start and on each LevelLoader.onMap, playing a delayed Unlock
 * animation when a button has just left Locked. A click loads the level through LevelLoader with
 * Awake as the finish callback, so finishing reruns the unlock pass. The static loadingLevel and
 * idlePlaying flags are shared by all buttons: one load and one idle animation at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class MapLevelButton : MonoBehaviour
{
    /// <summary>
    /// Zero-based index into planeColors; "3_05" gives 2.
    /// </summary>
    private int chapterId
    {
        get
        {
            return LevelLoader.GetChapterId(this.levelId) - 1;
        }
    }

    private void Awake()
    {
        // body's start position is restored in OnLeveLoaded; the original parents are kept for
        // OnAnimEnd.
        this.body = this.bgImage.rectTransform.parent as RectTransform;
        this.bodyInitAnchoredPosition = this.body.anchoredPosition;
        this.bgImageParent = this.bgImage.transform.parent;
        this.borderImageParent = this.borderImage.transform.parent;
        this.perfectIndicatorParent = this.perfectIndicator.transform.parent;
        this.levelNumberTextParent = this.levelNumberText.transform.parent;
        this.dirtImageParent = this.dirtImage.transform.parent;
        this.bodyTransform = base.transform.GetChild(0);
        // Awake also runs as the level-finish callback, so this unlock pass repeats after each
        // finished level.
        LevelButtonState levelButtonState = (LevelButtonState)PlayerPrefsExt.GetInt(this.levelId);
        if (levelButtonState == LevelButtonState.Completed || levelButtonState == LevelButtonState.Perfect)
        {
            for (int i = 0; i < this.levelButtonsToUnlock.Length; i++)
            {
                if (!(this.levelButtonsToUnlock[i] == null))
                {
                    string unlockId = this.levelButtonsToUnlock[i].levelId;
                    // Only Locked is promoted, so Completed or Perfect progress is never lowered.
                    if (PlayerPrefsExt.GetInt(unlockId) == (int)LevelButtonState.Locked)
                    {
                        PlayerPrefsExt.SetInt(unlockId, (int)LevelButtonState.Available);
                    }
                }
            }
            if (this.levelId.Contains("_10"))
            {
                // Example: "3_10" gives chapter 4, so "4_01" is opened, but only if it already has
                // a saved value. Chapter 6 gives 7 and returns, since MapController opens the
                // bonus chapter.
                int nextChapter = int.Parse(this.levelId[0].ToString());
                nextChapter++;
                if (nextChapter == 7)
                {
                    return;
                }
                string firstLevelId = nextChapter.ToString() + "_01";
                if (PlayerPrefsExt.HasKey(firstLevelId) && PlayerPrefsExt.GetInt(firstLevelId) == (int)LevelButtonState.Locked)
                {
                    PlayerPrefsExt.SetInt(firstLevelId, (int)LevelButtonState.Available);
                }
            }
        }
    }

    private void Start()
    {
        this.StartIdle();
        this.Init(false);
        // Unsubscribed in OnDestroy.
        LevelLoader.onMap += this.Init;
    }

    private void OnDestroy()
    {
        LevelLoader.onMap -= this.Init;
        // The map goes with its buttons, so an idle wait cut short here can't keep the flag set.
        MapLevelButton.idlePlaying = false;
    }

    private void Init(bool anim)
    {
        LevelButtonState buttonState = this.GetButtonState();
        this.InitColors();
        for (int i = 0; i < this.stickImagesToShow.Length; i++)
        {
            // Stick images show for every state except Locked.
            this.stickImagesToShow[i].enabled = (buttonState != LevelButtonState.Locked);
        }
        switch (buttonState)
        {
            case LevelButtonState.Locked:
                this.SetLocked();
                break;
            case LevelButtonState.Available:
                this.SetAvailable();
                break;
            case LevelButtonState.Completed:
                this.SetCompleted();
                break;
            case LevelButtonState.Perfect:
                this.SetPerfect();
                break;
        }
        // currentState starts as Locked, so the first Init records the state without animating, as
        // anim is false there. Later, a button that became Available plays Unlock after 1.65 s for
        // "_01" levels and 1 s otherwise; during the tutorial every button qualifies.
        if ((this.currentState == LevelButtonState.Locked && buttonState == LevelButtonState.Available) || LevelLoader.Instance.tutorialActive)
        {
            if (anim)
            {
                float unlockDelay = (!this.levelId.Contains("_01")) ? 1f : 1.65f;
                base.Invoke("PlayUnlock", unlockDelay);
            }
        }
        this.currentState = buttonState;
    }

    private void PlayUnlock()
    {
        this.animator.SetTrigger("Unlock");
    }

    /// <summary>
    /// Moves the five visual parts under the first child, keeping world positions, so they animate
    /// with it; OnAnimEnd must follow to restore the cached parents.
    /// </summary>
    public void OnAnimStart()
    {
        this.bgImage.transform.SetParent(this.bodyTransform, true);
        this.borderImage.transform.SetParent(this.bodyTransform, true);
        this.perfectIndicator.transform.SetParent(this.bodyTransform, true);
        this.levelNumberText.transform.SetParent(this.bodyTransform, true);
        this.dirtImage.transform.SetParent(this.bodyTransform, true);
    }

    public void OnAnimEnd()
    {
        this.bgImage.transform.SetParent(this.bgImageParent, true);
        this.borderImage.transform.SetParent(this.borderImageParent, true);
        this.perfectIndicator.transform.SetParent(this.perfectIndicatorParent, true);
        this.levelNumberText.transform.SetParent(this.levelNumberTextParent, true);
        this.dirtImage.transform.SetParent(this.dirtImageParent, true);
    }

    private void StartIdle()
    {
        base.StartCoroutine(this.TriggerIdle());
    }

    /// <summary>
    /// Every 0.5–1 s each button has a 1-in-5 chance to play Idle, but only while it is shown, not
    /// culled, no level is loading and no other button is idling; the shared flag is held for 2.1
    /// s.
    /// </summary>
    private IEnumerator TriggerIdle()
    {
        while (true)
        {
            if (UnityEngine.Random.Range(0, 5) == 0 && this.bgImage.enabled && !this.bgImage.canvasRenderer.cull && !MapLevelButton.loadingLevel && !MapLevelButton.idlePlaying)
            {
                MapLevelButton.idlePlaying = true;
                this.animator.SetTrigger("Idle");
                yield return new WaitForSeconds(2.1f);
                MapLevelButton.idlePlaying = false;
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        }
    }

    private void InitColors()
    {
        this.baseCircleImage.color = SettingsManager.Instance.baseCircleLockedColor;
        this.borderImage.color = SettingsManager.Instance.borderColor;
        this.dirtAdditive._Alpha = SettingsManager.Instance.dirtFadingValue;
        this.shadowImage.color = SettingsManager.Instance.shadowColor;
        this.levelNumberText.color = SettingsManager.Instance.levelNumberTextColor;
    }

    /// <summary>
    /// A locked button does nothing, and the static loadingLevel flag ignores clicks on any button
    /// until OnLeveLoaded clears it.
    /// </summary>
    public void OnClick()
    {
        if (this.GetButtonState() == LevelButtonState.Locked)
        {
            return;
        }
        if (MapLevelButton.loadingLevel)
        {
            return;
        }
        MapLevelButton.loadingLevel = true;
        base.StartCoroutine(this.LoadLevel());
    }

    /// <summary>
    /// Builds the level first, then waits until at least 0.35 s have passed since the click before
    /// switching to the Level view.
    /// </summary>
    private IEnumerator LoadLevel()
    {
        float loadingStartTime = Time.time;
        yield return base.StartCoroutine(LevelLoader.Instance.PrepareMapLevel(this.levelId));
        while (Mathf.Abs(loadingStartTime - Time.time) < 0.35f)
        {
            yield return null;
        }
        // Awake as the finish callback recomputes unlocks from the newly saved state.
        LevelLoader.Instance.LoadLevel(this.levelId, this.Awake);
        // The flag and body position are reset half a second after the view switch starts.
        yield return new WaitForSeconds(0.5f);
        this.OnLeveLoaded();
        yield break;
    }

    private void OnLeveLoaded()
    {
        MapLevelButton.loadingLevel = false;
        this.body.anchoredPosition = this.bodyInitAnchoredPosition;
    }

    private void SetLocked()
    {
        this.baseCircleImage.enabled = true;
        this.bgImage.enabled = false;
        this.borderImage.enabled = false;
        this.dirtImage.enabled = false;
        this.levelNumberText.enabled = false;
        this.perfectIndicator.enabled = false;
        this.shadowImage.enabled = false;
    }

    private void SetAvailable()
    {
        this.baseCircleImage.enabled = false;
        this.bgImage.enabled = true;
        this.bgImage.color = SettingsManager.Instance.availableBackgroundColor;
        this.borderImage.enabled = true;
        this.dirtImage.enabled = true;
        this.levelNumberText.enabled = true;
        this.perfectIndicator.enabled = false;
        this.shadowImage.enabled = true;
    }

    private void SetCompleted()
    {
        this.baseCircleImage.enabled = false;
        this.bgImage.enabled = true;
        // A completed level uses the chapter's colour at 70% alpha; SetPerfect uses it at full
        // alpha and shows the perfect indicator in place of the number.
        Color color = SettingsManager.Instance.planeColors[this.chapterId];
        color.a = 0.7f;
        this.bgImage.color = color;
        this.borderImage.enabled = true;
        this.dirtImage.enabled = true;
        this.levelNumberText.enabled = true;
        this.perfectIndicator.enabled = false;
        this.shadowImage.enabled = true;
    }

    private void SetPerfect()
    {
        this.baseCircleImage.enabled = false;
        this.bgImage.enabled = true;
        this.bgImage.color = SettingsManager.Instance.planeColors[this.chapterId];
        this.borderImage.enabled = true;
        this.dirtImage.enabled = true;
        this.levelNumberText.enabled = false;
        this.perfectIndicator.enabled = true;
        this.perfectIndicator.color = SettingsManager.Instance.perfectIndicatorColor;
        this.shadowImage.enabled = true;
    }

    /// <summary>
    /// A saved value outside 0–3 matches no case in Init's switch and leaves only the colours set
    /// by InitColors.
    /// </summary>
    private LevelButtonState GetButtonState()
    {
        return (LevelButtonState)PlayerPrefsExt.GetInt(this.levelId);
    }

    public Image baseCircleImage;

    public Image bgImage;

    public Image borderImage;

    public Image dirtImage;

    public _2dxFX_Additive dirtAdditive;

    public Image perfectIndicator;

    public Image shadowImage;

    public Text levelNumberText;

    public Animator animator;

    public string levelId;

    public MapLevelButton[] levelButtonsToUnlock;

    public Image[] stickImagesToShow;

    private RectTransform body;

    private Vector2 bodyInitAnchoredPosition;

    private Transform bgImageParent;

    private Transform borderImageParent;

    private Transform perfectIndicatorParent;

    private Transform levelNumberTextParent;

    private Transform dirtImageParent;

    private Transform bodyTransform;

    /// <summary>
    /// Shared by every button, so only one level load runs at a time.
    /// </summary>
    private static bool loadingLevel;

    /// <summary>
    /// The state from the previous Init, compared to detect a fresh unlock.
    /// </summary>
    private MapLevelButton.LevelButtonState currentState;

    private static bool idlePlaying = false;

    /// <summary>
    /// Stored as its numeric value: Locked 0, Available 1, Completed 2, Perfect 3.
    /// </summary>
    public enum LevelButtonState
    {
        Locked,
        Available,
        Completed,
        Perfect,
        // LevelButton's names for the saved values 0 and 1.
        Start = Locked,
        Incompleted = Available
    }
}
