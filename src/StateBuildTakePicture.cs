/*
 * Captures a photo for a level. Init starts a live camera feed into a raw image. The player either
 * snaps a frame from that feed, which is written to a PNG and passed on to cropping, or asks the
 * native layer for a photo, which on success goes straight to computing. Both paths store the
 * image file name on the scenario received as the state's extra, and Exit stops the camera. On one
 * device model the preview is flipped on both axes, and captured frames are flipped the same way
 * so they match what was shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateBuildTakePicture : StateProcess
{
	WebCamTexture webcamTexture;
	public RawImage ecranWebCam;
	Scenario scenario;
	bool reverseScreen;

	public override void Init()
	{
		scenario = extra as Scenario;
		// A -1 scale on X and Y turns the preview by 180 degrees; reverseScreen makes OnClickPhoto
		// turn the saved pixels the same way.
		if (SystemInfo.deviceModel.Contains ("LGE Nexus 5X")) 
		{
			reverseScreen = true;
			ecranWebCam.transform.localScale = new Vector3 (-1,-1,1);
		}			

		webcamTexture = new WebCamTexture(1024,1024);
		ecranWebCam.texture = webcamTexture;
		webcamTexture.Play();
	}

	// Update is called once per frame
	public void Update () 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
			OnClickClose (); 
	}

	public override void Exit()
	{
		webcamTexture.Stop ();
		webcamTexture = null;
	}

	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		// Goes back to the level's setup when the level already has pages, otherwise to the local
		// level list.
		if ((scenario.level != null) && (scenario.level.GetNumberOfPages () > 0)) 
			Process.SetState (typeof(StateBuildSetup), scenario.level);
		else
			Process.SetState(typeof(StateListLevelsLocal), LIST_LEVEL_TYPE.LOCAL);
	}

	public void OnClickParam()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
	}

	public void OnClickNativePhoto()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		NativeInterface.instance.TakePhoto (OnGetImage);
	}

	public void OnClickPhoto()
	{
		Texture2D tex = GetTexture2D(webcamTexture.GetPixels32(), webcamTexture.width, webcamTexture.height, reverseScreen);
		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);

		// The name is the game path plus "photo" and a random number from 0 to 9999, and it
		// reaches the cropper through the scenario.
		scenario.filename = Game.instance.path + "photo" + UnityEngine.Random.Range (0, 10000).ToString () + ".png";
		System.IO.BinaryWriter writer = new System.IO.BinaryWriter(new System.IO.FileStream(scenario.filename, System.IO.FileMode.Create));
		writer.Write(bytes);
		writer.Close();

		Process.SetState(typeof(StateBuildCropper), scenario);
	}

	public void OnClickGalery()
	{
		
	}

	void OnGetImage(bool success, string filename)
	{
		// When success is false nothing changes and the camera view stays open.
		if (success) 
		{
			scenario.filename = filename; 
			Process.SetState (typeof(StateBuildCompute), scenario);
		}
	}

	static Texture2D GetTexture2D(Color32[] pixels, int width, int height, bool reversed)
	{
		Texture2D tex = new Texture2D (width, height);
		if (reversed) 
		{
			Color32[] picture = new Color32 [width * height];
			for (int x = 0; x < width ; x ++) 
			{			
				for (int y = 0; y < height; y ++) 
				{			
					// Destination (x, height-y-1) takes source (width-x-1, y), flipping both axes:
					// with width 4 and height 2, source pixel (0,0) lands at (3,1).
					picture [x + (height - y - 1) * width] = pixels [(width - x - 1) + y * width];
				}
			}
			tex.SetPixels32 (picture);
		} 
		else 
		{
			tex.SetPixels32 (pixels);
		}
		tex.Apply();
		return tex;
	}

}
