/*
 * Holds tunable colors, durations, curves and cloud ranges as a ScriptableObject asset that can be
 * made from the Create menu. The Header, Space and Range attributes only shape how the fields look
 * and are edited in the Inspector. BackgroundGradient pairs two colors and is marked serializable
 * so that single values and arrays of it show up there.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Settings", menuName = "Settings", order = 0)]
public class Settings : ScriptableObject
{
	[Header("Colors")]
	[Space(10)]

	[Header("Planes")]
	public Color planeBlockedColor;
	public Color planeDisabledColor;
	public float planeHighlightAnimDuration;
	/// <summary>
	/// Range limits the Inspector slider for this fade value to 0..1.
	/// </summary>
	[Range(0, 1)] public float planeDirtFade;

	public Color[] planeColors;

	[Space(10)]
	[Header("Backgrounds")]
	public BackgroundGradient mainScreenBackgroundColor;
	public BackgroundGradient[] backgroundColors;

	[Space(10)]
	[Header("Map buttons")]
	public Color baseCircleLockedColor;
	public Color borderColor;
	public Color shadowColor;
	public Color levelNumberTextColor;
	public Color perfectIndicatorColor;
	public Color availableBackgroundColor;

	[Space(10)]
	[Header("Animation curves")]
	public AnimationCurve uiAnimCurve;
	public AnimationCurve levelAnimCurve;

	[Space(10), Header("Tutorial hint/objective")]

	public float objectiveHeight;
	public float hintHeight;
	public float objectiveScaleCoff;
	public float hintScaleCoff;


	/// <summary>
	/// The initializer of 1 only sets the starting value of a newly created asset; saved assets
	/// keep their stored value.
	/// </summary>
	[Range(0, 1)] public float dirtFadingValue = 1f;


	[Space(10), Header("Clouds")]
	public float cloudsSpeedMin = 40f;
	public float cloudsSpeedMax = 60f;
	public float cloudSizeMin = .5f;
	public float cloudSizeMax = 1.5f;

	[System.Serializable]
	public class BackgroundGradient
	{
		public Color color1;
		public Color color2;
	}

}
