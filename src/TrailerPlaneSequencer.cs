using System;
using System.Collections;
using System.Collections.Generic;
using static Settings;
using UnityEngine;

/// <summary>
/// Level entries are played in array order. The first entry must have a prefab, and every entry
/// after it needs one too, because each gets reparented.
/// </summary>
public class TrailerPlaneSequencer : MonoBehaviour
{
    // Animator used to perform the "reload" animation between levels.
    public Animator holderAnimator;
    // Each entry defines a level object, its planes, and the chapter id
    // used to look up the background gradient.
    public Level[] levels;
    // Delay (seconds) between successive plane launches.
    public float delayBetweenPlanes;
    // Interval (seconds) between level transitions.
    public float delayBetweenLevels = 1f;

	// set to true while the sequencer is running
	public static bool isActive;

    /// <summary>
    /// Sets the sequencer as active and starts the main coroutine.
    /// </summary>
    void Start()
    {
		// isActive is static, so it is shared by every instance.
		isActive = true;
        StartCoroutine(StartSequence());
    }

    /// <summary>
    /// Coroutine that sets up the first level, then for each level destroys the
    /// previous level, launches its planes one by one (with a delay), and
    /// transitions to the next level with a background colour change.
    /// </summary>
    IEnumerator StartSequence()
    {
        // Waiting one frame lets the Start methods of other objects run first, so singletons such
        // as BackgroundController.Instance are available.
        yield return null;

        // Convenience wait object for level transitions.
        WaitForSeconds waitLevel = new WaitForSeconds(delayBetweenLevels);

        // The currently displayed level and the one being prepared.
        GameObject currentLevel = null;
        // Levels are scene objects that are activated and moved under this object, and each is
        // destroyed once the following level has finished.
        GameObject nextLevel = levels[0].levelPrefab;

        // Activate the first level and attach it to this object.
        LevelLoader.LevelId = levels[0].chapterId;
        nextLevel.SetActive(true);
        nextLevel.transform.SetParent(transform);
        nextLevel.transform.localPosition = Vector3.zero;

        // Pause the background controller until the sequence ends.
        BackgroundController.Instance.isActive = false;

        // Pre-compute a background gradient for each level chapter.
        for (int i = 0; i < levels.Length; i++)
        {
            LevelLoader.LevelId = levels[i].chapterId;
            // LevelChapter is read after LevelId is set, so each level's chapter picks its own
            // entry; the minus one means chapters are counted from 1, and chapter 1 maps to
            // backgroundColors[0].
            BackgroundGradient bgCol = SettingsManager.Instance.backgroundColors[LevelLoader.LevelChapter - 1];
            levels[i].gradient = Helper.GetGradient(new Color[] { bgCol.color1, bgCol.color2 });
        }

        // Apply the initial background gradient.
        BackgroundController.Instance.SetFXColors(levels[0].gradient.Evaluate(0f), levels[0].gradient.Evaluate(1f));

        // Wait for the first transition delay.
        yield return waitLevel;

        // Loop through all levels.
        for (int i = 0; i < levels.Length; i++)
        {
            // Destroy the previous level (if any) to clean up previous level models.
            Destroy(currentLevel);

            // Update the current level reference.
            currentLevel = nextLevel;
            currentLevel.name = "Level";

            LevelLoader.LevelId = levels[i].chapterId;

            // Wait object for plane launches.
            WaitForSeconds waitPlane = new WaitForSeconds(delayBetweenPlanes);

            // Launch each plane in the current level with a delay.
            for (int j = 0; j < levels[i].planes.Length; j++)
            {
                // Both the press and the release are sent, with a 0.1 second hold in between, so
                // each plane reacts as if tapped.
                levels[i].planes[j].OnMouseDown();
                yield return new WaitForSeconds(0.1f);
                levels[i].planes[j].OnMouseUpAsButton();
                yield return waitPlane;
            }

            // Exit if this is the last level (no need for further setup).
            if (i == levels.Length - 1) { yield break; }

            // Prepare the next level: set as child and rename.
            nextLevel = levels[i + 1].levelPrefab;
            nextLevel.transform.SetParent(transform);
            // It is renamed "Level" once it becomes current, so the outgoing and incoming levels
            // never share a name at the same time.
            nextLevel.name = "Level_1";

            // Wait one frame before activating the next level.
            yield return null;

            // Set LevelLoader.LevelId for the upcoming level so that background gradient
            // evaluates correctly.
            LevelLoader.LevelId = levels[i + 1].chapterId;
            // LevelId is set on the line above, so the new level's objects read the upcoming
            // chapter when they become active.
            nextLevel.SetActive(true);

            // reset holder animator
            holderAnimator.Rebind();
            // play the reload animation
            holderAnimator.Play("Reload");

            // Create temporary gradients that blend the previous and next level gradients.
            // This gives a smooth background colour transition while waiting.
            Gradient tempTopGradient = Helper.GetGradient(new Color[] {
                levels[i].gradient.Evaluate(0.0f),
                levels[i + 1].gradient.Evaluate(0.0f)
            });
            // Index 0 of each level gradient is the top colour and index 1 the bottom, so each
            // blend runs from the old level's colour to the new one.
            Gradient tempBotGradient = Helper.GetGradient(new Color[] {
                levels[i].gradient.Evaluate(1.0f),
                levels[i + 1].gradient.Evaluate(1.0f)
            });
            // The blend lasts 1 second, no matter what delayBetweenLevels is set to.
            BackgroundController.Instance.StartManualColorChange(1.0f, tempTopGradient, tempBotGradient, null);

            // Wait for the next level transition.
            yield return waitLevel;
        }
    }

	[Serializable]
	public class Level
	{
		// Object containing the 3D model for the level and its planes.
		public GameObject levelPrefab;
		// Chapter id used to fetch the background gradient.
		public string chapterId;
		// Plane components launched for this level.
		public Plane[] planes;

		// Internal gradient for this level chapter; filled at runtime.
		[HideInInspector]
		public Gradient gradient;
	}
}
