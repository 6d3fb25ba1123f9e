/*
 * Runs one tile of a grid puzzle: tapping it flips its own on/off state and that of the tiles one
 * GAP_UNIT (285 local units on x or z) away. The tile's type picks which neighbours flip, chains
 * on through Chain tiles, mirrors across all Twin tiles and unlocks Blocked ones. All tiles under
 * one FigureController share its plane list, finished flag and undo stack. A press previews the
 * affected tiles with highlights, and a completed tap runs OnClick, which flips tiles through
 * SwitchState and then ends the level once every tile is off and unblocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// ExecuteInEditMode makes Start run in the editor as well, which is why Start checks
/// Application.isPlaying before touching settings or animations.
/// </summary>
[ExecuteInEditMode]
public class Plane : MonoBehaviour
{
    public PlaneType type;
    public bool state;

    public SpriteRenderer leftSprite;
    public SpriteRenderer rightSprite;
    public SpriteRenderer topSprite;
    public SpriteRenderer topDirtSprite;

    public SpriteRenderer topIndicatorSprite;

    /// <summary>
    /// Each entry gets its _Alpha set to the settings' dirt fade value in InitPlane.
    /// </summary>
    public _2dxFX_Additive[] dirtFXAdditive;

    public MultipleSpriteRenderer highlightBorder;
    public SpriteRenderer highlightBg;


    public Animator animator;

    public bool isHintObjective;

    public bool initHighlight;

    /// <summary>
    /// Colour shown while state is true; picked once in InitPlane from the chapter palette and
    /// reused by UpdateState.
    /// </summary>
    Color enabledColor;

    /// <summary>
    /// FormerlySerializedAs lets data saved under the name figureController still load into this
    /// field.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("figureController")]
    FigureController _figureController;

    public List<Plane> Planes
    {
        get { return figureController.planes; }
    }

    /// <summary>
    /// Found lazily on this object or a parent and cached; if none exists it stays null and is
    /// searched again on each access.
    /// </summary>
    public FigureController figureController
    {
        get
        {
            if ( _figureController == null )
            {
                _figureController = GetComponentInParent<FigureController>();
            }

            return _figureController;
        }
        set { _figureController = value; }
    }

    /// <summary>
    /// Proxy for the controller's flag, so every tile of the figure reads and writes one shared
    /// finished state.
    /// </summary>
    bool finished
    {
        get { return figureController.finished; }
        set { figureController.finished = value; }
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Sets starting colours: on tiles take the chapter colour and off tiles the disabled colour.
    /// Blocked tiles always end with the blocked colour because that check runs last. Highlights
    /// start hidden.
    /// </summary>
    private void InitPlane()
    {
        if ( type == PlaneType.Blocked )
        {
            _blocked = true;
        }

        if ( figureController != null && figureController.isInTutorialPopup )
        {
            enabledColor = SettingsManager.Instance.planeColors[0];
        }
        else
        {
            // Chapters count from 1, so chapter 1 takes planeColors[0]; the tutorial popup always
            // uses the first colour.
            enabledColor = SettingsManager.Instance.planeColors[LevelLoader.LevelChapter - 1];
        }

        if ( state )
        {
            SetColor(enabledColor);
        }
        else if ( !_blocked )
        {
            SetColor(SettingsManager.Instance.planeDisabledColor);
        }

        if ( _blocked )
        {
            SetColor(SettingsManager.Instance.planeBlockedColor);
        }

        if ( topIndicatorSprite != null )
        {
            topIndicatorSprite.color = SettingsManager.Instance.planeBlockedColor;
        }


        for ( int c = 0; c < dirtFXAdditive.Length; c++ )
        {
            dirtFXAdditive[c]._Alpha = SettingsManager.Instance.planeDirtFade;
        }

        highlightBorder.Enabled = highlightBg.enabled = false;
    }

    /// <summary>
    /// The idle loop is started only through the delayed StartingAnimation path; when
    /// InitLoader.active is true the tile goes straight to its Up/Down animation instead.
    /// </summary>
    private void Start()
    {
        if ( Application.isPlaying )
        {
            InitPlane();
            if ( InitLoader.active == true )
            {
                StartAnimation();
            }
            else
            {
                // A random 0.6 to 0.8 s delay staggers the entry animation across tiles.
                Invoke("StartingAnimation", Random.Range(0.6f, 0.8f));
            }

            if ( initHighlight )
            {
                ShowHighlight(0.1f);
            }
        }
    }

    /// <summary>
    /// Handle of the running idle-highlight loop, kept so StopIdleHighlight can stop exactly that
    /// coroutine.
    /// </summary>
    IEnumerator idleHighlightIE;

    internal void StartIdleHighlight()
    {
        // Stopping any earlier loop first keeps two loops from fighting over the same alpha.
        StopIdleHighlight();
        idleHighlightIE = StartIdleHighlightIE();
        StartCoroutine(idleHighlightIE);
    }

    /// <summary>
    /// Stopping the loop leaves a fade it already started running, unless a later
    /// Show/HideHighlight replaces it.
    /// </summary>
    internal void StopIdleHighlight()
    {
        if ( idleHighlightIE != null )
            StopCoroutine(idleHighlightIE);
    }

    /// <summary>
    /// Fades the highlight out and in over 0.5 s each, forever; yielding on the returned Coroutine
    /// makes each fade finish before the next starts.
    /// </summary>
    IEnumerator StartIdleHighlightIE()
    {
        while ( true )
        {
            yield return HideHighlight(0.5f);
            yield return ShowHighlight(0.5f);
        }
    }

    private void StartingAnimation()
    {
        animator.SetTrigger(state ? "enabled_start" : "disabled_start");
        Invoke("StartIdle", 1f);
    }

    private void StartIdle()
    {
        StartCoroutine(TriggerIdle());
    }

    /// <summary>
    /// Every 1 to 5 s (integer Random.Range excludes the upper bound) there is a 1 in 20 chance, 0
    /// out of 0..19, of an idle twitch, skipped while the tile is handled this step or blocked.
    /// </summary>
    private IEnumerator TriggerIdle()
    {
        while ( true )
        {
            if ( Random.Range(0, 20) == 0 && !_updated && !_blocked )
            {
                ForcePlayIdleAnimation();
            }

            yield return new WaitForSeconds(Random.Range(1, 6));
        }
    }

    void ForcePlayIdleAnimation()
    {
        animator.SetTrigger(state ? "idle1" : "idle2");
    }

    /// <summary>
    /// Set only by OnMouseUpAsButton and cleared on every press, so OnMouseUp can tell a completed
    /// tap from a press released elsewhere.
    /// </summary>
    bool upAsButtonTriggered = false;

    /// <summary>
    /// Ignored once the level is finished, on a locked tile, or on a tile the forced tutorial is
    /// not pointing at. Otherwise it highlights the tiles this tap would change; collecting them
    /// marks tiles _updated, which HideAllHighlights clears later.
    /// </summary>
    public void OnMouseDown()
    {
        upAsButtonTriggered = false;

        if ( finished )
        {
            return;
        }

        if ( type == PlaneType.Blocked && _blocked )
        {
            return;
        }

        if ( figureController.isForcedTutorial && !IsThisPlaneForced() )
        {
            return;
        }

        animator.SetTrigger("press");

        StopIdleHighlight();

        if ( IsValidForStateChange(true) )
        {
            var planesToAffect = new List<Plane>();
            GetPlanesForCurrentStep(planesToAffect);

            foreach ( var planeToAffect in planesToAffect )
            {
                planeToAffect.ShowHighlight(0);
            }
        }
    }

    /// <summary>
    /// Without a completed tap the preview is undone here; in the forced tutorial the target tile
    /// keeps its highlight and resumes pulsing.
    /// </summary>
    private void OnMouseUp()
    {
        if ( !upAsButtonTriggered )
        {
            ForcePlayIdleAnimation();
            HideAllHighlights(true);
        }

        if ( !finished && figureController.isForcedTutorial && IsThisPlaneForced() )
        {
            StartIdleHighlight();
        }
    }

    /// <summary>
    /// Clears every tile's _updated mark left by the preview and fades highlights out; on mouse up
    /// the forced tutorial's target stays highlighted.
    /// </summary>
    private void HideAllHighlights(bool mouseUp = false)
    {
        foreach ( var currentPlane in Planes )
        {
            currentPlane._updated = false;

            if ( mouseUp && figureController.isForcedTutorial && currentPlane.IsThisPlaneForced() )
            {
                continue;
            }

            currentPlane.HideHighlight(SettingsManager.Instance.planeHighlightAnimDuration);
        }
    }

    public void OnMouseUpAsButton()
    {
        upAsButtonTriggered = true;

        // In the forced tutorial only the target tile's tap counts; any other just replays its
        // idle animation.
        if ( figureController.isForcedTutorial && !IsThisPlaneForced() )
        {
            ForcePlayIdleAnimation();
            return;
        }

        // Must run before OnClick: the preview left this tile _updated, which would make its own
        // SwitchState refuse the flip.
        HideAllHighlights();

        if ( !finished )
        {
            OnClick();
        }

        // The tutorial is told after the click, even if the level was already finished.
        if ( figureController.isForcedTutorial && IsThisPlaneForced() )
        {
            figureController.forcedTutorialData.OnPlaneClicked();
        }
    }

    bool IsThisPlaneForced()
    {
        if ( figureController.isForcedTutorial && this == figureController.forcedTutorialData.GetPlaneToClick() )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// _updated marks a tile handled in the current step; _blocked a Blocked tile still locked;
    /// clicked a tile whose OnClick is flipping its neighbours, so any SwitchState reaching it then
    /// is refused.
    /// </summary>
    bool _updated, _blocked, clicked;

    /// <summary>
    /// Builds the preview list along the same neighbour pattern OnClick uses, without changing
    /// state. Marking this tile first stops Chain recursion from revisiting it; the list ends with
    /// this tile and may hold a tile twice (Twins), which only re-runs its highlight.
    /// </summary>
    private void GetPlanesForCurrentStep(List<Plane> resultPlanes)
    {
        if ( _updated )
        {
            return;
        }

        _updated = true;

        // Grid coordinates come from local x and z. E.g. a tile at (570, 0) looks for (855, 0),
        // (285, 0), (570, 285) and (570, -285).
        var pos = new Vector2(transform.localPosition.x, transform.localPosition.z);

        const int GAP_UNIT = 285;

        if ( type == PlaneType.DirectionalHorizontal )
        {
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(GAP_UNIT, 0)));
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(-GAP_UNIT, 0)));
        }
        else if ( type == PlaneType.DirectionalVertical )
        {
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(0, GAP_UNIT)));
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(0, -GAP_UNIT)));
        }
        else
        {
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(GAP_UNIT, 0)));
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(-GAP_UNIT, 0)));
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(0, GAP_UNIT)));
            AddPlaneToArrayIfValid(resultPlanes, GetPlane(pos + new Vector2(0, -GAP_UNIT)));
        }

        if ( type == PlaneType.Twin )
        {
            foreach ( var plane in Planes )
            {
                if ( plane.type == PlaneType.Twin )
                {
                    resultPlanes.Add(plane);
                }
            }
        }

        resultPlanes.Add(this);
    }

    /// <summary>
    /// A neighbour joins only if a neighbour may switch it; a Chain neighbour adds its own
    /// neighbours recursively and a Twin neighbour brings in every Twin tile.
    /// </summary>
    private void AddPlaneToArrayIfValid(List<Plane> _planes, Plane _plane)
    {
        if ( _plane != null && _plane.IsValidForStateChange() )
        {
            _planes.Add(_plane);

            if ( _plane.type == PlaneType.Chain )
            {
                _plane.GetPlanesForCurrentStep(_planes);
            }


            if ( _plane.type == PlaneType.Twin )
            {
                foreach ( var plane in Planes )
                {
                    if ( plane.type == PlaneType.Twin )
                    {
                        _planes.Add(plane);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared guard for preview and real flips: refuses tiles already handled this step or
    /// mid-OnClick. TapOnly tiles change only when tapped directly, and a locked Blocked tile
    /// cannot be tapped but can be unlocked by a neighbour.
    /// </summary>
    public bool IsValidForStateChange(bool click = false)
    {
        if ( _updated )
        {
            return false;
        }

        if ( clicked )
        {
            return false;
        }

        if ( !click && type == PlaneType.TapOnly )
        {
            return false;
        }

        if ( click && type == PlaneType.Blocked && _blocked )
        {
            return false;
        }

        return true;
    }

    void SwapColor(Color from, Color to)
    {
        if ( swapColorIE != null )
        {
            StopCoroutine(swapColorIE);
        }

        swapColorIE = SwapColorIE(from, to);
        StartCoroutine(swapColorIE);
    }

    IEnumerator swapColorIE;

    /// <summary>
    /// Fades the three face sprites over 0.25 s through a two-stop gradient, then writes the end
    /// colour so it is exact whatever the last frame's timer was.
    /// </summary>
    IEnumerator SwapColorIE(Color from, Color to)
    {
        float dur = 0.25f;
        float timer = 0;

        var g = Helper.GetGradient(new Color[] {from, to});

        while ( timer < dur )
        {
            timer += Time.deltaTime;
            SetColor(g.Evaluate(timer / dur));
            yield return null;
        }

        SetColor(g.Evaluate(1));
    }

    /// <summary>
    /// Returns the Coroutine so callers like the idle loop can wait for the fade; a new fade stops
    /// the previous one.
    /// </summary>
    public Coroutine ShowHighlight(float duration)
    {
        StopHighlightIE();
        _highlightIE = HighlightIE(true, duration);
        return StartCoroutine(_highlightIE);
    }

    public Coroutine HideHighlight(float duration)
    {
        StopHighlightIE();
        _highlightIE = HighlightIE(false, duration);
        return StartCoroutine(_highlightIE);
    }

    void StopHighlightIE()
    {
        if ( _highlightIE != null )
        {
            StopCoroutine(_highlightIE);
        }
    }

    IEnumerator _highlightIE;

    /// <summary>
    /// Fades from the current alpha, so an interrupted fade continues smoothly: show targets border
    /// 1 and background 0.5, hide targets 0 and then disables the renderers. With duration 0 the
    /// loop is skipped and end values apply at once.
    /// </summary>
    IEnumerator HighlightIE(bool show, float duration)
    {
        {
            highlightBorder.Enabled = highlightBg.enabled = true;

            float bgFrom = highlightBg.color.a;
            float bgTo = show ? 0.5f : 0;
            float borderFrom = highlightBorder.Color.a;
            float borderTo = show ? 1 : 0;

            var border = highlightBorder.Color;
            border.a = borderFrom;
            var bg = highlightBg.color;
            bg.a = bgFrom;

            float timer = 0;

            while ( timer < duration )
            {
                // Each frame writes the value computed on the previous frame before stepping, so
                // the first frame shows the start alpha.
                highlightBorder.Color = border;
                highlightBg.color = bg;
                border.a = Mathf.Lerp(borderFrom, borderTo, timer / duration);
                bg.a = Mathf.Lerp(bgFrom, bgTo, timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }

            border.a = borderTo;
            bg.a = bgTo;

            highlightBorder.Color = border;
            highlightBg.color = bg;


            if ( !show )
            {
                highlightBorder.Enabled = highlightBg.enabled = false;
            }

            yield return null;
        }
    }

    /// <summary>
    /// chain marks a call from a Chain tile's SwitchState, undo a replay from the undo stack; only
    /// plain taps are pushed. The tap sound plays even when a locked tile then ignores the tap.
    /// </summary>
    public void OnClick(bool chain = false, bool undo = false, bool sound = true)
    {
        if ( SoundController.Instance != null && sound && !figureController.isInTutorialPopup )
        {
            SoundController.Instance.PlayTap();
        }

        if ( type == PlaneType.Blocked && _blocked )
        {
            return;
        }

        if ( !chain && !undo )
        {
            figureController.lastClickedPlanesStack.Push(this);
        }

        // The tile flips itself first, animating at once, and clicked stays true while its
        // neighbours flip so no path leads back to it.
        SwitchState(true, false, false, undo);
        clicked = true;

        var pos = new Vector2(transform.localPosition.x, transform.localPosition.z);

        const int GAP_UNIT = 285;

        if ( type == PlaneType.DirectionalHorizontal )
        {
            SwitchPlaneState(GetPlane(pos + new Vector2(GAP_UNIT, 0)), undo);
            SwitchPlaneState(GetPlane(pos + new Vector2(-GAP_UNIT, 0)), undo);
        }
        else if ( type == PlaneType.DirectionalVertical )
        {
            SwitchPlaneState(GetPlane(pos + new Vector2(0, GAP_UNIT)), undo);
            SwitchPlaneState(GetPlane(pos + new Vector2(0, -GAP_UNIT)), undo);
        }
        else
        {
            SwitchPlaneState(GetPlane(pos + new Vector2(GAP_UNIT, 0)), undo);
            SwitchPlaneState(GetPlane(pos + new Vector2(-GAP_UNIT, 0)), undo);
            SwitchPlaneState(GetPlane(pos + new Vector2(0, GAP_UNIT)), undo);
            SwitchPlaneState(GetPlane(pos + new Vector2(0, -GAP_UNIT)), undo);
        }

        // Only the outermost call settles the step: it clears every _updated mark so the next tap
        // can flip tiles again, and the level counts as finished only when no tile is on or still
        // locked. Undo replays settle too.
        if ( !chain )
        {
            finished = true;

            foreach ( var currentPlane in Planes )
            {
                currentPlane._updated = false;

                if ( currentPlane.state || currentPlane._blocked )
                {
                    finished = false;
                }
            }

            figureController.UpdateScore(finished);

            if ( finished )
            {
                foreach ( var currentPlane in Planes )
                {
                    currentPlane.FinishAnimationTrigger();
                }

                figureController.LevelFinished();
            }
        }

        clicked = false;
    }

    void FinishAnimationTrigger()
    {
        // A random 0.5 to 1.1 s delay staggers the finish animation across tiles.
        Invoke("FinishAnimation", 0.5f + Random.Range(0.0f, 0.6f));
    }

    void FinishAnimation()
    {
        if ( !figureController.isInTutorialPopup )
        {
            GetComponent<Animator>().Play("finish");
        }
    }

    private void SwitchPlaneState(Plane plane, bool undo)
    {
        // GetPlane returns null past the grid edge, so missing neighbours are skipped.
        if ( plane != null )
        {
            plane.SwitchState(false, false, false, undo);
        }
    }

    /// <summary>
    /// A locked Blocked tile is only unlocked, not flipped. An unlocked one counts flips; undo
    /// counts down and relocks at zero. E.g. a neighbour unlocks it, a second tap flips it (count
    /// 1), one undo flips back (count 0), the next undo relocks it.
    /// </summary>
    void SwitchState(bool click = false, bool forceState = false, bool stateValue = false, bool undo = false)
    {
        if ( !IsValidForStateChange(click) )
        {
            return;
        }

        if ( type == PlaneType.Blocked )
        {
            if ( _blocked )
            {
                _blocked = false;
                UpdateState();
                return;
            }

            if ( undo )
            {
                if ( clickskAfterBeingUnblocked > 0 )
                {
                    clickskAfterBeingUnblocked--;
                }
                else
                {
                    _blocked = true;
                    UpdateState();
                    return;
                }
            }
            else
            {
                clickskAfterBeingUnblocked++;
            }
        }

        _updated = true;

        state = forceState ? stateValue : !state;

        if ( click )
        {
            StartAnimation();
        }
        else
        {
            // Tiles flipped by a neighbour start animating 0.28 s after the tapped one.
            Invoke("StartAnimation", 0.28f);
        }

        if ( type == PlaneType.Chain && !click )
        {
            // A chain tile flipped by a neighbour acts as if tapped. It doesn't record the move or
            // check for completion. An undo stays an undo down the chain.
            OnClick(true, undo);
        }

        if ( type == PlaneType.Twin )
        {
            // Other Twins not yet handled this step are set to this tile's new state rather than
            // toggled, so all Twins end equal.
            foreach ( var plane in Planes )
            {
                if ( plane.type == PlaneType.Twin )
                {
                    plane.SwitchState(false, true, state);
                }
            }
        }
    }

    /// <summary>
    /// Resetting the press and opposite triggers keeps a stale trigger from playing after this one;
    /// the colour fade follows.
    /// </summary>
    void StartAnimation()
    {
        animator.ResetTrigger("press");
        animator.ResetTrigger(!state ? "Up" : "Down");
        animator.SetTrigger(state ? "Up" : "Down");
        UpdateState();
    }

    public void UpdateState()
    {
        var color = state ? enabledColor : SettingsManager.Instance.planeDisabledColor;

        if ( type == PlaneType.Blocked && _blocked )
        {
            color = SettingsManager.Instance.planeBlockedColor;
        }

        // Fades from what the left sprite shows now, so a change in the middle of another fade
        // starts from the visible colour.
        SwapColor(leftSprite.color, color);
    }

    void SetColor(Color color)
    {
        rightSprite.color = topSprite.color = leftSprite.color = color;
    }

    #region GetPlane

    /// <summary>
    /// Scans the figure's tiles, skipping this one, for local x and z within 0.1 of the position;
    /// returns null in a gap or past the edge.
    /// </summary>
    Plane GetPlane(Vector2 position)
    {
        foreach ( var plane in Planes )
        {
            if ( plane == this )
            {
                continue;
            }

            if ( System.Math.Abs(plane.transform.localPosition.x - position.x) < 0.1f )
            {
                if ( System.Math.Abs(plane.transform.localPosition.z - position.y) < 0.1f )
                {
                    return plane;
                }
            }
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Toggles and colours several sprites as one; the getters read the first sprite, so sprites
    /// needs at least one entry.
    /// </summary>
    [System.Serializable]
    public class MultipleSpriteRenderer
    {
        public SpriteRenderer[] sprites;

        [HideInInspector]
        public bool Enabled
        {
            get { return sprites[0].enabled; }
            set
            {
                for ( int i = 0; i < sprites.Length; i++ )
                {
                    sprites[i].enabled = value;
                }
            }
        }

        [HideInInspector]
        public Color Color
        {
            get { return sprites[0].color; }
            set
            {
                for ( int i = 0; i < sprites.Length; i++ )
                {
                    sprites[i].color = value;
                }
            }
        }
    }

    /// <summary>
    /// Flips made since this Blocked tile was unlocked; SwitchState's undo path counts it down and
    /// relocks at zero.
    /// </summary>
    int clickskAfterBeingUnblocked;
}
