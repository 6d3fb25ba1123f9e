/*
 * Shows the smoothed frame rate as a whole number on a TextMesh, refreshed once per
 * updateInterval.
 */
using UnityEngine;

public class FPSLabel : MonoBehaviour 
{
    public float updateInterval = 0.5F;
    float _deltaTime;
    float _timeleft;
    TextMesh _textMesh;

    void Awake ()
    {
        _textMesh = GetComponent<TextMesh>();
    }

    void Update()
    {
        _timeleft -= Time.deltaTime;
        _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;
        // _timeleft starts at zero, so the first frame writes a value at once; the cast drops the
        // fraction.
        if (_timeleft <= 0.0)
        {
            _timeleft = updateInterval;
			if (_textMesh != null)
			{
				_textMesh.text = "" + (int) (1.0f / _deltaTime);
			}
        }
    }
}
