/*
 * Drives a four-color gradient effect and a dark overlay image behind the map. Normally the map
 * ScrollRect's vertical position, clamped to 0..1, picks colors from topGradient, botGradient and
 * mapDarkImageGradient. UpdateMapGradient rebuilds those three gradients from per-chapter colors.
 * The StartManualColorChange methods instead animate colors over a set duration in a coroutine.
 * While one runs, manualColorChange blocks scroll-driven updates, and starting a new one stops the
 * previous one.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundController : MonoBehaviour
{
    public static BackgroundController Instance;

    public _2dxFX_4Gradients gradFX;
    public ScrollRect mapScrollRect;
    public Image mapDarkImage;

    public Gradient topGradient;
    public Gradient botGradient;
    public Gradient mapDarkImageGradient;

    public bool isActive = true;

    /// <summary>
    /// Starts true, so scroll events are ignored until the first manual animation finishes.
    /// </summary>
    private bool manualColorChange = true;

    public float DeltaScrollValue
    {
        get
        {
            // Elastic overscroll can push the position outside 0..1, so it is clamped before any
            // gradient lookup.
            return Mathf.Clamp01(mapScrollRect.verticalNormalizedPosition);
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (mapScrollRect)
        {
            mapScrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
        }

        InitGradient();
    }

    public void StartManualColorChangeForMap(float animDuration, Action onComplete = null)
    {
        // Animates to the colors the map shows at the current scroll position, so scroll-driven
        // coloring can take over from where the animation ends.
        StartManualColorChangeFromCurrent(animDuration,
                                          topGradient.Evaluate(DeltaScrollValue),
                                          botGradient.Evaluate(DeltaScrollValue),
                                          mapDarkImageGradient.Evaluate(DeltaScrollValue),
                                          onComplete);
    }

    public void StartManualColorChangeFromCurrent(float duration, Color to1, Color to2, Action onComplete = null)
    {
        StartManualColorChangeFromCurrent(duration, to1, to2, Color.clear, onComplete);
    }


    public void StartManualColorChangeFromCurrent(float duration, Color to1, Color to2, Color darkTo, Action onComplete = null)
    {
        // Each gradient is built from two colors, current to target; top reads _Color1 and bottom
        // reads _Color3, because SetFXColors keeps 1 equal to 2 and 3 equal to 4.
        Gradient from1 = Helper.GetGradient(new[] { gradFX._Color1, to1 });
        Gradient from2 = Helper.GetGradient(new[] { gradFX._Color3, to2 });
        Gradient fromDark = Helper.GetGradient(new[] { mapDarkImage.color, darkTo });

        StartManualColorChange(duration, from1, from2, fromDark, onComplete);
    }

    public void StartManualColorChange(float animDuration, Gradient topGradient, Gradient botGradient, Action onComplete = null)
    {
        // A stopped animation never calls its onComplete, and manualColorChange stays true until
        // the new animation ends.
        StopAllCoroutines();
        // Without a dark gradient the overlay fades to transparent.
        StartCoroutine(ManualGradientColorChange(animDuration, topGradient, botGradient, Helper.GetGradient(new[] { mapDarkImage.color, Color.clear }), onComplete));
    }

    public void StartManualColorChange(float animDuration, Gradient topGradient, Gradient botGradient, Gradient darkGradient, Action onComplete = null)
    {
        StopAllCoroutines();
        StartCoroutine(ManualGradientColorChange(animDuration, topGradient, botGradient, darkGradient, onComplete));
    }

    IEnumerator ManualGradientColorChange(float animDuration, Gradient topGradient, Gradient botGradient, Gradient darkGradient, Action onComplete)
    {
        manualColorChange = true;

        float timer = 0;
        // The last frame evaluates at t = 1 or just past it; if animDuration is 0 or less, the
        // loop is skipped and onComplete fires at once.
        while (timer < animDuration)
        {
            timer += Time.deltaTime;

            mapDarkImage.color = darkGradient.Evaluate(timer / animDuration);
            SetFXColors(topGradient.Evaluate(timer / animDuration), botGradient.Evaluate(timer / animDuration));
            yield return null;
        }

        manualColorChange = false;

        if (onComplete != null) onComplete();
    }

    void InitGradient()
    {
        // Start shows the main screen colors with a clear overlay, whatever the scroll position.
        SetFXColors(SettingsManager.Instance.mainScreenBackgroundColor.color1, SettingsManager.Instance.mainScreenBackgroundColor.color2);
        mapDarkImage.color = Color.clear;
    }

    public void UpdateMapGradient(int chaptersCount, int chaptersOpened)
    {
        Color[] tempColors1 = new Color[chaptersCount];
        Color[] tempColors2 = new Color[chaptersCount];
        Color[] tempColorsDarkImage = new Color[chaptersCount];
        
        // Fills the arrays in reverse chapter order: with chaptersCount 3, i=0 takes chapter 2's
        // colors and i=2 takes chapter 0's. backgroundColors needs at least chaptersCount entries.
        for (int j = chaptersCount - 1, i = 0; j >= 0; j--, i++)
        {
            tempColors1[i] = SettingsManager.Instance.backgroundColors[j].color1;
            tempColors2[i] = SettingsManager.Instance.backgroundColors[j].color2;

            tempColorsDarkImage[i] = Color.black;
            // The first chaptersCount - chaptersOpened entries, which hold the highest chapter
            // indices, get a dark overlay. For example, with 5 chapters and 2 opened, j=4,3,2 get
            // alphas 0.78, 0.71 and 0.64, while j=1 and j=0 stay clear.
            tempColorsDarkImage[i].a = i < chaptersCount - chaptersOpened ? 0.5f + j * 0.07f : 0;
        }

        topGradient = Helper.GetGradient(tempColors1);
        botGradient = Helper.GetGradient(tempColors2);
        mapDarkImageGradient = Helper.GetGradient(tempColorsDarkImage);

        // Applies the new gradients at once, at the current scroll position.
        ChangeBGColor();
    }


    void OnDestroy()
    {
        if (mapScrollRect)
        {
            mapScrollRect.onValueChanged.RemoveListener(OnScrollRectValueChange);
        }
    }

    void OnScrollRectValueChange(Vector2 arg0)
    {
        // Ignored while a manual animation runs or while isActive is false.
        if (manualColorChange || !isActive)
            return;

        ChangeBGColor();
    }

    public void ChangeBGColor()
    {
        mapDarkImage.color = mapDarkImageGradient.Evaluate(DeltaScrollValue);
        SetFXColors(topGradient.Evaluate(DeltaScrollValue), botGradient.Evaluate(DeltaScrollValue));
    }

    public void SetFXColors(Color color1, Color color2)
    {
        // _Color1 and _Color2 take color1 and _Color3 and _Color4 take color2; UpdateColor pushes
        // the new values to the effect.
        gradFX._Color1 = gradFX._Color2 = color1;
        gradFX._Color3 = gradFX._Color4 = color2;
        gradFX.UpdateColor();
    }
}
