/*
 * Holds the player's progress and options, starts them at fixed defaults in the constructor, and
 * persists them through Unity PlayerPrefs. Booleans are stored as 0 or 1, and the user record is
 * handed to DescUser.Load and DescUser.Save.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameData
{
	public int level;
	public DescUser user;
	public bool orthographicCamera;
	public bool followCamera;
	public bool verticalJump;
	public bool pureColor;
	public bool debugMode;
	public PLAYER_TYPE playerType;

	public GameData ()
	{
		this.level = 0;
		this.user = new DescUser (USER_ROLE.USER_FREE);
		this.user.campaign = new Campaign ();
		this.orthographicCamera = false;
		this.followCamera = true;
		this.verticalJump = true;
		this.playerType = PLAYER_TYPE.STICKMAN;
	}


	public void Load ()
	{
		// A key that was never saved reads as 1, so orthographicCamera comes back true even though
		// the constructor starts it false.
		this.orthographicCamera = (PlayerPrefs.GetInt ("orthographicCamera", 1) != 0);
		this.level = PlayerPrefs.GetInt ("level");
		this.user.Load ();
		this.followCamera = (PlayerPrefs.GetInt ("followCamera", 1) != 0);
		this.verticalJump = (PlayerPrefs.GetInt ("verticalJump", 1) != 0);
		// The stored int is cast back to PLAYER_TYPE without a range check, and a missing key
		// gives the enum's value 0.
		this.playerType = (PLAYER_TYPE)PlayerPrefs.GetInt ("playerType", 0);
	}

	public void Save ()
	{
		PlayerPrefs.SetInt ("level", this.level);
		this.user.Save ();
		PlayerPrefs.SetInt ("orthographicCamera", (this.orthographicCamera == false) ? 0 : 1);
		PlayerPrefs.SetInt ("followCamera", (this.followCamera == false) ? 0 : 1);
		PlayerPrefs.SetInt ("verticalJump", (this.verticalJump == false) ? 0 : 1);
		PlayerPrefs.SetInt ("playerType", (int)this.playerType);
	}
}
