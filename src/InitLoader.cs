/*
 * Shows the splash screen while scene 1 loads in the background, clicking the demo planes in turn,
 * and switches scenes once loading and saved data are ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitLoader : MonoBehaviour
{
    /// <summary>
    /// True only for the first frame of loading.
    /// </summary>
    public static bool active;
    public Plane[] PlanesToClick;
    public Animation                       faderIn;
    public GameObject                      faderOut;

    void Start()
    {
        active = true;
        StartCoroutine(Loading());
    }

    IEnumerator Loading()
    {
        var loadingStartTime = Time.time;

        yield return null;

        active = false;

        var loadLevel = SceneManager.LoadSceneAsync(1);
        // With activation held back, Unity stops reporting progress at 0.9, which is why the check
        // below uses 0.89.
        loadLevel.allowSceneActivation = false;

        yield return null;

        faderIn.enabled = true;

        // A 1-based index that wraps; with three planes it clicks 1, 2, 3, 1 and so on.
        int counter = 1;
        yield return new WaitForSeconds(1f);
        while (true)
        {
            var timeElapsed = Mathf.Abs(loadingStartTime - Time.time);
            // Once 10 s have passed, each loop forces the player prefs to load until the data is
            // ready.
            if (timeElapsed >= 10f)
            {
                PlayerPrefsExt.LoadPlayerPrefsForce();
            }

            // The switch also waits at least 2 s so the splash screen is shown; the fade-out gets
            // 0.35 s before activation.
            if (loadLevel.progress >= 0.89f && timeElapsed >= 2f && IsDataLoaded())
            {
                faderOut.SetActive(true);
                yield return new WaitForSeconds(0.35f);
                loadLevel.allowSceneActivation = true;
                break;
            }

            PlanesToClick[counter - 1].OnClick(false, false, false);

            yield return new WaitForSeconds(1f);

            counter++;
            if (counter == PlanesToClick.Length + 1)
            {
                counter = 1;
            }

            yield return null;
        }
    }

    bool IsDataLoaded()
    {
        return PlayerPrefsExt.DataLoaded;
    }
}
