/*
 * One level node on the map. It unlocks neighbouring levels from saved progress, shows the body
 * and animation that match its status, and loads the level scene when tapped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelButton : MonoBehaviour
{
    public GameObject[] levelsToUnlock;
    public string levelId;

	private bool                                        _triggered;

    /// <summary>
    /// Static, so one tap blocks every button on the map until the next map scene's Awake clears
    /// it.
    /// </summary>
    public static bool loading;
	public MeshRenderer perfectMeshRenderer;
	public MeshRenderer completedMeshRenderer;

    public void Awake()
    {
        loading = false;
        MapCameraController.active = true;

        // The first character of levelId is the chapter key, so ids must begin with a single
        // chapter digit; a button without an id has no chapter key.
        var ch = string.IsNullOrEmpty(levelId) ? string.Empty : levelId[0].ToString();
		// Read before the Start-to-Locked demotion below; only Completed and Perfect are tested
		// later, so the order does not change the result.
		var levelStatus = GetStatus ();

		if(PlayerPrefsExt.GetInt(ch) == 1 && PlayerPrefsExt.GetInt(levelId) == (int)MapLevelButton.LevelButtonState.Start)
			PlayerPrefsExt.SetInt(levelId, (int)MapLevelButton.LevelButtonState.Locked);

		if (levelStatus == (int)MapLevelButton.LevelButtonState.Completed ||
			levelStatus == (int)MapLevelButton.LevelButtonState.Perfect) //if button completed or perfect
		{
			// Every entry must carry a LevelButton. Neighbours without an id are skipped.
			for (int i = 0; i < levelsToUnlock.Length; i++) //set status for neighbour levels
			{
				GameObject btn = levelsToUnlock[i];
				string unlockLevelId = btn.GetComponent<LevelButton>().levelId;

				if (!string.IsNullOrEmpty (unlockLevelId))
				{
					var unlockLevelStatus = PlayerPrefsExt.GetInt(unlockLevelId);
					// Only Locked or Start neighbours are raised to Incompleted, so a neighbour
					// that is already played keeps its status.
					if (unlockLevelStatus == (int)MapLevelButton.LevelButtonState.Locked 
						|| unlockLevelStatus == (int)MapLevelButton.LevelButtonState.Start)
					{
						// Opening a new chapter marks the chapter key Incompleted and demotes
						// every other Start level of that chapter to Locked, so only this
						// neighbour becomes playable.
						if (PlayerPrefsExt.GetInt(unlockLevelId [0].ToString()) == (int)MapLevelButton.LevelButtonState.Locked)
						{
							PlayerPrefsExt.SetInt(unlockLevelId [0].ToString(), (int)MapLevelButton.LevelButtonState.Incompleted);

							foreach(var currlevelId in MapController.levelIds)
							{
								if (currlevelId [0] == unlockLevelId [0] && PlayerPrefsExt.GetInt(currlevelId) == (int)MapLevelButton.LevelButtonState.Start)
									PlayerPrefsExt.SetInt(currlevelId, (int)MapLevelButton.LevelButtonState.Locked);
							}
						}
						PlayerPrefsExt.SetInt(unlockLevelId, (int)MapLevelButton.LevelButtonState.Incompleted);
					}
				}
			}
		}
    }

	private void SetColor()
	{
		// Chapters count from 1; the completed body uses the chapter colour at 70% alpha.
		var color = SettingsManager.Instance.planeColors[LevelLoader.GetChapterId(levelId) - 1];
		perfectMeshRenderer.material.color = color;
		color.a = 0.7f;
		completedMeshRenderer.material.color = color;
	}

    void Start()
    {
		SetColor();

        // Shows the body for the current status.
        SwitchBody();

        // Level 1_01 starts a chain that animates every level reachable through levelsToUnlock.
        if (levelId == "1_01")
        {
            StartAnimation();
        }
    }

    void StartAnimation()
    {
        // Guards against a button reached from several neighbours animating more than once.
        if (_triggered)
        {
            return;
        }

        _triggered = true;

        var levelStatus = GetStatus();

        if (levelStatus == (int)MapLevelButton.LevelButtonState.Locked || levelStatus == (int)MapLevelButton.LevelButtonState.Incompleted
			|| levelStatus == (int)MapLevelButton.LevelButtonState.Start)
        {
            GetComponent<Animator>().Play("Incompleted");
        }
        else if (levelStatus == (int)MapLevelButton.LevelButtonState.Completed)
        {
            GetComponent<Animator>().Play("Completed");
        }
        else
        {
            GetComponent<Animator>().Play("Perfect");
        }

        if (levelsToUnlock.Length > 0)
        {
            foreach (var level in levelsToUnlock)
            {
                // Each neighbour starts 0.07 s after its source, so the animation spreads as a
                // wave; a level three links away starts 0.21 s after 1_01.
                level.GetComponent<LevelButton>().Invoke("StartAnimation", 0.07f);
            }
        }
    }

	bool mouseDown = false;

    void OnMouseDown()
    {
		mouseDown = true;
    }

    void OnMouseUpAsButton()
    {
		// A release counts only after a press on this button, which OnMouseDown records.
		if (!mouseDown)
		{
			return;
		}

		mouseDown = false;

        var levelStatus = GetStatus();

		// Locked and Start levels cannot be opened.
		if (!loading && levelStatus != (int)MapLevelButton.LevelButtonState.Locked && levelStatus != (int)MapLevelButton.LevelButtonState.Start)
        {
            if (levelStatus == (int)MapLevelButton.LevelButtonState.Incompleted)
            {
                GetComponent<Animator>().Play("IncompletedDown");
            }
			else if (levelStatus == (int)MapLevelButton.LevelButtonState.Completed)
            {
                GetComponent<Animator>().Play("CompletedDown");
            }
            else
            {
                GetComponent<Animator>().Play("PerfectDown");
            }

			loading = true;

            // Sets the level id before loading, so the level scene knows which level to build.
            LevelLoader.LevelId = levelId;
            // The 0.5 s delay lets the press animation play, then the fader runs before scene 2
            // loads.
            Invoke("Load", 0.5f);
        }
    }

	void Load()
	{     
		Fader.Instance.FadeIn(LoadLevel);
	}

	void LoadLevel()
	{
		SceneManager.LoadScene(2);
	}

	private void SwitchBody()
	{
		var levelStatus = GetStatus();
		// Child 0 is hidden first and turned back on only for Perfect or Incompleted. Child 3
		// shows Locked or Start and child 1 shows Completed; child 2 is never changed here.
		transform.GetChild(0).gameObject.SetActive(false);

		if (levelStatus == (int)MapLevelButton.LevelButtonState.Locked || levelStatus == (int)MapLevelButton.LevelButtonState.Start)
		{
			transform.GetChild(3).gameObject.SetActive(true);
		}
		else if (levelStatus == (int)MapLevelButton.LevelButtonState.Perfect || levelStatus == (int)MapLevelButton.LevelButtonState.Incompleted)
		{
			transform.GetChild(0).gameObject.SetActive(true);
		}
		else if (levelStatus == (int)MapLevelButton.LevelButtonState.Completed)
		{
			transform.GetChild(1).gameObject.SetActive(true);
		}
	}

	int GetStatus()
	{
        // A button without an id reports Start, so it can never be opened.
        if (levelId == null)
        {
            return (int)MapLevelButton.LevelButtonState.Start;
        }

        return PlayerPrefsExt.GetInt(levelId);
	}
}
