/*
 * Runs a popup that plays a level by itself, clicking the planes listed in its forcedTutorialData
 * in a loop, and closes on any key once one full pass has run. Show copies the matching tile,
 * makes the texts transparent and fires the Show trigger. The show-end animation event fades in
 * the hint and starts Loop, which loads the level through LevelLoader, clicks its planes with
 * timed highlights, then undoes them from lastClickedPlanesStack and repeats. Hide fades the texts
 * and whitens the overlay, and after 0.25 s clears the level and fires the Hide trigger. The
 * hide-end event turns off the blocker and, 0.1 s later, calls onPopupHidden and deactivates the
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class TutorialPopupController : MonoBehaviour
{
    public static TutorialPopupController Instance;
    /// <summary>
    /// Starts as an empty delegate, so calling it with no subscribers does not throw.
    /// </summary>
    public static Action onPopupHidden = () => { };
    /// <summary>
    /// True from Show until OnHideAnimEndInvoke runs.
    /// </summary>
    public static bool active = false;

    public Animator animator;
    public float planeDelay;
    public float onLevelStartDelay;
    public float onLevelFinishDelay;
    public SpriteRenderer overlaySpriteRenderer;

    public Transform levelHolder;

    public Localize hitTextLocalize;
    public TextMesh tapTextMesh;
    public GameObject canvasBlocker;

    public TextMesh hintTextMesh;
    public Transform tilesHolder;
    public GameObject[] tilesGameObjects;

    private string lvlID;
    private float hideTimer;
    /// <summary>
    /// Set only after the first full pass of Loop, so a key press cannot close the popup before the
    /// demo has played once.
    /// </summary>
    private bool canBeHidden = false;

    private Color transparentWhiteColor = new Color(1, 1, 1, 0);

    private void Awake()
    {
        Instance = this;
        // Starts hidden; Show reactivates the object.
        gameObject.SetActive(false);
    }

    public void Show(string levelId, string hintMessageTerm)
    {
        CleanTileHolder();
        // Only the first prefab whose name contains levelId is copied, and none if nothing
        // matches; for example, levelId "1" also matches a name containing "12" if that one comes
        // first in the array.
        for (int i = 0; i < tilesGameObjects.Length; i++)
        {
            if (tilesGameObjects[i].name.Contains(levelId))
            {
                CreateTile(tilesGameObjects[i]);
                break;
            }
        }

        hitTextLocalize.Term = hintMessageTerm;
        // Both texts start fully transparent; ShowText fades each in later.
        tapTextMesh.color = transparentWhiteColor;
        hintTextMesh.color = transparentWhiteColor;
        animator.enabled = true;

        canBeHidden = false;
        hideTimer = 0;

        // Stops a Loop or fade left running from an earlier showing before the popup restarts.
        StopAllCoroutines();
        gameObject.SetActive(true);
        canvasBlocker.SetActive(true);

        lvlID = levelId;
        animator.SetTrigger("Show");
        active = true;
    }

    private void CleanTileHolder()
    {
        // DestroyImmediate lowers childCount at once; a deferred Destroy would leave the count
        // unchanged and keep the loop spinning.
        while (tilesHolder.childCount > 0)
            DestroyImmediate(tilesHolder.GetChild(0).gameObject);
    }

    private void CreateTile(GameObject obj)
    {
        if (obj == null)
            return;

        // The copy is made first and parented afterwards, so scale and position are reset to sit
        // at the holder's origin.
        Transform t = Instantiate(obj).transform;
        t.SetParent(tilesHolder);
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;
    }

    public void Hide()
    {
        // Stops the demo loop, then runs three 0.25 s fades in parallel; StartHideAnim fires at
        // the same 0.25 s mark, when the overlay is already white and covers the level it removes.
        StopAllCoroutines();
        StartCoroutine(HideText(tapTextMesh));
        StartCoroutine(HideText(hintTextMesh));
        StartCoroutine(BlinkOn());
            
        Invoke("StartHideAnim", 0.25f);
    }

    private void StartHideAnim()
    {
        ClearLevelHolder();
        animator.SetTrigger("Hide");
    }

    /// <summary>
    /// Animation event
    /// </summary>
    private void OnShowAnimEnd()
    {
        StartCoroutine(ShowText(hintTextMesh));
        // StartLoop clears levelHolder before building a fresh level.
        StartLoop();
    }

    /// <summary>
    /// Animation event
    /// </summary>
    private void OnHideAnimEnd()
    {
        canvasBlocker.SetActive(false);
        // The blocker goes off at once; the callback and deactivation wait 0.1 s.
        Invoke("OnHideAnimEndInvoke", 0.1f);
    }

    private void OnHideAnimEndInvoke()
    {
        // Subscribers run while active is still true.
        onPopupHidden();
        active = false;
        animator.enabled = false;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        hideTimer += Time.deltaTime;

        if (canBeHidden && Input.anyKey)
        {
            // Cleared before Hide, so a key held across several frames triggers only one Hide.
            canBeHidden = false;
            Hide();
        }
    }

    private void ClearLevelHolder()
    {
        while (levelHolder.childCount > 0)
            DestroyImmediate(levelHolder.GetChild(0).gameObject);
    }

    private void StartLoop()
    {
        ClearLevelHolder();
        StartCoroutine(Loop());
    }

    private IEnumerator Loop()
    {
        FigureController level = null;
        // CreateLevel hands the created FigureController out through this callback; the while
        // below keeps waiting until the callback has set level.
        yield return StartCoroutine(CreateLevel((FigureController createdLevel) => { level = createdLevel; }));
        while (level == null)
        {
            yield return null;
        }

        // CreateLevel left the overlay white, so this fade reveals the level.
        yield return StartCoroutine(BlinkOff());

        while (true)
        {
            yield return new WaitForSeconds(onLevelStartDelay);

            // Each plane gets a tap: wait planeDelay, highlight, press 0.5 s later, release 0.25 s
            // after that. With 3 planes and a planeDelay of 0.5, one pass of clicks takes 3 × 1.25
            // = 3.75 s plus the start and finish delays.
            foreach (Plane plane in level.forcedTutorialData.planesToClick)
            {
                yield return new WaitForSeconds(planeDelay);

                plane.ShowHighlight(0.1f);
                yield return new WaitForSeconds(0.5f);
                plane.OnMouseDown();

                yield return new WaitForSeconds(0.25f);
                plane.OnMouseUpAsButton();
            }

            yield return new WaitForSeconds(onLevelFinishDelay);

            // Only the first pass shows the tap text and allows hiding.
            if (!canBeHidden)
            {
                canBeHidden = true;
                StartCoroutine(ShowText(tapTextMesh));
            }

            // The overlay turns white before the undo, so the reset is not seen. Popping the stack
            // undoes the latest click first, with chain and sound off.
            yield return StartCoroutine(BlinkOn());
            while (level.lastClickedPlanesStack.Count > 0)
            {
                level.lastClickedPlanesStack.Pop().OnClick(
                    chain: false,
                    undo: true,
                    sound: false
                );
            }

            yield return new WaitForSeconds(0.5f);

            yield return StartCoroutine(BlinkOff());

            yield return null;
        }
    }

    private IEnumerator CreateLevel(Action<FigureController> onLevelCreated)
    {
        yield return StartCoroutine(LevelLoader.Instance.GetLevelPrefab(lvlID, (GameObject levelPrefab) => {
            GameObject level = Instantiate(levelPrefab);
            level.name = "Level";
            level.transform.SetParent(levelHolder);
            level.transform.localPosition = Vector3.zero;
            level.transform.localScale = Vector3.one;
            level.transform.localRotation = Quaternion.identity;

            // Collects renderers under the whole popup, including the new level, and moves them
            // all to the sorting layer of the SpriteRenderer on this object, which must be
            // present.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            int sortingLayerID = GetComponent<SpriteRenderer>().sortingLayerID;
            for (int i = 0; i < renderers.Length; i++)
                renderers[i].sortingLayerID = sortingLayerID;

            FigureController figure = level.GetComponent<FigureController>();
            figure.isForcedTutorial = false;
            figure.objectiveGOName = string.Empty;

            figure.isInTutorialPopup = true;
            // Keeps the level covered until Loop's BlinkOff.
            this.overlaySpriteRenderer.color = Color.white;

            onLevelCreated(figure);
        }, false));
    }

    private IEnumerator BlinkOff()
    {
        // Like the three fades below, this one blends from the current color, so a fade that was
        // cut off carries on from where it stopped; Color.Lerp clamps timer / duration at 1.
        float duration = 0.25f;
        float timer = 0.0f;

        var startColor = overlaySpriteRenderer.color;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            this.overlaySpriteRenderer.color = Color.Lerp(startColor, transparentWhiteColor, timer / duration);

            yield return null;
        }

        this.overlaySpriteRenderer.color = transparentWhiteColor;

        yield return null;
    }

    private IEnumerator BlinkOn()
    {
        float duration = 0.25f;
        float timer = 0.0f;

        var startColor = overlaySpriteRenderer.color;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            this.overlaySpriteRenderer.color = Color.Lerp(startColor, Color.white, timer / duration);

            yield return null;
        }

        this.overlaySpriteRenderer.color = Color.white;

        yield return null;
    }

    private IEnumerator ShowText(TextMesh text)
    {
        float duration = 0.25f;
        float timer = 0.0f;

        Color startColor = text.color;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            text.color = Color.Lerp(startColor, Color.white, timer / duration);

            yield return null;
        }

        text.color = Color.white;

        yield return null;
    }

    private IEnumerator HideText(TextMesh text)
    {
        float duration = 0.25f;
        float timer = 0.0f;

        var startColor = text.color;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            text.color = Color.Lerp(startColor, transparentWhiteColor, timer / duration);

            yield return null;
        }

        text.color = transparentWhiteColor;

        yield return null;
    }
}
