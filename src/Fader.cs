/*
 * Fades a SpriteRenderer's alpha in fixed steps, one step per frame, using coroutines on this
 * object. FadeOut, which starts in Awake, lowers alpha by 0.01 a frame, taking about 100 frames
 * from opaque. FadeIn raises alpha by 0.05 a frame, taking about 20 frames, and then calls its
 * callback.
 */
using System.Collections;
using UnityEngine;

public class Fader : MonoBehaviour
{
    public SpriteRenderer renderer;

    public static Fader Instance;

    void Awake()
    {
        renderer.gameObject.SetActive(true);
        Instance = this;
        FadeOut();
    }
    public void FadeOut()
    {
        StartCoroutine(Fade(false));
    }

    public void FadeIn(Callback callback)
    {
        StartCoroutine(Fade(true, callback));
    }

    IEnumerator Fade(bool fadeIn, Callback callback = null)
    {
        if (fadeIn)
        {
            while (renderer.color.a < 1)
            {
                renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, renderer.color.a + 0.05f);

                yield return null;
            }

            // Runs once, after alpha reaches 1 or more.
            callback();
        }
        else
        {
            while (renderer.color.a > 0)
            {
                renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, renderer.color.a - 0.01f);

                yield return null;
            }
        }
    }
}
