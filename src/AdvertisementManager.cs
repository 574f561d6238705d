/*
 * Sets up advertising when the scene starts: Start logs a message and configures
 * AdvertisementHandler for a bottom-centred horizontal banner with slide-in and fade-out
 * animations and low debug output.
 */
using UnityEngine;

public class AdvertisementManager : MonoBehaviour
{
	private void OnGUI()
	{
	}

	// Use this for initialization
	void Start ()
	{
		Debug.Log("Unity Calling Start");
		AdvertisementHandler.Instantiate(
				"YOUR_AD_APP_ID",
				AdvertisementHandler.AdvSize.BANNER,
				AdvertisementHandler.AdvOrientation.HORIZONTAL,
				AdvertisementHandler.Position.BOTTOM,
				AdvertisementHandler.Position.CENTER_HORIZONTAL,
				false,
				AdvertisementHandler.AnimationInType.SLIDE_IN_LEFT,
				AdvertisementHandler.AnimationOutType.FADE_OUT,
				AdvertisementHandler.LevelOfDebug.LOW
				);
				// Ads are enabled only after Instantiate has received the layout and animation
				// settings.
				AdvertisementHandler.EnableAds();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
