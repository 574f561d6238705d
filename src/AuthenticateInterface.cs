/*
 * Drives login as a state machine held in the static status. FixedUpdate checks it every physics
 * step: READY becomes AUTHENTICATED and fetches config when a token already exists, otherwise it
 * becomes LOGIN_REQUEST. LOGIN_REQUEST leads to a Play Services sign-in or a direct Connect, and
 * CREATE_REQUEST starts account creation. Connect derives a password from the user ID, saves game
 * data and starts the login coroutine. Each request state is replaced in the same step that
 * handles it, so its action starts once per request.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;


public class AuthenticateInterface : MonoBehaviour
{
    bool debug = false;
	public static AuthenticateInterface instance ;
	/// <summary>
	/// Static, so any code can read or set it without a reference; it starts at WAITING, and
	/// FixedUpdate does nothing until it becomes READY, LOGIN_REQUEST or CREATE_REQUEST.
	/// </summary>
	public static STATUS status ;
	public static GoogleCloudInterface.ERROR_CODE  error_code; 


    public enum STATUS
    {
        WAITING,
        READY,
        LOGIN_REQUEST,
        PLAY_SERVICES_INIT,
        LOGIN_IN_PROGRESS,
        CREATE_REQUEST,
        CREATE_IN_PROGRESS,
        AUTHENTICATED,
        INVALID_ID,
        FAILED
    };

    public bool googlePlay = false;

    void Awake ()
	{
		if (instance != null)
		{ Debug.LogError("Not a null singleton!"); }
		
		instance = this;
		// Play Services sign-in is tried only when the stored GPSAuthent flag is 1; a missing key
		// means off.
		googlePlay = PlayerPrefs.GetInt("GPSAuthent", 0)==1;
	}


    void FixedUpdate()
    {
        if (status == STATUS.READY)
        {
            if (GoogleCloudInterface.instance.HasToken())
            {
                if(debug) Debug.Log("Token already available, no need to login!");
                
                if (debug) Debug.Log("Login : " + Game.instance.gameData.user.ID);
                status = STATUS.AUTHENTICATED;

                // Runs as a coroutine on the Game object, so its lifetime follows Game rather than
                // this component.
                Game.instance.StartCoroutine(GoogleCloudInterface.instance.GetConfig());
            }
            else
            {
                status = STATUS.LOGIN_REQUEST;
            }
        }
        else if (status == STATUS.CREATE_REQUEST)
        {
            // Moved out of CREATE_REQUEST before starting work, so the next physics step does not
            // create the account again.
            status = STATUS.CREATE_IN_PROGRESS;

            IAPInterface.instance.ShowPromoDialog();

            StartCoroutine(GoogleCloudInterface.instance.CreateAccount(Game.instance.gameData.user.ID, Game.instance.gameData.user.password));

        }
        else if (status == STATUS.LOGIN_REQUEST)
        {
            if (googlePlay)
            {
                ConnectWithPlayServices();
            }
            else
            {
                Connect();
            }   
        }
    }

    public void Connect()
    {
        if(debug) Debug.Log("Connect");

        
        status = STATUS.LOGIN_IN_PROGRESS;
        if(debug) Debug.Log("Game.instance.gameData.user.name=" + Game.instance.gameData.user.name);


        // An empty ID falls back to the device's Android ID from the native layer.
        if (Game.instance.gameData.user.ID == string.Empty)
        {
            Game.instance.gameData.user.ID = NativeInterface.instance.GetAndroidID(); 
        }



        // IDs equal to either listed constant or shorter than 4 characters are dropped, along with
        // the stored userID key, and replaced by a fresh GUID.
        if (Game.instance.gameData.user.ID == "cd9e459ea708a948d5c2f5a6ca8838cf" || Game.instance.gameData.user.ID.Length < 4 || Game.instance.gameData.user.ID == "0000000000000000")
        {
            PlayerPrefs.DeleteKey("userID");
            Game.instance.gameData.user.ID = Guid.NewGuid().ToString();
            
        }

        string password = Game.instance.gameData.user.ID;

        if (password.Length > 15)
        {
            password = password.Substring(0, 16);
        }

        // Only the first 16 characters are kept, then lowercase a, s and i are swapped and a
        // suffix is added before hashing; for example, ID "asin1234" becomes "%=§n1234$!$", which
        // is then MD5-hashed.
        password = password.Replace('a', '%').Replace('s', '=').Replace('i', '§') + "$!$";


        password = Encoder.CalculateMD5Hash(password);


        Game.instance.gameData.user.password = password;

        // Saved before the login request, so the chosen ID and password are stored whatever the
        // login outcome.
        Game.instance.gameData.Save();



        if (debug) Debug.Log("Try to log with ID : " + Game.instance.gameData.user.ID);
        
        StartCoroutine(GoogleCloudInterface.instance.Login(Game.instance.gameData.user.ID, Game.instance.gameData.user.password));
    }


    public void ConnectWithPlayServices()
    {
        if (debug)
        {
            string stackTrace = StackTraceUtility.ExtractStackTrace();
            Debug.Log(stackTrace);
            Debug.Log("ConnectWithPlayServices();");
        }


       
        // While sign-in is pending, status is PLAY_SERVICES_INIT, so FixedUpdate does not retry.
        // The callback always ends in Connect, and the Play Services ID replaces the user ID only
        // on success.
        if (!Social.localUser.authenticated)
        {
            status = STATUS.PLAY_SERVICES_INIT;
            Social.localUser.Authenticate((bool success) =>
            {
                if(debug) Debug.Log("Social.localUser.Authenticate done " + success.ToString());

                if (success == true)
                {
                    if (debug)
                    {
                        Debug.Log("GPS: User ID " + Social.localUser.id);
                        Debug.Log("GPS: User userName " + Social.localUser.userName);
                    }
                    Game.instance.gameData.user.ID = Social.localUser.id;

                    // The Play Services name is used only when the player has no name yet.
                    if (Game.instance.gameData.user.name == string.Empty)
                    {
                        Game.instance.gameData.user.name = Social.localUser.userName;
                    }

                    googlePlay = true;
                }
                else
                {
                    googlePlay = false;
                }
                
                Connect();
                // handle success or failure
            });
        }
        else
        {
			googlePlay = true;
            Connect();
        }
    }




    public void UnlockAchievment(string code)
    {
    }

    public const string achievementPlayYourFirstLevel = "ACHIEVEMENT_ID_PLAY_FIRST_LEVEL";
    public const string achievementFinishTheSeason1 = "ACHIEVEMENT_ID_FINISH_SEASON_1";
    public const string achievementCreateYourOwnLevel = "ACHIEVEMENT_ID_CREATE_OWN_LEVEL";
    public const string achievementShareYourOwnLevelWithYourFiends = "ACHIEVEMENT_ID_SHARE_OWN_LEVEL";
    public const string achievementValidateAnUntestedLevel = "ACHIEVEMENT_ID_VALIDATE_UNTESTED_LEVEL";

}
