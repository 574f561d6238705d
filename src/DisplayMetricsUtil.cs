using UnityEngine;

/// <summary>
/// Screen size helper for the OnGUI text sizes.
/// </summary>
public static class DisplayMetricsUtil {
	/// <summary>
	/// The screen width over the 800-pixel-wide virtual screen that Game.MyRect lays out in, so
	/// fonts grow with the rectangles they are drawn in, e.g. 1.5 on a 1200-wide screen.
	/// </summary>
	public static float GetResolutionCoef ()
	{
		return Screen.width / 800.0f;
	}
}
