// Stands in for AdvertisementHandler, the banner ad asset: Instantiate sets up a banner and
// EnableAds shows it. No ad is fetched; what would show is printed.
using UnityEngine;

public class AdvertisementHandler
{
	public enum AdvSize { BANNER }
	public enum AdvOrientation { HORIZONTAL }
	public enum Position { BOTTOM, CENTER_HORIZONTAL }
	public enum AnimationInType { SLIDE_IN_LEFT }
	public enum AnimationOutType { FADE_OUT }
	public enum LevelOfDebug { LOW }

	static string banner;

	public static void Instantiate(string appId, AdvSize size, AdvOrientation orientation, Position verticalPosition, Position horizontalPosition, bool testMode, AnimationInType animationIn, AnimationOutType animationOut, LevelOfDebug levelOfDebug)
	{
		banner = size + " " + orientation + " at " + verticalPosition + " " + horizontalPosition + " (" + appId + ")";
	}

	public static void EnableAds()
	{
		Debug.Log("Banner ad: " + banner);
	}
}
