/*
 * Every second, without end, plays one randomly chosen tree animation. The int Random.Range
 * excludes Length, so every picked index is valid.
 */
using System.Collections;
using UnityEngine;

public class ChapterTreesController : MonoBehaviour
{
    public Animation[] treeAnimations;

    void Start()
    {
        StartCoroutine(Loop());
    }

    IEnumerator Loop()
    {
        WaitForSeconds waitForAnim = new WaitForSeconds(1f);

        while (true)
        {
            treeAnimations[Random.Range(0, treeAnimations.Length)].Play();

            yield return waitForAnim;
        }
    }
}
