/*
 * Builds a gradient with evenly spaced keys from a list of colours.
 */
using UnityEngine;

public class Helper 
{
	public static Gradient GetGradient(params Color[] colors)
	{
		Gradient grad = new Gradient ();

		var colorKey = new GradientColorKey[colors.Length];
		var alphaKey = new GradientAlphaKey[colors.Length];

		// With n colours, the keys sit at i/(n-1); for example, three colours give times 0, 0.5
		// and 1. Each alpha key takes its colour's own alpha.
		var timeInterval = 1f / (colors.Length - 1);

		for (int i = 0; i < colors.Length; i++) 
		{
			colorKey[i].color = colors[i];
			colorKey[i].time = timeInterval * i;
			alphaKey[i].alpha = colors[i].a;
			alphaKey[i].time = timeInterval * i;
		}
		grad.SetKeys(colorKey, alphaKey);
		return grad;
	}
}
