/*
 * Loads scene 1 in the background one frame after start and lets it activate only after another
 * half second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreInitSceneLoader : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        StartCoroutine(Loading());
    }

    IEnumerator Loading()
    {
        yield return null;
        AsyncOperation asyncLoadLevel = SceneManager.LoadSceneAsync(1);
        // Holding activation keeps the current scene showing while scene 1 loads.
        asyncLoadLevel.allowSceneActivation = false;
        yield return new WaitForSeconds(0.5f);
        asyncLoadLevel.allowSceneActivation = true;
    }
}
