/*
 * Draws the smoothed frame time, frames per second and screen resolution in the top-left corner,
 * and keeps the object alive across scene loads.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Awake ()
    {
        DontDestroyOnLoad (gameObject);
    }

    void Update()
    {
        // An exponential moving average that closes 10% of the gap each frame; for example, an
        // average of 0.020 s and a 0.030 s frame give 0.021 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        // Uses integer maths, so a 1080-pixel-high screen gives a 21-pixel band and font.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color (0.0f, 0.0f, 0.5f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps) Res: {2} x {3}", msec, fps, Screen.width, Screen.height);
        GUI.Label(rect, text, style);
    }
}
