/*
 * Runs one puzzle level. On start it sets up the step indicator, the undo control and the back and
 * reload handlers, and schedules either a tutorial popup or the objective hint. It also shrinks
 * the figure when its planes span too wide. Each counted step goes through UpdateScore, which
 * moves the indicator toward perfectScore, and Undo pops the last clicked plane and replays its
 * click. LevelFinished stores Completed or Perfect in player prefs and reports analytics. After a
 * delay, GoToMap returns to the map or shows the final credits once. An optional forced tutorial
 * highlights a fixed sequence of planes one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FigureController : MonoBehaviour
{
	public int perfectScore;
	public string objectiveGOName;
    public string hintTextTerm;
	[HideInInspector]
	public bool finished = false;
	/// <summary>
	/// Starts as an empty delegate, so GoToMap can invoke it even when nothing has subscribed.
	/// </summary>
	public static Action<string> onLevelFinish = delegate (string a) { };

	//ForcedTutorial
	public bool isForcedTutorial = false;
	public ForcedTutorialData forcedTutorialData;

	[Serializable]
	public class ForcedTutorialData
	{
		public Plane[] planesToClick;
        int counter;

		/// <summary>
		/// Returns the plane at the current step; it throws if planesToClick is empty.
		/// </summary>
		public Plane GetPlaneToClick()
		{
			return planesToClick[counter];
		}

		public void OnPlaneClicked()
		{
			GetPlaneToClick().StopIdleHighlight();
			// At the last plane the counter stops advancing, so later clicks only clear its
			// highlight and no further plane is highlighted.
			if (counter == planesToClick.Length - 1)
			{
				return;
			}
			counter ++;
			GetPlaneToClick().StartIdleHighlight();
		}

		public void PlaneReplaceIfForced(Plane _plane, Plane replace)
		{
			// Replaces every occurrence, not just the first, so a plane listed at several steps is
			// swapped at each of them.
			for (int i = 0; i < planesToClick.Length; i++)
			{
				if (planesToClick[i] == _plane)
				{
					planesToClick[i] = replace;
				}
			}
		}
	}

    [HideInInspector]
    public List<Plane> planes = new List<Plane> ();
    [HideInInspector]
    public bool isInTutorialPopup = false;

    /// <summary>
    /// Accumulated in Update and reported to analytics truncated to whole seconds.
    /// </summary>
    float seconds;
    int _currentScore;


    [HideInInspector]
    public Stack<Plane> lastClickedPlanesStack = new Stack<Plane> ();

    GameObject circleOkGameObject;

    void Awake()
    {
        if (AnalyticsController.Instance != null)
        {
            AnalyticsController.Instance.LevelStarted(LevelLoader.LevelId);
        }

        // Only an empty list is rebuilt, so an assigned list of planes is kept as it is.
        if (planes.Count == 0)
        {
            planes = GetComponentsInChildren<Plane>().ToList();
        }
    }

	void Start()
	{
		// In trailer mode, none of the level UI, tutorial or sizing set-up runs.
		if (TrailerPlaneSequencer.isActive) {
			return;
		}

	    if (isForcedTutorial && forcedTutorialData != null && forcedTutorialData.planesToClick.Length > 0)
	      forcedTutorialData.planesToClick[0].StartIdleHighlight();

	    if (!isInTutorialPopup)
	    {
	        if (Indicator.Instance != null)
	        {
	            // Chapters count from 1, so chapter 1 takes planeColors[0].
	            Indicator.Instance.Init(perfectScore, SettingsManager.Instance.planeColors[LevelLoader.LevelChapter - 1]);
	        }

	        if (UndoCounterIndicator.Instance != null)
	        {
	            UndoCounterIndicator.Instance.Init(Undo, UndoCanBeUsed, SettingsManager.Instance.planeColors[LevelLoader.LevelChapter - 1]);
	        }

	        LevelView.onMapButton = OnMapButton;
	        LevelView.onReloadButton = OnReloadButton;

			if (LevelLoader.Instance != null && !LevelLoader.Instance.tutorialActive && !LevelLoader.Instance.tutorialActiveFromSettings)
			{
				// The predicate disables the back action once the level is finished; in tutorials
				// no back action is registered at all.
				BackButton.Add(OnMapButton, () => {return !finished;});
			}
	    }

	    if (CanShowTutorialPopup())
	    {
	        // The first level of a chapter waits 1 s before its popup, other levels wait 0.5 s;
	        // the objective hint is only scheduled when no popup will show.
	        Invoke("ShowTutorialPopup", ChapterFirstLevel() ? 1f : 0.5f);
	    }
	    else if (!string.IsNullOrEmpty(objectiveGOName))
	    {
	        Invoke("ShowHintObjective", 0.8f);
	    }

		ValidateSize();
	}

	void ValidateSize()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}

		float maxX = float.NegativeInfinity;
		float minX = float.PositiveInfinity;
		// Resets the parent to 1.02 first, so the measurement and the result do not build on an
		// earlier shrink.
		transform.parent.localScale = Vector3.one * 1.02f;
		for (var i = 0; i < planes.Count; i++)
		{
			// Viewport x runs from 0 at the left edge to 1 at the right edge, so the planes' span
			// is measured as a fraction of screen width.
			Vector3 pos = camera.WorldToViewportPoint(planes[i].transform.position);
			float posX = pos.x;
			if (posX > maxX)
			{
				maxX = posX;
			}
			if (posX < minX)
			{
				minX = posX;
			}
		}

		float delta = maxX - minX;
		if (delta > 0.8f)
		{
			// Shrinks by the excess over 0.8; for example, a span of 0.9 gives 1.02 - 0.1 = 0.92.
			transform.parent.localScale = Vector3.one * (1.02f - (delta - 0.8f));
		}
	}

	void OnDestroy()
	{
		StopAllCoroutines();
		CancelInvoke();
		// A level swapped out by Reload takes its back action with it.
		BackButton.Remove(OnMapButton);

		// Re-evaluates the popup condition at destroy time, so this unsubscribe happens only if
		// the condition still holds.
		if (CanShowTutorialPopup())
		{
			TutorialPopupController.onPopupHidden -= OnTutorialPopupHidden;
		}
	}

	void OnMapButton()
	{
		if (!finished)
		{
			BackButton.Remove(OnMapButton);
			LevelLoader.Instance.GoToMap();
		}
	}

	void OnReloadButton()
	{
		if (!finished)
		{
			LevelLoader.Instance.Reload();
		}
	}

	void ShowTutorialPopup()
	{
		// A chapter's first level uses chapter-numbered popup and term keys (chapter 3 gives
		// "PopupTutorial_03"); other levels use the level id and hintTextTerm.
		TutorialPopupController.Instance.Show(ChapterFirstLevel() ? "PopupTutorial_0" + LevelLoader.LevelChapter : LevelLoader.LevelId, ChapterFirstLevel() ? "Tutorial_Popup_Chapter_" + LevelLoader.LevelChapter : hintTextTerm);
		TutorialPopupController.onPopupHidden += OnTutorialPopupHidden;
	}

	bool CanShowTutorialPopup()
	{
		// Because && binds tighter than ||, the popup shows either when the tutorial is active
		// with a hint term, or on a chapter's first level other than 1_01 and 7_01 that is not
		// being reloaded and not yet completed. In both cases no tutorial popup may already be
		// open.
		return (LevelLoader.Instance != null && LevelLoader.Instance.tutorialActive && !string.IsNullOrEmpty(hintTextTerm) ||
				!string.IsNullOrEmpty(LevelLoader.LevelId) && !LevelLoader.LevelId.Contains("1_01")
				&& !LevelLoader.LevelId.Contains("7_01") && ChapterFirstLevel() && !LevelLoader.Instance.reloading && !isLevelCompleted()) && !isInTutorialPopup;
	}

	bool isLevelCompleted()
	{
		var state = (MapLevelButton.LevelButtonState)PlayerPrefsExt.GetInt(LevelLoader.LevelId);
        return state == MapLevelButton.LevelButtonState.Completed || state == MapLevelButton.LevelButtonState.Perfect;
	}

    static bool ChapterFirstLevel()
    {
        // True for any id containing "_01", such as "3_01".
        return LevelLoader.LevelId.Contains("_01");
    }

    void OnTutorialPopupHidden()
    {
        // The popup hides once, so the subscription ends here, before the level can be completed.
        TutorialPopupController.onPopupHidden -= OnTutorialPopupHidden;
        // this != null uses Unity's destroyed-object check, so no Invoke is scheduled on a level
        // that has already been torn down.
        if (!string.IsNullOrEmpty(objectiveGOName) && this != null)
        {
            Invoke("ShowHintObjective", 0.3f);
        }
    }

    void ShowHintObjective()
    {
		if (!string.IsNullOrEmpty(objectiveGOName))
	    {
			GameObject objectiveOb = LevelLoader.Instance.GetHintObjective(objectiveGOName);
	        var objective = Instantiate(objectiveOb);
	        objective.transform.SetParent(transform);
	        // Parents the objective first, so the position and scale that follow are relative to
	        // the figure.
	        objective.transform.localPosition = Vector3.up * SettingsManager.Instance.objectiveHeight;
	        objective.transform.localScale *= SettingsManager.Instance.objectiveScaleCoff;

	        // Searches only direct children; if several names contain "circleok", the last one is
	        // kept. It stays hidden until LevelFinished shows it.
	        foreach (Transform child in objective.transform)
	        {
	            if (child.name.Contains("circleok"))
	            {
	                circleOkGameObject = child.gameObject;
	                circleOkGameObject.SetActive(false);
	            }
	        }
	    }

    }

	public void UpdateScore(bool win)
	{
		// Counts every call, but the indicator only changes while the score is at or below
		// perfectScore. Reaching perfectScore plays Perfect on a win and Fail otherwise.
		_currentScore ++;
		if (Indicator.Instance != null && !isInTutorialPopup && _currentScore <= perfectScore)
		{
			Indicator.Instance.UpdateText(_currentScore);
			if (_currentScore == perfectScore)
			{
				if (win)
				{
					Indicator.Instance.PlayPerfect();
				}
				else
				{
					Indicator.Instance.PlayFail();
				}
			}
			else 
			{
				Indicator.Instance.PlayUpdate();
			}
		}
	}

	public void LevelFinished()
	{
        // Without an indicator, in trailer mode or inside the tutorial popup, nothing is recorded
        // and no return to the map is scheduled.
        if (Indicator.Instance == null)
        {
            return;
        }

		if (TrailerPlaneSequencer.isActive) {
			return;
		}

		if (isInTutorialPopup)   
		{
			return;
		}

        var levelId = LevelLoader.LevelId;
        var liStatusNow = (MapLevelButton.LevelButtonState)PlayerPrefsExt.GetInt(levelId);
        // Finishing in perfectScore steps or fewer counts as Perfect; for example, 7 steps with
        // perfectScore 7 is Perfect and 8 is Completed.
        var liStatusNew = _currentScore <= perfectScore ? MapLevelButton.LevelButtonState.Perfect : MapLevelButton.LevelButtonState.Completed;

		if(liStatusNew == MapLevelButton.LevelButtonState.Completed)
		{
            SoundController.Instance.PlayLevelComplete();
        }
		else if(liStatusNew == MapLevelButton.LevelButtonState.Perfect)
		{
            SoundController.Instance.PlayLevelPerfect();
        }

		// A stored Perfect is never overwritten, so replaying a level cannot lower its status. The
		// write is only flushed outside tutorials.
		if (liStatusNow != MapLevelButton.LevelButtonState.Perfect)
		{
            PlayerPrefsExt.SetInt(levelId, (int)liStatusNew);
			if (LevelLoader.Instance != null && !LevelLoader.Instance.tutorialActive && !LevelLoader.Instance.tutorialActiveFromSettings)
			{
			    PlayerPrefsExt.Save();
            }
		}

        // add level finished analytics
        if (AnalyticsController.Instance != null)
        {
            AnalyticsController.Instance.LevelFinished(LevelLoader.LevelId, (int)seconds, _currentScore <= perfectScore ? 1 : 0);
        }

        // With the circle-ok marker, it is shown and the return comes after 1 s; otherwise after
        // 2.5 s.
        if (circleOkGameObject != null)
        {
            circleOkGameObject.SetActive(true);
            Invoke("GoToMap", 1f);
        }
        else
        {
            Invoke("GoToMap", 2.5f);
        }
	}

    void GoToMap()
    {
        onLevelFinish(LevelLoader.LevelId);

        // The "Credits" key makes the credits show once: after 6_10 when not every level is
        // perfect, or after 7_01.
        if (!PlayerPrefsExt.HasKey("Credits") && ((LevelLoader.LevelId == "6_10" && !MapController.Instance.AllPerfect()) || LevelLoader.LevelId == "7_01"))
        {
            PlayerPrefsExt.SetInt("Credits", 1);
            PlayerPrefsExt.Save();
            LevelLoader.Instance.ShowFinalCredits();
        }
        else
        {
            LevelLoader.Instance.GoToMap(true);
        }

        BackButton.Remove(OnMapButton);
    }

	void Undo()
    {
        if (UndoCanBeUsed())
        {
            // Lowers the score by two before replaying the popped plane's click, and removes that
            // plane so repeated undos walk back through earlier clicks.
            _currentScore -= 2;
            lastClickedPlanesStack.Pop().OnClick(false, true, true);
        }
    }

	bool UndoCanBeUsed()
	{
		return lastClickedPlanesStack.Count > 0 && lastClickedPlanesStack.Peek() != null && !finished;
	}

	void Update()
	{
		seconds += Time.deltaTime;
		
		// Backspace is the keyboard shortcut for the same undo as the indicator's button.
		bool back = Input.GetKeyDown(KeyCode.Backspace);

		if (back)
		{
			Undo();
		}
	}
}
