/*
 * Persists across scenes. It asks PlayerPrefsExt to load saved data, with InitialSetup as the
 * callback, and saves whenever the object is disabled or the app pauses. InitialSetup detects a
 * first run when the first level id has no key and then seeds level states. It sets the target
 * frame rate to 60 after every load.
 */
using UnityEngine;

public class DataController : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        PlayerPrefsExt.Load(InitialSetup);
    }

    void Save()
    {
        PlayerPrefsExt.Save();
    }

    void InitialSetup()
    {
        // First run only: every level is set to Locked, then the first level to Available.
        if (!PlayerPrefsExt.HasKey(MapController.levelIds[0]))
        {
            foreach (string id in MapController.levelIds)
            {
                PlayerPrefsExt.SetInt(id, (int)MapLevelButton.LevelButtonState.Locked);
            }

            PlayerPrefsExt.SetInt(MapController.levelIds[0], (int)MapLevelButton.LevelButtonState.Available);
        }

        Application.targetFrameRate = 60;
    }

    void OnDestroy()
    {
        PlayerPrefsExt.UnsubscribeFromEvents();
    }

    void OnDisable()
    {
        Save();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Save();
        }
    }
}
