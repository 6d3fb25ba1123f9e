/*
 * Gives static access to one Settings asset. Awake sets it, and ExecuteInEditMode makes Awake run
 * in the editor too. If it is read first, it is fetched from a SettingsManager found in the scene.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SettingsManager : MonoBehaviour
{
    private static Settings instance;
    public Settings settings;
    public static Settings Instance { get { if (instance == null) instance = FindObjectOfType<SettingsManager>().settings; return instance; } set { instance = value; } }

    public void Awake()
    {
        Instance = settings;
        if (Application.isPlaying)
            DontDestroyOnLoad(gameObject);
    }
}
