/*
 * Provides a coroutine that reads a local file and posts it as a PNG form upload, plus shared
 * enums and achievement ID constants. The coroutine must be run with StartCoroutine. It stops
 * quietly if the file cannot be read and does not report the upload result to the caller.
 */
using UnityEngine;
using System.Collections;
using System;

public class UploadFile
{
	/*
	 * Uploads a given file to the server, according to the URL
	 * The file has a standard file name of yyyyMMddHHmm-username.png
	 */
	public static IEnumerator UploadFileCo(string localFileName, string username) 
	{
		bool debug = false;
		
		string uploadURL = "http://www.upload-host.example/upload/upload.php";
		
		// get the image from our local hard drive
		if(debug)
			Debug.Log ("############## Uploading " + localFileName);
		
		string baseFile = "";
		
		if(debug)
			Debug.Log ("Filename " + baseFile + localFileName);
		
		WWW localFile = new WWW("file:///" + baseFile + localFileName);
		yield return localFile;
		if (localFile.error == null)
		{
			if(debug)
				Debug.Log("Loaded file successfully");
		}
		else
		{
			if(debug)
				Debug.Log("Open file error: "+localFile.error);
			// The upload is never tried when the local read fails.
			yield break; // stop the coroutine here
		}
		
		// create the standard name for the upload
		WWWForm postForm = new WWWForm();
		
		// Local time as twelve digits (year to minute), a hyphen, the username and ".png". Two
		// uploads by the same user in the same minute get the same name.
		string filename = DateTime.Now.ToString("yyyyMMddHHmm") + "-" + username + ".png";
		// Sent as multipart field "theFile" with the PNG content type, whatever the real file
		// format is.
		postForm.AddBinaryData("theFile", localFile.bytes, filename, "image/png");
		
		WWW upload = new WWW(uploadURL, postForm);
		yield return upload;        
		
		if (upload.error == null)
		{
			if(debug)
				Debug.Log ("upload done :" + upload.text);
		}
		else
		{
			if(debug)
				Debug.Log("Error during upload: " + upload.error);
		}
	}
}

public enum GAME_TYPE	{MARIO, BALL, ALL, COUNT};

public enum PLAYER_SCOPE{IOS_ONLY, ANDROID_ONLY, PAID_ONLY, NONE, ALL, PERIOD_CHRISTMAS};

//the order is important!! They are synchronized with server // unique key
public enum LIST_LEVEL_TYPE{LOCAL,
							CAMPAIGN, 
							CLOUD_EASY, 
							CLOUD_NORMAL, 
							CLOUD_HARD, 
							CLOUD_FAVORITES, 
							CLOUD_TOP, 
							CLOUD_TOP_EASY,
							CLOUD_TOP_NORMAL,
							CLOUD_TOP_HARD,
							NONE,
							UNRATED,
							SEARCH,
							ALL,
							UNTESTED,
							CUSTOM};

public enum SEARCH_PARAM{NEW = 0, BEST_RATING, RANDOM, NONE, COUNT};

/// <summary>
/// Negative values, so they cannot clash with a non-negative index that a dialog might return.
/// </summary>
public enum DialogInterface{Positive = -1, Negative = -2, Neutral = -3};

[System.Serializable]
public enum FLOW {   
	//data-table
   CREATE,  //0 
   CREATE_SLOT,
   SEASON, 	//2
   DRAW, 	
	//no-data-table
   NO_ADVERT, 
   COLOR,
   EASY, 
   NORMAL, //7
   HARD, 
   CHOOSE_CHARACTER,

   VIBRATE, 		//10
   ROTATE,
   TRANSLATE,

   BS_CUSTOM,
   BS_UNI,
   BS_PAPER,	
   BS_DECO,
   BS_BOARD,
   BS_ROSE, 		//18
   BS_ABSTRACT,	
   
   BC_CRATE,	//20
   BC_KILL, 
   
   PUBLISH, 		
   FULL_VERSION,

   COUNT,    		//24
   INVALID};  		//25

public enum LEVEL_MODE{MARIO_LEAVE_SHEET=0, MARIO_KILL_ALL_BLUE, BALL_ESCAPE, BALL_TOUCH_ONE_BLUE, NONE}
public enum BULLE_TYPE{KILL_BLUE, ESCAPE, STRING, NONE, INVALID}

/// <summary>
/// DEFAULT_VALUE is an alias for COL_2D_EDGE (1), not a separate value.
/// </summary>
public enum COLLISION_TYPE{COL_2D_POLYGON=0, COL_2D_EDGE, COL_3D, DEFAULT_VALUE = COL_2D_EDGE};

public enum PLAYER_TYPE{STICKMAN=0, GARCON, CHAT, DROID, NOEL, DINO, DINO3D, SKELETON, 
					ANIMAL_BEAR, 	
					ANIMAL_CAT,
					ANIMAL_DOG,
					ANIMAL_PANDA,
					ANIMAL_PENG, 
					ANIMAL_FOX, 
					ANIMAL_RABBIT, 
					COUNT, 
					INVALID};

//Pour le package
public enum AUDIO_TYPE	{	AUDIO_XX_NO_SOUND=-1,
							AUDIO_00_BOUNCE_ITEM,  
							AUDIO_01_JOKER_ITEM,   
							AUDIO_02_JUMP_1,      
							AUDIO_03_JUMP_2,       
							AUDIO_04_JUMP_3,        
							AUDIO_05_MENU_BACKWARD,  
							AUDIO_06_MENU_FORWARD,   
							AUDIO_07_STEP_FINISHED,   
							AUDIO_08_WRONG_ITEM,     
							AUDIO_09_COIN,            
							AUDIO_10_DEAD,            
							AUDIO_11_ALIVE,    
							COUNT
};

/// <summary>
/// Constant achievement ID strings kept in one place so callers share the same keys.
/// </summary>
public static class GPS_IDS
{
	public const string achievement_validate_an_untested_level = "ACHIEVEMENT_ID_VALIDATE_UNTESTED_LEVEL";
	public const string achievement_play_your_first_level = "ACHIEVEMENT_ID_PLAY_FIRST_LEVEL";
	public const string achievement_create_your_own_level = "ACHIEVEMENT_ID_CREATE_OWN_LEVEL";
	public const string achievement_share_your_own_level_with_your_fiends = "ACHIEVEMENT_ID_SHARE_OWN_LEVEL";
	public const string achievement_finish_the_season_1 = "ACHIEVEMENT_ID_FINISH_SEASON_1";
}
