/*
 * Connects a Unity game to a REST game backend. It signs users in and creates accounts, reads
 * server settings, publishes, lists, searches, likes and votes on levels, and saves the user
 * profile and wallet. A single lazily created instance shares a static access token, which is also
 * kept in PlayerPrefs under "tk" and "tkdate". Every request except sign-in and account creation
 * carries that token as a Bearer header built by getHeaders, SetHeaders or the publish form. Most
 * public methods are coroutines: each builds a JSON body, waits on WWW or UnityWebRequest, parses
 * the reply with JSON_* types, merges levels into file-backed PW_ListLevels caches, and reports
 * through Process.SendEvent or AuthenticateInterface.status. In most handlers, HTTP 400 or a
 * TOKEN_EXPIRED error code sends the status back to LOGIN_REQUEST.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Networking;

/*
    1) One first authentification (to retrieve token):
      /oauth/token/

    2) To create an account (only if previous return 404):
      /rest/users/

    3) To Get list of levels
        /rest/levels/filters/ + header with token

    4) To Get a level
        /rest/levels/filters/ + data

    5) To publish a level
        /rest/levels/ + data + header

    6) update a level
        /rest/levels/ + header + dataBin
*/

public class GoogleCloudInterface {
    #region Variables
    /// <summary>
    /// When true, most steps log their request, their raw response and the parsed fields. It starts
    /// false and nothing in this class changes it.
    /// </summary>
    private bool debug = false;

    /// <summary>
    /// Base address; each WS_* path below is appended to it, and some calls then add "/" and a
    /// level id.
    /// </summary>
    private const string url = "https://game-backend.example";

    private const string WS_AUTHENT = "/oauth/token/";
    private const string WS_CREATE_USER = "/rest/users/";
    private const string WS_SETTINGS = "/rest/settings/";
    private const string WS_POST_LEVELS = "/rest/levels/";
    private const string WS_LIST_LEVELS = "/rest/levels/filters/";
    private const string WS_CAMPAIGN = "/rest/campaigns/";
    private const string WS_FAVORITES = "/rest/favorites/";
    /// <summary>
    /// Same path as WS_POST_LEVELS and WS_GET_MY_LEVEL, so the HTTP method and the body are what
    /// tell these calls apart.
    /// </summary>
    private const string WS_UPDATE_LEVEL = "/rest/levels/";
    private const string WS_UNPUBLISH_LEVEL = "/rest/levels/unpublish/";
    private const string WS_ADD_RUN = "/rest/levels/runs/";
    private const string WS_SET_LIKE = "/rest/levels/likes/";
    private const string WS_SET_VOTE = "/rest/levels/votes/";
    private const string WS_SAVE_USER = "/rest/account/";
    private const string WS_SAVE_WALLET = "/rest/wallet/";
    /// <summary>
    /// GetListLevelsLocal reads this path with a GET and no body, while PublishLevel posts a
    /// multipart form to the same path.
    /// </summary>
    private const string WS_GET_MY_LEVEL = "/rest/levels/";
    /// <summary>
    /// The difficulty's enum name is appended right after the trailing slash, so a HARD request
    /// ends in /rest/levels/random/HARD.
    /// </summary>
    private const string WS_RANDOM_LEVEL = "/rest/levels/random/";


    /// <summary>
    /// Replaced with a new dictionary on every read of getHeaders, so it only ever holds the last
    /// set of headers built.
    /// </summary>
    private Dictionary<string, string> headers;
    /// <summary>
    /// Static Bearer token that is read whenever an authenticated request is built. Login sets it,
    /// and HasToken restores it from PlayerPrefs. A new value only affects requests built after it
    /// changes.
    /// </summary>
    public static string accessToken;
    DateTime accessTokenDate;
    /// <summary>
    /// Counts successful account creations since the last successful Login, which resets it to 0.
    /// CreateAccount reads a nonzero value as the sign that a freshly created account still failed
    /// to log in.
    /// </summary>
    static int nbCreateSuccess;
    /// <summary>
    /// Each request in this class raises it just before waiting on the network and lowers it once
    /// the reply is back, so it tracks how many of these coroutines are waiting on a reply.
    /// </summary>
    public static volatile int working;
    #endregion


    #region Singleton
    /// <summary>
    /// Created on the first read and reused after that. The constructor is private, so this
    /// property is the only way to get an instance.
    /// </summary>
    public static GoogleCloudInterface instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GoogleCloudInterface();
            }

            return _instance;
        }
    }

    private static GoogleCloudInterface _instance;
    #endregion

    #region Access Token

    /// <summary>
    /// Restores the saved token only while its saved expiry date lies in the future, and otherwise
    /// leaves accessToken as it is. A token already held in memory from this session is still
    /// reported even after the saved date has passed. The "tkdate" text is the server's expires
    /// string stored by Login, and DateTime.Parse throws if that text is not a date it can read.
    /// </summary>
    public bool HasToken()
    {
        if (PlayerPrefs.HasKey("tkdate"))
        {
            DateTime tkdate = DateTime.Parse(PlayerPrefs.GetString("tkdate"));
            if (tkdate > DateTime.Now)
                accessToken = PlayerPrefs.GetString("tk", string.Empty);
        }

        return (!string.IsNullOrEmpty(accessToken));
    }

    #endregion

    /// <summary>
    /// Runs once, on the first read of instance, and resets the shared request counter.
    /// </summary>
    private GoogleCloudInterface()
    {
        working = 0;
    }

    #region Authentification
    /// <summary>
    /// Posts a password grant to the token endpoint. On success it copies the profile, favorites,
    /// role, settings and wallet from the reply into the game. It never sends an event: the outcome
    /// is left in AuthenticateInterface.status as AUTHENTICATED, as CREATE_REQUEST when the account
    /// seems not to exist (HTTP 404 or WRONG_CREDENTIALS) so the caller can run CreateAccount, or
    /// as FAILED.
    /// </summary>
    public IEnumerator Login(string id, string pass)
    {
        if (debug)
            Debug.Log(">>> Login " + id);

        // Set before the request, so TokenExpired, which fires from other requests, leaves the
        // status alone while this sign-in is running.
        AuthenticateInterface.status = AuthenticateInterface.STATUS.LOGIN_IN_PROGRESS;

        Dictionary<string, string> authentHeaders = new Dictionary<string, string>();


        // Sent as fixed values on every platform; the push token is always empty here.
        string pushType = "android";
        string pushToken = string.Empty;
        
        // This api uses JSON with GoogleCloudInterface
        string json = "{";
        json += "\"grant_type\":\"password\",";
        json += "\"username\":\"" + id + "\",";
        json += "\"password\":\"" + pass + "\",";
        json += "\"version\":\"" + CurrentBundleVersion.version + "\",";
        json += "\"pushType\":\"" + pushType + "\",";
        json += "\"pushToken\":\"" + pushToken + "\"";
        json += "}";
        // The result is ignored. The check only logs and reports to analytics when parsing throws,
        // and the request is sent either way.
        IsValidJson(json);

        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(json);
        authentHeaders["Content-Type"] = "application/json";
        string clientId;
        string clientSecret;
        
        // Chooses the client identity sent in the Basic header: Android uses "android", iPhone
        // uses "ios", and every other platform, the editor included, falls to "web".
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                clientId = "android";
                clientSecret = "YOUR_ANDROID_CLIENT_SECRET";
                break;

            case RuntimePlatform.IPhonePlayer:
                clientId = "ios";
                clientSecret = "YOUR_IOS_CLIENT_SECRET";
                break;

            // Listed for clarity only; these platforms take the same "web" branch as the default.
            case RuntimePlatform.PS3:
            case RuntimePlatform.XBOX360:
            default:
                clientId = "web";
                clientSecret = "YOUR_WEB_CLIENT_SECRET";
                break;
        }
        // Standard HTTP Basic scheme: the client id and its paired value are joined with a colon
        // and Base64-encoded, so Android sends "Basic " followed by the encoding of "android:"
        // plus that value.
        authentHeaders["Authorization"] = "Basic " + Encoder.Base64Encode(clientId + ":" + clientSecret);
        // Sends the app version as a custom header as well as inside the JSON body.
        authentHeaders["dyg_version"] = CurrentBundleVersion.version;
        if (debug)
            Debug.Log("Call: " + url + WS_AUTHENT);

        // Passing a body makes WWW send a POST.
        WWW www = new WWW(url + WS_AUTHENT, rawData, authentHeaders);
        working++;
        yield return www;
        working--;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            // The failure only goes to analytics when a token was saved before, so a device that
            // has never signed in sends no report. The message is cut to at most 128 characters.
            if (PlayerPrefs.HasKey("tk"))
            {
                string errorStr = www.error;
                GoogleAnalytics.LogEvent("Error", "Login", GetResponseCode(www) + ":" + errorStr.Substring(0, Mathf.Min(errorStr.Length, 128)));
            }
            // A 404 is read as an unknown account and leads to account creation. Any other
            // failure, including a reply with no readable status, which GetResponseCode turns into
            // 0, shows a toast such as "No internet detected (0)" and sets FAILED.
            if (GetResponseCode(www) == 404)
                AuthenticateInterface.status = AuthenticateInterface.STATUS.CREATE_REQUEST;
            else
            {
                AndroidNativeFunctions.ShowToast("No internet detected (" + GetResponseCode(www) + ")");
                AuthenticateInterface.status = AuthenticateInterface.STATUS.FAILED;
            }

        }
        else
        {
            if (debug)
                Debug.Log("Response: " + www.text);

            JSON_Authent authent = JSON_Authent.CreateFromJSON(www.text);

            // A null error_code means the reply carries a token object; any error code goes to the
            // else branch.
            if (authent.error_code == null)
            {
                // A success reply with an empty token still ends as FAILED. error_code is not
                // updated in this case.
                if (string.IsNullOrEmpty(authent.token.accessToken))
                {
                    AuthenticateInterface.status = AuthenticateInterface.STATUS.FAILED;
                }
                else
                {
                    // A successful sign-in closes the create-then-login cycle, so CreateAccount's
                    // retry guard starts fresh.
                    nbCreateSuccess = 0;
                    accessToken = authent.token.accessToken;

                    // Server favorites are appended to whatever the local list already holds. The
                    // list is not cleared first; GetListLevelsFavorites is what rebuilds it fully.
                    if (authent.token.user.favorites != null)
                    {
                        foreach (string levelID in authent.token.user.favorites)
                        {
                            Game.instance.gameData.user.favorites.Add(levelID);
                        }
                    }

                    Game.instance.gameData.user.name = authent.token.user.fullname;
                    // -1 marks an unknown year, so a server value of 0 or 1 is stored as -1. For
                    // example, year 1 becomes -1 and year 1990 is kept.
                    if (authent.token.user.year > 1)
                        Game.instance.gameData.user.year = authent.token.user.year;
                    else
                        Game.instance.gameData.user.year = -1;

                    Game.instance.gameData.user.country = authent.token.user.country;
                    Game.instance.gameData.user.mail = authent.token.user.email;
                    Game.instance.gameData.user.role = Game.GetUserRole(authent.token.user.role);
                    // GUEST unlocks the full version flow, and BANNED quits the application. Other
                    // roles leave the game flow unchanged.
                    switch (Game.instance.gameData.user.role)
                    {
                        case USER_ROLE.GUEST:
                            GameFlowService.instance.Unlock(FLOW.FULL_VERSION, -1);
                            break;

                        case USER_ROLE.BANNED:
                            Application.Quit();
                            break;
                    }
                        
                    // Flags the profile for saving and persists the token together with its expiry
                    // text, the pair that HasToken reads back on the next start.
                    UnityInterface.instance.saveUserRequest = true;
                    UnityInterface.instance.SetPrefsString("tk", accessToken);
                    UnityInterface.instance.SetPrefsString("tkdate", authent.token.expires);

                    // Set before SaveConfig, and SaveConfig applies the settings carried in this
                    // reply, just as GetConfig does with its own reply.
                    AuthenticateInterface.status = AuthenticateInterface.STATUS.AUTHENTICATED;
                    SaveConfig(authent.settings);

                    GameFlow cloudGameFlow = new GameFlow();
                    cloudGameFlow.Load(authent.token.user.wallet);
                    // Progress is ranked as 8 × season + episode. Season 2 episode 3 gives 19,
                    // which beats a local season 2 episode 1 at 17, so the cloud wallet is loaded.
                    // The factor only keeps seasons in order while episodes stay below 8. Equal
                    // progress keeps the local wallet.
                    if (((8 * cloudGameFlow.season) + cloudGameFlow.episode) > ((8 * GameFlowService.instance.GetUnlockedSeason()) + GameFlowService.instance.GetUnlockedEpisode()))
                    {
                        // A local save is only requested when the service reports that the wallet
                        // loaded.
                        if (GameFlowService.instance.Load(authent.token.user.wallet))
                            GameFlowService.instance.LocalSaveRequest();
                    }

                    if (debug)
                        Debug.Log("authent=" + www.text);
                }
            }
            else
            {
                // Unknown server strings map to UNKNOWN; see GetErrorCode.
                AuthenticateInterface.error_code = GoogleCloudInterface.GetErrorCode(authent.error_code);
                GoogleAnalytics.LogEvent("Error", "Login", AuthenticateInterface.error_code.ToString());
                // WRONG_CREDENTIALS is read as a missing account, and the caller is asked to
                // create one with the same credentials.
                if (AuthenticateInterface.error_code == ERROR_CODE.WRONG_CREDENTIAL)
                {
                    AuthenticateInterface.status = AuthenticateInterface.STATUS.CREATE_REQUEST;
                }
                else
                {
                    AndroidNativeFunctions.ShowToast("Cannot create account (" + authent.error_code + ")");
                    AuthenticateInterface.status = AuthenticateInterface.STATUS.FAILED;
                    Debug.LogError("Failed to login : " + authent.error_code);
                }

                // Waits one more frame before the coroutine ends.
                yield return null;
            }
        }
    }
    #endregion


    #region Account
    /// <summary>
    /// Registers the credentials. Success asks for a login with LOGIN_REQUEST, a duplicate id asks
    /// for another creation with a new GUID as the user ID, and anything else sets FAILED with
    /// UNKNOWN. Together with Login this forms a loop that the nbCreateSuccess guard cuts short.
    /// </summary>
    public IEnumerator CreateAccount(string id, string pass)
    {
        if (debug)
            Debug.Log(">>> CreateAccount " + id);

        // Reached when an account was created earlier and Login still answered WRONG_CREDENTIALS.
        // For example: the create succeeds and the counter becomes 1, the login is refused, and
        // this call comes in again. Instead of creating, it replaces the stored user ID with a new
        // GUID, resets the counter and asks for a login. No request is sent.
        if (nbCreateSuccess > 0)
        {
            nbCreateSuccess = 0;
            Game.instance.gameData.user.ID = System.Guid.NewGuid().ToString();
            AuthenticateInterface.status = AuthenticateInterface.STATUS.LOGIN_REQUEST;
            yield break;
        }

        AuthenticateInterface.status = AuthenticateInterface.STATUS.CREATE_IN_PROGRESS;
        Dictionary<string, string> authentHeaders = new Dictionary<string, string>();
        authentHeaders["Content-Type"] = "application/json";

        // Builds text such as "Model (Device name)"; the part in parentheses is omitted when the
        // device name is empty. Double quotes are stripped so the name cannot end the JSON string
        // early.
        string device = SystemInfo.deviceModel + (string.IsNullOrEmpty(SystemInfo.deviceName) ? string.Empty : " (" + SystemInfo.deviceName + ")");
        device = device.Replace("\"", string.Empty);

        // This api uses JSON with GoogleCloudInterface
        string json = "{";
        json += "\"username\":\"" + id + "\",";
        json += "\"password\":\"" + pass + "\",";
        json += "\"device\":\"" + device + "\",";
        // The RuntimePlatform enum name, for example Android or IPhonePlayer.
        json += "\"platform\":\"" + Application.platform + "\"";
        json += "}";
        if (debug)
            Debug.Log("CreateAccount Send => " + id);

        IsValidJson(json);
        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(json);
        
        WWW www = new WWW(url + WS_CREATE_USER, rawData, authentHeaders);
        working++;
        yield return www;
        working--;
        
        if (www.error != null)
        {
            Debug.LogError(www.error);
            AndroidNativeFunctions.ShowToast(www.error);
            // The error text is cut to at most 128 characters for analytics.
            GoogleAnalytics.LogEvent("Error", "CreateAccount", www.error.Substring(0, Mathf.Min(www.error.Length, 128)));
            // Of the error answers, only the server's refusal of a taken id is read below.
            if (!www.text.Contains("duplicate key"))
            {
                // Every other error response ends creation as FAILED with UNKNOWN and never
                // reaches the parsing below.
                AuthenticateInterface.status = AuthenticateInterface.STATUS.FAILED;
                AuthenticateInterface.error_code = ERROR_CODE.UNKNOWN;
                yield break;
            }
        }

        if (debug)
            Debug.Log("CreateAccount Received => " + www.text);

        // PROCESS
        JSON_User user = JSON_User.CreateFromJSON(www.text);

        // An empty error field means the account exists now; the next step is a login.
        if (string.IsNullOrEmpty(user.error))
        {
            if (debug)
                Debug.Log("NULL error code: All is good");
            // Recorded so that a later WRONG_CREDENTIALS login leads to the guard at the top of
            // this method rather than to another creation.
            nbCreateSuccess++;
            AuthenticateInterface.status = AuthenticateInterface.STATUS.LOGIN_REQUEST;
        }
        else
        {
            // The id is taken: a new GUID becomes the user ID, and CREATE_REQUEST asks the caller
            // to try again. This repeats until the server stops reporting a duplicate.
            if (user.error.Contains("duplicate key"))
            {
                Game.instance.gameData.user.ID = System.Guid.NewGuid().ToString();
                AuthenticateInterface.status = AuthenticateInterface.STATUS.CREATE_REQUEST;
            }
            else
            {
                AuthenticateInterface.status = AuthenticateInterface.STATUS.FAILED;
                AuthenticateInterface.error_code = ERROR_CODE.UNKNOWN;

                yield return null;
            }
        }
    }
    #endregion

    #region Settings

    /// <summary>
    /// Reads the server settings with the current token. On success it applies them through
    /// SaveConfig and sets AUTHENTICATED; a 400 reply or a TOKEN_EXPIRED code sends the status back
    /// to a login request.
    /// </summary>
    public IEnumerator GetConfig()
    {
        if (debug)
            Debug.Log(">>> GetConfig");

        WWW www = new WWW(url + WS_SETTINGS, null, getHeaders);
        working++;
        yield return www;
        working--;
        
        if (www.error != null)
        {
            Debug.LogError("Response error: " + www.error);
            GoogleAnalytics.LogEvent("Error", "GetConfig", GetResponseCode(www) + ":" + www.error.Substring(0, Mathf.Min(www.error.Length, 128)));
            // In this class a 400 status is how the server signals an expired token; other errors
            // are only logged.
            if (GetResponseCode(www) == 400)
                TokenExpired();

            yield break;
        }
        
        // PROCESS
        JSON_Settings settings = JSON_Settings.CreateFromJSON(www.text);
        // A reply that parses but carries an error code is logged. Only TOKEN_EXPIRED changes the
        // status; any other code leaves the status as it was.
        if (settings.error_code != null)
        {
            Debug.LogError(settings.error_code);
            if (GetErrorCode(settings.error_code) == ERROR_CODE.TOKEN_EXPIRED)
            {
                TokenExpired();
            }
        }
        else
        {
            SaveConfig(settings);
            AuthenticateInterface.status = AuthenticateInterface.STATUS.AUTHENTICATED;
        }
    }

    /// <summary>
    /// Copies the server settings into static fields of other components and raises dialog flags on
    /// Game. Login calls it with the settings embedded in its reply, and GetConfig calls it with a
    /// standalone settings reply.
    /// </summary>
    private void SaveConfig(JSON_Settings settings)
    {
        // The Android minimum is the one compared with the running version on every platform.
        string minVers = settings.minVersionAndroid;
        if (debug)
            Debug.Log("* CONFIG minimumVersion=" + minVers);
        // Only raises a flag for the game to open an update dialog; nothing is blocked here.
        if (NeedForcedUpdate(minVers, CurrentBundleVersion.version))
        {
            GoogleAnalytics.LogEvent("Click", "ForcedUpdate", string.Empty);
            Game.instance.openDialog_UpdateRequired = true;
        }

        // Both ad values are applied as received, without range checks.
        UnityAdsInterface.videoDelay = settings.videoDelay;
        if (debug)
            Debug.Log("* CONFIG UnityAdsInterface.videoDelay=" + UnityAdsInterface.videoDelay);

        UnityAdsInterface.skipVideoCost = settings.skipVideoCost;
        if (debug)
            Debug.Log("* CONFIG UnityAdsInterface.skipVideoCost=" + UnityAdsInterface.skipVideoCost);

        string globalMessage = settings.globalMessage;
        // An empty or missing message leaves the dialog flag and text untouched. Any "<br>"
        // markers in the message become line breaks in the dialog text.
        if (!string.IsNullOrEmpty(globalMessage))
        {
            Game.instance.openDialog_GlobalMessageRequired = true;
            Game.instance.text_GlobalMessage.text = globalMessage.Replace("<br>", "\n");
            if (debug)
                Debug.Log("* CONFIG globalMessage=" + globalMessage);

        }

        // Only a positive lifetime overrides cacheTime, so 0 or a missing value keeps the previous
        // minutes, 5 by default.
        if (settings.cacheLifetime > 0)
        {
            cacheTime = settings.cacheLifetime;
            if (debug)
                Debug.Log("* CONFIG StateUnratedLevel.cacheTime=" + cacheTime);
        }

        if (debug)
            Debug.Log("* CONFIG Done");
    }

    /// <summary>
    /// Compares dotted version strings part by part from the left, and the first differing numeric
    /// part decides. Examples: minimum "1.4.0" against current "1.3.9" requires an update (4 &gt;
    /// 3); "1.4" against "1.10" does not (4 &lt; 10); "1.4.2" against "1.4" does not, because the
    /// current version has run out of parts. minimumVersion must not be null, since Split is called
    /// on it.
    /// </summary>
    private bool NeedForcedUpdate(string minimumVersion, string currentVersion)
    {
        string[] min = minimumVersion.Split('.');
        string[] cur = currentVersion.Split('.');

        for (int i = 0; i < min.Length; i++)
        {
            // The first X part of the version must equal
            if (i >= cur.Length) // Very last versions parts are optionnals
                return false; //No update required

            string minVersionField = min[i];
            string currentVersionField = cur[i];
            int minValue = -1;
            int curValue = -1;
            if (!int.TryParse(minVersionField, out minValue))
                minValue = -1;
            if (!int.TryParse(currentVersionField, out curValue))
                curValue = -1;
            // For example, "0-beta" in "2.0-beta" does not parse, so the check returns false at
            // that part. An empty minimum string splits into one empty part and also returns
            // false.
            if ((minValue == -1) || (curValue == -1))
                return false; // Consider the Store is empty

            // Parts are compared as numbers, not text, so 10 ranks above 9.
            if (minValue < curValue)
                return false; // No upadte required

            if (minValue > curValue)
                return true; // Update required
        }

        // The last optionnal versions parts are always considered up to date in any case
        return false;
    }

    #endregion

    #region Levels

    /// <summary>
    /// Maps the server's error strings to ERROR_CODE. The server's plural WRONG_CREDENTIALS becomes
    /// WRONG_CREDENTIAL. A null or unlisted string matches no case and yields UNKNOWN; NONE is
    /// never returned here.
    /// </summary>
    public static ERROR_CODE GetErrorCode(string error_code_string)
    {
        switch (error_code_string)
        {
            case "TOKEN_EXPIRED":
                return ERROR_CODE.TOKEN_EXPIRED;

            case "BAD_PARAMETER":
                return ERROR_CODE.BAD_PARAMETER;

            case "WRONG_CREDENTIALS":
                return ERROR_CODE.WRONG_CREDENTIAL;

            case "NOT_AUTHENTICATED":
                return ERROR_CODE.NOT_AUTHENTICATED;
        }

        return ERROR_CODE.UNKNOWN;
    }

    public enum ERROR_CODE
    {
        NONE,
        UNKNOWN,
        WRONG_CREDENTIAL,
        BAD_PARAMETER,
        TOKEN_EXPIRED,
        NOT_AUTHENTICATED
    }

    /// <summary>
    /// Time window for the top-levels query. INVALID is the starting value of bestOfDelay, and like
    /// ALL_TIME it adds no date filter.
    /// </summary>
    public enum BEST_OF_DELAY
    {
        ALL_TIME,
        THREE_MONTHS,
        ONE_MONTH,
        INVALID
    }

    /// <summary>
    /// Only PUBLISHED, UNTESTED and REJECTED levels are sent; any other status ends silently with
    /// no event. After a transport error or a 400 status, no result event is sent and the status
    /// stays as it was. Any other reply counts as success: the event is sent first and the level
    /// then becomes LOCAL.
    /// </summary>
    public IEnumerator UnpublishLevel(PW_Level level)
    {
        if ((level.status == PW_Level.STATUS.PUBLISHED) || (level.status == PW_Level.STATUS.UNTESTED) || (level.status == PW_Level.STATUS.REJECTED))
        {
            if (debug)
                Debug.Log(">>> UnpublishLevel(" + level.name + ")");
            // A PUT with an empty JSON object body; the level id in the path is all the server
            // needs.
            UnityWebRequest www = UnityWebRequest.Put(url + WS_UNPUBLISH_LEVEL + "/" + level._id, "{}");
            SetHeaders(www);
            working++;
            yield return www.Send();
            working--;

            if (www.error != null)
            {
                Debug.LogError("UnpublishLevel " + www.error);
                GoogleAnalytics.LogEvent("Error", "UnpublishLevel", www.responseCode + ":" + www.error.Substring(0, Mathf.Min(www.error.Length, 128)));
                AndroidNativeFunctions.ShowToast(www.error);
                yield break;
            }
            
            // Checked apart from the error field, so a 400 reply that comes back without a
            // transport error still counts as an expired token.
            if (www.responseCode == 400)
            {
                TokenExpired();
                yield break;
            }

            // A rejected level is deleted once unpublished; the others go back to local.
            Process.SendEvent(level.status == PW_Level.STATUS.REJECTED ? "UnpublishLevelThenDeleteResult" : "UnpublishLevelResult", true, level);
            level.status = PW_Level.STATUS.LOCAL;
        }
    }

    /// <summary>
    /// Posts the level as a multipart form. The "level" field holds the level JSON. With withFiles,
    /// the form also carries an optional thumbnail and, for each page i, the data file "data_i"
    /// plus optional "background_i" and "backscreen_i" images. For id X and page 0 the file names
    /// are Xs.png, X_0.dat, X_0.png and X_0bs.png. The result arrives as OnSaveLevelOnParseResult.
    /// </summary>
    public IEnumerator PublishLevel(PW_Level level, bool withFiles)
    {
        if (debug)
            Debug.Log(">>> PublishLevel(" + level.name + ")");

        WWWForm form = new WWWForm();
        form.AddField("level", JSON_Level.CreateFromLevel(level).ToJson());
        if (withFiles)
        {
            byte[] thumbData = level.getLevelThumbnailData();
            if (thumbData != null)
                form.AddBinaryData("thumbnail", thumbData, level._id + "s.png", "image/png");

            // Page data is always attached; the background and backscreen images only when their
            // getters return non-null.
            for (int i = 0; i < level.GetNumberOfPages(); i++)
            {
                PW_Page page = level.GetPage(i);
                form.AddBinaryData("data_" + i, page.getLevelData(), level._id + "_" + i + ".dat", "application/octet-stream");

                byte[] backgroundData = page.getBackgroundData();
                if (backgroundData != null)
                    form.AddBinaryData("background_" + i, backgroundData, level._id + "_" + i + ".png", "image/png");

                byte[] backscreenData = page.getLevelBackscreenData();
                if (backscreenData != null)
                    form.AddBinaryData("backscreen_" + i, backscreenData, level._id + "_" + i + "bs.png", "image/png");
            }
        }

        // The form's own headers carry its multipart Content-Type; only the token is added.
        Dictionary<string, string> formHeaders = form.headers;
        // The redirect header is the same one that SetHeaders and getHeaders send.
        formHeaders["Authorization"] = "Bearer " + accessToken;
        formHeaders["redirect"] = "0";

        // Form data as the body makes WWW send a POST.
        WWW www = new WWW(url + WS_POST_LEVELS, form.data, formHeaders);
        working++;
        yield return www;
        working--;

        if (www.error != null)
        {
            Debug.LogError("PublishLevel " + www.error);
            GoogleAnalytics.LogEvent("Error", "PublishLevel", GetResponseCode(www) + ":" + www.error.Substring(0, Mathf.Min(www.error.Length, 128)));
            // A 400 status means an expired token; any other failure shows a toast with the status
            // code. In both cases the failure event carries the error text.
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-31)");

            Process.SendEvent("OnSaveLevelOnParseResult", false, www.error);
            yield break;
        }

        if (debug)
            Debug.Log("Response: " + www.text);

        JSON_Level jsonLevel = JSON_Level.CreateFromJSON(www.text);
        // A null level means the reply was an error payload. TOKEN_EXPIRED then triggers a new
        // login, and the failure event carries the raw error code.
        PW_Level storedLevel = jsonLevel.GetLevel(level.type, false);
        if (storedLevel == null)
        {
            if (GetErrorCode(jsonLevel.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();

            Debug.LogError("PublishLevel " + jsonLevel.error_code);
            Process.SendEvent("OnSaveLevelOnParseResult", false, jsonLevel.error_code);
            yield break;
        }

        // The server may give the level another id; its files are then downloaded again under it.
        level._id = storedLevel._id;
        level.thumb_url = storedLevel.thumb_url;
        level.createdAt = storedLevel.createdAt;
        level.updatedAt = storedLevel.updatedAt;
        level.version = storedLevel.version;
        // Page URLs are copied only for page indices that exist in both the local and the stored
        // copy, so surplus pages on either side keep their old URLs.
        for (int i = 0; (i < level.GetNumberOfPages()) && (i < storedLevel.GetNumberOfPages()); i++)
        {
            level.GetPage(i).dataUrl = storedLevel.GetPage(i).dataUrl;
            level.GetPage(i).backgroundUrl = storedLevel.GetPage(i).backgroundUrl;
            level.GetPage(i).backscreenUrl = storedLevel.GetPage(i).backscreenUrl;
        }

        // The success event carries the local object, now updated with the server's id, dates,
        // version and URLs.
        Process.SendEvent("OnSaveLevelOnParseResult", true, level);
    }

    /// <summary>
    /// Refreshes the campaign list. When IsCacheValid finds the cache fresh, it ends without
    /// sending GetListLevelsCampaignResult. Otherwise it fetches every campaign level, merges them
    /// into the cached list and saves it.
    /// </summary>
    public IEnumerator GetListLevelsCampaign()
    {
        if (debug)
            Debug.Log(">>> GetListLevelsCampaign()");

        PW_ListLevels campaignListLevel = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CAMPAIGN, false);
        if (true == IsCacheValid(campaignListLevel))
            yield break;

        // Without a body, WWW sends a GET, with the token headers.
        WWW www = new WWW(url + WS_CAMPAIGN, null, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetListLevelsCampaign " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();

            Process.SendEvent("GetListLevelsCampaignResult", false, www.error);
            yield break;
        }

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        // A null or empty error_code both mean success.
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();
            
            Debug.LogError("GetListLevelsCampaign " + jsonListLevels.error_code);
            Process.SendEvent("GetListLevelsCampaignResult", false, jsonListLevels.error_code);
            yield break;
        }

        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];

            // Levels are built with type NONE; the list they are merged into decides where they
            // belong.
            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " (" + level.bestScore + ") ############-");

            // AddOrReplace returns the stored instance, either an existing one now updated or the
            // new one, or null, in which case the level is skipped. The fresh timestamp goes on
            // the returned instance because that is what IsCacheValid reads.
            level = campaignListLevel.AddOrReplace(level);
            if (level == null)
                continue;
                
            level.cacheLocal = System.DateTime.Now;
        }

        // Campaign levels missing from the reply stay in the cache; unlike the favorites and top
        // lists, nothing is removed here.
        campaignListLevel.SaveFile();
        if (debug)
            Debug.Log("--- GetParseListLevels(" + campaignListLevel.GetNumberOfLevels() + ") done");

        Process.SendEvent("GetListLevelsCampaignResult", true);
    }

    /// <summary>
    /// Set to true once favorites have been fetched, and to false by SetLike after a like changes,
    /// so it shows whether the favorites list is older than the last like.
    /// </summary>
    public bool favoritesCacheValid = true;
    /// <summary>
    /// Always fetches, with no cache check. It rebuilds both the user's favorite ids and the cached
    /// favorites list from the reply: every server level is merged in and marked liked, and cached
    /// levels absent from the reply are removed.
    /// </summary>
    public IEnumerator GetListLevelsFavorites()
    {
        if (debug)
            Debug.Log(">>> GetListLevelsFavorites()");

        PW_ListLevels favoritesListLevel = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.CLOUD_FAVORITES, false);

        WWW www = new WWW(url + WS_FAVORITES, null, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetListLevelsFavorites " + www.error);
            
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No internet (" + GetResponseCode(www) + "-42)");

            Process.SendEvent("OnGetListLevelsCloudResult", false, www.error);
            yield break;
        }

        Debug.Log("Response: " + www.text);

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();
            
            Debug.LogError("GetListLevelsCampaign " + jsonListLevels.error_code);
            Process.SendEvent("OnGetListLevelsCloudResult", false, jsonListLevels.error_code);
            yield break;
        }

        // Marked fresh as soon as a valid reply arrives, before the list has been merged.
        favoritesCacheValid = true;
        // Cleared here so the favorite ids end up exactly as the server lists them, filled in by
        // the loop below.
        Game.instance.gameData.user.favorites.Clear();
        List<string> levelList = new List<string>();
        // Starts with every cached id. Each id the server returns is struck off below, so what
        // remains are levels that are no longer favorites.
        for (int i = 0; i < favoritesListLevel.GetNumberOfLevels(); i++)
        {
            PW_Level level = favoritesListLevel.GetLevel(i);
            if (level == null)
                continue;
            levelList.Add(level._id);
        }
        

        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];
            
            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " (" + level.status + ") ############-");

            // A skipped null result is not struck off the list, so a cached level with that id
            // would also be removed below.
            level = favoritesListLevel.AddOrReplace(level);
            if (level == null)
                continue;
                
            level.cacheLocal = System.DateTime.Now;
            Game.instance.gameData.user.favorites.Add(level._id);
            // Each returned favorite is marked as liked by this user.
            level.myLike = true;
            levelList.Remove(level._id);
        }

        foreach (string levelId in levelList)
        {
            favoritesListLevel.Remove(levelId);
        }

        favoritesListLevel.SaveFile();
        if (debug)
            Debug.Log("--- GetParseListLevels(" + favoritesListLevel.GetNumberOfLevels() + ") done");

        Process.SendEvent("OnGetListLevelsCloudResult", true);
    }

    /// <summary>
    /// Fetches one block of the newest-first cloud list for the given type and page, and merges it
    /// into the cached list. The favorites and top types are handed to their own methods, UNTESTED
    /// fails at once, SEARCH does nothing, and local types are refused. A page counts 6 levels and
    /// a block counts 3 pages, or 18 levels. nocache skips the freshness check.
    /// </summary>
    public IEnumerator GetListLevelsCloud(LIST_LEVEL_TYPE listLevelType, int page, bool nocache = false)
    {
        if (debug)
            Debug.Log(">>> GetListLevelsCloud(" + listLevelType + ", " + page + ")");

        switch (listLevelType)
        {
            case LIST_LEVEL_TYPE.CLOUD_FAVORITES:
            {
                yield return GetListLevelsFavorites();

                yield break;
            }

            case LIST_LEVEL_TYPE.UNTESTED:
                // No request is made for this type; the caller gets a failure event straight away.
                Process.SendEvent("OnGetListLevelsCloudResult", false);
                yield break;

            case LIST_LEVEL_TYPE.CLOUD_TOP:
            case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
            case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
            case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
                // Passes the stored bestOfDelay, so the window last chosen in GetListLevelsTop is
                // reused and its cache check can apply. On the first use that value is INVALID,
                // which adds no date filter.
                yield return GetListLevelsTop(listLevelType, bestOfDelay, nocache);
                yield break;

            case LIST_LEVEL_TYPE.SEARCH:
                yield break;
        }

        if ((listLevelType == LIST_LEVEL_TYPE.LOCAL) || (listLevelType == LIST_LEVEL_TYPE.CAMPAIGN) || (listLevelType == LIST_LEVEL_TYPE.CUSTOM))
        {
            Debug.LogError("Cannot load " + listLevelType + " level");
            yield break;
        }

        PW_ListLevels cloudListLevels = Data.instance.LoadListLevels(listLevelType, false);
        PW_Level firstLevel = null;

        bool afterLevel = false;
        if (cloudListLevels.GetNumberOfLevels() > 0)
        {
            // Rounds the page down to the start of its 3-page block. Page 4 gives 3, and 3 × 6 =
            // 18 is the index of the block's first cached level.
            int loadPointPage = page - (page % 3);

            // Freshness is judged on the first page of the block, cached levels 18 to 23 for page
            // 4. The block is skipped when even the oldest timestamp among them is younger than
            // cacheTime minutes. A cache hit ends without any result event.
            if ((loadPointPage * 6) < cloudListLevels.GetNumberOfLevels())
            {
                firstLevel = cloudListLevels.GetLevel(loadPointPage * 6);

                if (nocache == false)
                {
                    System.DateTime oldestDateCacheLocal = firstLevel.cacheLocal;
                    for (int i = (loadPointPage * 6) + 1; (i < ((loadPointPage + 1) * 6)) && (i < cloudListLevels.GetNumberOfLevels()); i++)
                    {
                        PW_Level level = cloudListLevels.GetLevel(i);
                        if (oldestDateCacheLocal > level.cacheLocal)
                            oldestDateCacheLocal = level.cacheLocal;
                    }

                    System.TimeSpan ts = System.DateTime.Now - oldestDateCacheLocal;
                    if (ts.TotalMinutes < cacheTime)
                    {
                        if (debug)
                            Debug.Log("Cache Valid for " + (cacheTime - ts.Minutes) + " more min => do not download");
                        yield break;
                    }
                    else
                        if (debug)
                            Debug.Log("Cache invalid since " + (ts.Minutes - cacheTime) + " min => Download");
                }
            }
            else
            {
                // The block starts beyond the cached levels, so the fetch resumes from the last
                // cached level instead and afterLevel adds one to the size.
                firstLevel = cloudListLevels.GetLevel(cloudListLevels.GetNumberOfLevels() - 1);
                afterLevel = true;
                if (debug)
                    Debug.Log("Out of range: no cache");
            }
        }

        JSON_CallParam callParam = new JSON_CallParam(1, 100);
        callParam.SetSortDescending("createdAt");
        callParam.page = 1;
        // Page 0 asks for 17 levels, a page of 3 or more for 18, plus one when afterLevel is set.
        // For example, page 4 beyond the cache asks for 19.
        callParam.size = 18 - (page >= 3 ? 0 : 1) + (afterLevel ? 1 : 0);
        // The $lte filter asks for levels created at or before the anchor level, so the anchor
        // itself comes back first. Page 0 has no filter and always starts from the newest level.
        if ((firstLevel != null) && (page > 0))
        {
             callParam.AddFilter("createdAt", "{\"$lte\":\"" + firstLevel.createdAt.ToString("s") + "\"}");
        }
        switch (listLevelType)
        {
            case LIST_LEVEL_TYPE.CLOUD_EASY:
                callParam.AddFilter("difficulty", "EASY");
                break;
            
            case LIST_LEVEL_TYPE.CLOUD_NORMAL:
                callParam.AddFilter("difficulty", "NORMAL");
                break;

            case LIST_LEVEL_TYPE.CLOUD_HARD:
                callParam.AddFilter("difficulty", "HARD");
                break;
        }
        // Only published levels are listed. The difficulty filter is added only for the EASY,
        // NORMAL and HARD list types.
        callParam.AddFilter("status", "PUBLISHED");

        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(callParam.ToJson());
        if (debug)
            Debug.Log("Call /rest/levels/filters/ => " + callParam.ToJson());
        
        // A body makes WWW send this query as a POST.
        WWW www = new WWW(url + WS_LIST_LEVELS, rawData, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetListLevelsCloud " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-94)");

            Process.SendEvent("OnGetListLevelsCloudResult", false, www.error);
            yield break;
        }

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();
            
            Debug.LogError("GetListLevelsCloud " + jsonListLevels.error_code);
            Process.SendEvent("OnGetListLevelsCloudResult", false, jsonListLevels.error_code);
            yield break;
        }

        List<string> levelList = new List<string>();
        DateTime firstDate = new DateTime();
        DateTime lastDate = new DateTime();
        bool firstTime = true;
        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];
          
            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " (" + level.status + ") ############-");

            // Tracks the oldest (firstDate) and newest (lastDate) createdAt among the levels
            // returned, giving the span this reply covers.
            if (firstTime)
            {
                firstTime = false;
                firstDate = level.createdAt;
                lastDate = level.createdAt;
            }

            if (firstDate > level.createdAt)
                firstDate = level.createdAt;
            if (lastDate < level.createdAt)
                lastDate = level.createdAt;

            level = cloudListLevels.AddOrReplace(level);
            if (level == null)
                continue;
                
            level.cacheLocal = System.DateTime.Now;
            levelList.Add(level._id);
        }
        
        // Removes cached levels that fall inside the covered span but were not returned, since the
        // server no longer lists them. Example: if the reply spans day 1 to day 10, a cached day-5
        // level that is missing from it is dropped. On page 0 anything newer than firstDate counts
        // as covered. Decrementing i keeps the loop on the element that moves into the freed slot.
        // With an empty reply both dates stay at DateTime's default, so page 0 removes every
        // cached level and later pages remove none.
        for (int i = 0; i < cloudListLevels.GetNumberOfLevels(); i++) 
        {
            PW_Level level = cloudListLevels.GetLevel(i);
            if (level == null)
                continue;
       
            if ((level.createdAt < lastDate) || (page == 0))
                if (level.createdAt > firstDate)
                    if (levelList.Contains(level._id) == false)
                    {
                        if (debug)
                            Debug.Log("Remove " + level.name);
                        cloudListLevels.Remove(i--);
                    }
        }
        
        // Kept sorted by creation date so the 6-per-page index arithmetic above lines up with the
        // newest-first order.
        cloudListLevels.Sort( PW_ListLevels.SORT_BY.CREATE_DATE );
        cloudListLevels.SaveFile();
        if (debug)
            Debug.Log("--- GetListLevelsCloud(" + cloudListLevels.GetNumberOfLevels() + ") done");

        Process.SendEvent("OnGetListLevelsCloudResult", true);
    }

    /// <summary>
    /// Window used for the last top-list fetch. A cached top list only counts as reusable while the
    /// requested window matches it. It starts as INVALID, so the first call with any real window
    /// always downloads.
    /// </summary>
    private BEST_OF_DELAY bestOfDelay = BEST_OF_DELAY.INVALID;
    /// <summary>
    /// Fetches levels ranked by likes, optionally limited to the last 30 or 90 days and to one
    /// difficulty. It replaces the cached list's contents with the reply, removing levels the
    /// server no longer ranks, then sorts by likes. The cache is reused only when nocache is false,
    /// the window is unchanged and IsCacheValid passes; in that case no event is sent.
    /// </summary>
    public IEnumerator GetListLevelsTop(LIST_LEVEL_TYPE listLevelType, BEST_OF_DELAY _bestOfDelay, bool nocache = false)
    {
        if (debug)
            Debug.Log(">>> GetListLevelsTop("+ listLevelType +")");
        
        PW_ListLevels cloudListLevels = Data.instance.LoadListLevels(listLevelType, false);
        if ((nocache == false) && (_bestOfDelay == bestOfDelay) && (true == IsCacheValid(cloudListLevels)))
            yield break;

        bestOfDelay = _bestOfDelay;

        JSON_CallParam callParam = new JSON_CallParam(1, 200);
        callParam.AddFilter("status", "PUBLISHED");
        switch (bestOfDelay)
        {
            case BEST_OF_DELAY.ONE_MONTH:
                // Dates are written in the sortable ISO 8601 "s" form in local time, with no zone.
                // ALL_TIME and INVALID add no createdAt filter.
                callParam.AddFilter("createdAt", "{\"$gte\":\"" + System.DateTime.Now.AddDays(-30).ToString("s") + "\"}");
            break;


            case BEST_OF_DELAY.THREE_MONTHS:
                callParam.AddFilter("createdAt", "{\"$gte\":\"" + System.DateTime.Now.AddDays(-90).ToString("s") + "\"}");
            break;
        }
        
        callParam.SetSortDescending("likes");
        switch (listLevelType)
        {
            case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
                callParam.AddFilter("difficulty", "EASY");
                break;
            
            case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
                callParam.AddFilter("difficulty", "NORMAL");
                break;

            case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
                callParam.AddFilter("difficulty", "HARD");
                break;
        }
        IsValidJson(callParam.ToJson());
        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(callParam.ToJson());
        if (debug)
            Debug.Log("Call /rest/levels/filters/ => " + callParam.ToJson());
        
        WWW www = new WWW(url + WS_LIST_LEVELS, rawData, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("OnGetListLevelsCloudResult " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-45)");

            Process.SendEvent("OnGetListLevelsCloudResult", false, www.error);
            yield break;
        }

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();
            
            Debug.LogError("OnGetListLevelsCloudResult " + jsonListLevels.error_code);
            Process.SendEvent("OnGetListLevelsCloudResult", false, jsonListLevels.error_code);
            yield break;
        }

        List<string> levelList = new List<string>();
        // Every cached id starts as a candidate for removal and is struck off when the server
        // returns it again.
        for (int i = 0; i < cloudListLevels.GetNumberOfLevels(); i++)
        {
            PW_Level level = cloudListLevels.GetLevel(i);
            if (level == null)
                continue;
            levelList.Add(level._id);
        }

        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];

            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " (" + level.status + ") ############-");

            if (null == level)
            {
                Debug.LogError("GetParseLevelsList(); Failed!");
                continue;
            }
            
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " - " + level.likes + " ############");
            level = cloudListLevels.AddOrReplace(level);
            if (level == null)
                continue;
                
            level.cacheLocal = System.DateTime.Now;
            levelList.Remove(level._id);
        }

        // Whatever is left was not in the ranking reply and is dropped from the cache.
        foreach (string levelId in levelList)
        {
            cloudListLevels.Remove(levelId);
        }

        // Sorted by likes before saving, so the saved order matches the ranking.
        cloudListLevels.Sort( PW_ListLevels.SORT_BY.LIKE );
        cloudListLevels.SaveFile();
        Process.SendEvent("OnGetListLevelsCloudResult", true);
    }

    /// <summary>
    /// Records a play on the server for PUBLISHED, UNTESTED and CAMPAIGN levels; other statuses do
    /// nothing. The local run count goes up by one as soon as the request returns, whatever the
    /// reply, and no event is sent.
    /// </summary>
    public IEnumerator IncrementRunOnLevel(PW_Level level)
    {
        if (level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.UNTESTED || level.status == PW_Level.STATUS.CAMPAIGN)
        {
            if (debug)
                Debug.Log(">>> IncrementRunOnLevel(" + level.name + ")");

            UnityWebRequest www = UnityWebRequest.Put(url + WS_ADD_RUN + "/" + level._id, "{}");
            SetHeaders(www);
            working++;
            yield return www.Send();
            working--;
            level.runs++;
        }
    }
    
    /// <summary>
    /// Sets or clears this user's like on a PUBLISHED or UNTESTED level; other statuses return with
    /// no event. On HTTP 200 the like count comes from the reply, and the local favorites change
    /// with the like. The result arrives as OnSaveLikeResult.
    /// </summary>
    public IEnumerator SetLike(PW_Level level, bool like)
    {
        if (level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.UNTESTED)
        {
            if (debug)
                Debug.Log(">>> SetLike(" + level.name + ", " + like + ")");

            UnityWebRequest www;

            if (like)
            {
                // A like for a level already among the favorites is refused before any request,
                // with a failure event. Unliking has no matching check.
                if (Game.instance.gameData.user.favorites.Contains(level._id))
                {
                    if (debug)
                        Debug.Log("Already in favorites: Cancel");
                    Process.SendEvent("OnSaveLikeResult", false);
                    yield break;
                }
            }

            //Make the call
            
            if (debug)
                Debug.Log("Call: " + url + WS_SET_LIKE + "/" + level._id);
            if (like)
            {
                if (debug)
                    Debug.Log("Call: " + "{\"isLiked\":true}");
                www = UnityWebRequest.Put(url + WS_SET_LIKE + "/" + level._id, "{\"isLiked\":true}");
            }
            else
            {
                if (debug)
                    Debug.Log("Call: " + "{\"isLiked\":false}");
                www = UnityWebRequest.Put(url + WS_SET_LIKE + "/" + level._id, "{\"isLiked\":false}");
            }
            SetHeaders(www);
            working++;
            yield return www.Send();
            working--;
            
            if (www.error != null)
            {
                Debug.LogError("SetLike Error: "+ www.error);
                AndroidNativeFunctions.ShowToast(www.error + " (" + www.responseCode + "-17)");
                Process.SendEvent("OnSaveLikeResult", false);
                yield break;
            }
            
            // Only a 200 counts as success; any other status sends a failure event, and a 400 also
            // triggers TokenExpired.
            if (www.responseCode == 200)
            {
                if (debug)
                    Debug.Log("Response: " + www.downloadHandler.text);

                JSON_Level jsonLevelResponse = JSON_Level.CreateFromJSON(www.downloadHandler.text);
                level.likes = jsonLevelResponse.likes;
                level.myLike = like;
                // Marks the cached favorites list as stale, since the like changed it on the
                // server.
                favoritesCacheValid = false;
                if (like)
                {
                    Game.instance.gameData.user.favorites.Add(level._id);
                }
                else
                {
                    Game.instance.gameData.user.favorites.Remove(level._id);
                }

                UnityInterface.instance.saveUserRequest = true;
                Process.SendEvent("OnSaveLikeResult", true);
            }
            else
            {
                if (www.responseCode == 400)
                    TokenExpired();
                    
                Debug.Log("www.responseCode " + www.responseCode + ": " + www.downloadHandler.text);
                Process.SendEvent("OnSaveLikeResult", false);
            }
        }
    }
    
    /// <summary>
    /// Sends a difficulty vote for a PUBLISHED or UNTESTED level as {"vote":"HARD"}. When a
    /// moderator votes REJECTED, the level's description is added as the reason, giving
    /// {"vote":"REJECTED","reason":"&lt;description&gt;"}. Only HTTP 200 counts as success, and the
    /// result arrives as SetVoteResult.
    /// </summary>
    public IEnumerator SetVote(PW_Level level, Level.DIFFICULTY difficulty)
    {        
        if (level.status == PW_Level.STATUS.PUBLISHED || level.status == PW_Level.STATUS.UNTESTED)
        {
            if (debug)
                Debug.Log(">>> SetVote(" + level.name + ") = {\"vote\":\"" + difficulty + "\"}");

            UnityWebRequest www = UnityWebRequest.Put(url + WS_SET_VOTE + "/" + level._id, "{\"vote\":\"" + difficulty + ((difficulty == Level.DIFFICULTY.REJECTED) && Game.instance.gameData.user.IsModerator() ? "\",\"reason\":\"" + level.description : string.Empty) + "\"}");
            SetHeaders(www);
            working++;
            yield return www.Send();
            working--;
            if (www.error != null)
            {
                Debug.LogError("SetVote Call Error: "+ www.error);
                AndroidNativeFunctions.ShowToast("No Internet (" + www.responseCode + "-87)");
                Process.SendEvent("SetVoteResult", false);
                yield break;
            }
            
            if (www.responseCode == 200)
            {
                Process.SendEvent("SetVoteResult", true);
            }
            else
            {
                if (www.responseCode == 400)
                    TokenExpired();

                Debug.LogError("SetVote " + www.responseCode + ": " + www.downloadHandler.text);
                Process.SendEvent("SetVoteResult", false);
            }
        }
    }
    
    #endregion


    #region  Level Parsing

    /// <summary>
    /// Syncs the user's own levels with the server. A server level is imported when the local copy
    /// is missing, has no pages, has no data URL on its first page, or has a different status.
    /// Otherwise only its version is updated. Local levels the server did not return are set back
    /// to LOCAL.
    /// </summary>
    public IEnumerator GetListLevelsLocal()
    {
        if (debug)
            Debug.Log(">>> GetListLevelsLocal()");

        PW_ListLevels localListLevels = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.LOCAL, false);
        WWW www = new WWW(url + WS_GET_MY_LEVEL, null, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetListLevelsLocal " + www.error);
            Process.SendEvent("OnGetListLevelsCloudResult", false, www.error);
            yield break;
        }

        if (debug)
            Debug.Log("response=" + www.text);

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();
            
            Debug.LogError("OnGetListLevelsCloudResult " + jsonListLevels.error_code);
            Process.SendEvent("OnGetListLevelsCloudResult", false, jsonListLevels.error_code);
            yield break;
        }

        List<string> levelCacheIDList = new List<string>();
        for (int i = 0; i < localListLevels.GetNumberOfLevels(); i++)
        {
            PW_Level level = localListLevels.GetLevel(i);
            if (level == null)
                continue;
            // Levels without an id are left out, so the reset at the end never touches them.
            if (!string.IsNullOrEmpty(level._id))
                levelCacheIDList.Add(level._id);
        }

        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];

            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (debug)
                Debug.Log("############ Level retrieve " + level.name + " (" + level.status + ") " + level.version + " ############");
                
            if (null == level)
            {
                Debug.LogError("GetParseLevelsList(); Failed to get level!");
            }
            else if (level.GetNumberOfPages() == 0)
            {
                Debug.LogError("level " + level.name + " has no page!");
            }
            else
            {
                PW_Level localLevel = localListLevels.FindLevel(level._id);
                if ((localLevel == null) || (localLevel.GetNumberOfPages() == 0) || (string.IsNullOrEmpty(localLevel.GetFirstPage().dataUrl)) || (localLevel.status != level.status))
                {
                    // Deleted server levels are never imported.
                    if (level.status != PW_Level.STATUS.DELETED)
                        ImportLevel(localListLevels, level);
                }
                else
                {
                    // This branch is only reached when both statuses match, so a DELETED local
                    // copy here means the server copy is DELETED too, and the local one goes back
                    // to LOCAL.
                    localLevel.version = level.version;
                    if (localLevel.status == PW_Level.STATUS.DELETED)
                        localLevel.status = PW_Level.STATUS.LOCAL;
                }
                
                levelCacheIDList.Remove(level._id);
            }
        }

        // The ids left are local levels the server did not return; they are set back to LOCAL.
        foreach (string levelId in levelCacheIDList)
        {
            PW_Level level = localListLevels.FindLevelById(levelId);
            if (level != null)
                level.status = PW_Level.STATUS.LOCAL;
        }

        if (debug)
            Debug.Log("Save list LOCAL " + localListLevels.GetNumberOfLevels());
        localListLevels.SaveFile();
        Process.SendEvent("OnGetListLevelsCloudResult", true);
    }

    /// <summary>
    /// Copies the server level into a new local level, stores it in the local list, marks it LOCAL
    /// and starts loading its page data from its URLs. The list file is saved after each import.
    /// </summary>
    private void ImportLevel(PW_ListLevels localLevels, PW_Level level)
    {
        if (debug)
            Debug.Log("ImportLevel(" + level.name + ")");

        PW_Level newLevel = new PW_Level(level, true);
        PW_Level importedLevel = localLevels.AddOrReplace(newLevel);
        importedLevel.type = LIST_LEVEL_TYPE.LOCAL;
        importedLevel.LoadLevelDataFromGoogle();
        localLevels.SaveFile();
    }
    
    #endregion

    #region Search Level

    /// <summary>
    /// Queries published levels with a name filter, sorted by name. The results go into a new
    /// SEARCH list that is never written to file and is passed straight to
    /// GetListLevelsSearchResult.
    /// </summary>
    public IEnumerator GetListLevelsSearch(string search)
    {
        if (debug)
            Debug.Log (">>> GetListLevelsSearch(" + search + ")");
        PW_ListLevels searchListLevels = new PW_ListLevels(LIST_LEVEL_TYPE.SEARCH);

        JSON_CallParam callParam = new JSON_CallParam(1, 100);
        callParam.AddFilter("status", "PUBLISHED");
        callParam.AddFilter("name", search);

        callParam.SetSortAscending("name");
        IsValidJson(callParam.ToJson());
        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(callParam.ToJson());
        if (debug)
            Debug.Log("Call: /rest/levels/filters/ => " + callParam.ToJson());
        
        WWW www = new WWW(url + WS_LIST_LEVELS, rawData, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetListLevelsSearch " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-43)");

            Process.SendEvent("GetListLevelsSearchResult", false, www.error);
            yield break;
        }

        if (debug)
            Debug.Log("Respoonse:" + www.text);
        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            Debug.LogError("GetListLevelsSearch " + jsonListLevels.error_code);
            Process.SendEvent("GetListLevelsSearchResult", false, jsonListLevels.error_code);
            yield break;
        }

        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {
            JSON_Level jsonLevel = jsonListLevels.levels[i];

            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (null == level)
            {
                Debug.LogError("GetParseLevelsList(); Failed!");
                continue;
            }

            if (debug)
                Debug.Log("############ Level Search retrieve " + level.name + " (" + level.status + ", " + level.version + ") ############-");

            level = searchListLevels.AddOrReplace(level);
            if (level == null)
                continue;
            level.cacheLocal = System.DateTime.Now;
        }

        Process.SendEvent("GetListLevelsSearchResult", true, searchListLevels);
    }
    #endregion

    #region Get Level

    /// <summary>
    /// Looks up one level by id through the filter endpoint and returns only the first match as
    /// GetLevelSearchResult. An empty result or an unparsable level sends a failure event without
    /// data.
    /// </summary>
    public IEnumerator GetLevelSearch(string level_id)
    {
        if (debug)
            Debug.Log (">>> GetLevelSearch(" + level_id + ")");

        JSON_CallParam callParam = new JSON_CallParam(1, 100);
        callParam.AddFilter("_id", level_id);

        callParam.SetSortAscending("name");
        IsValidJson(callParam.ToJson());
        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(callParam.ToJson());
        if (debug)
            Debug.Log("Call /rest/levels/filters/ => " + callParam.ToJson());
        
        WWW www = new WWW(url + WS_LIST_LEVELS, rawData, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("Rsponse error: " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-11)");
                
            Process.SendEvent("GetLevelSearchResult", false, www.error);
            yield break;
        }
          
        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            Debug.LogError("GetLevelSearchResult " + jsonListLevels.error_code);
            Process.SendEvent("GetLevelSearchResult", false, jsonListLevels.error_code);
            yield break;
        }
        
        // No match is a failure event without data, unlike errors, which carry their text.
        if (jsonListLevels.levels.Length == 0)
        {
            Process.SendEvent("GetLevelSearchResult", false);
            yield break;
        }

        JSON_Level jsonLevel = jsonListLevels.levels[0];

        PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
        if (null == level)
        {
            Process.SendEvent("GetLevelSearchResult", false);
            yield break;
        }

        if (debug)
            Debug.Log("############ Level Search retrieve " + level.name + " (" + level.status + ", " + level.difficulty + ") ############-");

        level.cacheLocal = System.DateTime.Now;
        Process.SendEvent("GetLevelSearchResult", true, level);
    }

    /// <summary>
    /// Maps the list type to a difficulty and asks the server for one random level of it. Types not
    /// listed default to EASY, while the favorites and top-all types end at once with no event.
    /// </summary>
    public IEnumerator GetRandomLevel(LIST_LEVEL_TYPE type)
    {
        Level.DIFFICULTY difficulty = Level.DIFFICULTY.EASY;
        switch(type)
        {
            case LIST_LEVEL_TYPE.CLOUD_EASY:
            case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
                difficulty = Level.DIFFICULTY.EASY;
                break;

            case LIST_LEVEL_TYPE.CLOUD_NORMAL:
            case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
                difficulty = Level.DIFFICULTY.NORMAL;
                break;

            case LIST_LEVEL_TYPE.CLOUD_HARD:
            case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
                difficulty = Level.DIFFICULTY.HARD;
                break;

            case LIST_LEVEL_TYPE.UNTESTED:
                difficulty = Level.DIFFICULTY.UNTESTED;
                break;

            case LIST_LEVEL_TYPE.CLOUD_FAVORITES:
            case LIST_LEVEL_TYPE.CLOUD_TOP:
                yield break;
        }

        if (debug)
            Debug.Log(">>> GetRandomLevel(" + difficulty + ")");
        
        WWW www = new WWW(url + WS_RANDOM_LEVEL + difficulty, null, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("Response error: " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();
            else
                AndroidNativeFunctions.ShowToast("No Internet (" + GetResponseCode(www) + "-24)");
            Process.SendEvent("GetRandomLevelResult", false, www.error);
            yield break;
        }
          
        JSON_Level jsonLevel = JSON_Level.CreateFromJSON(www.text);
        if ((jsonLevel.error_code != null) && (jsonLevel.error_code != string.Empty))
        {
            Debug.LogError("GetLevelSearch " + jsonLevel.error_code);
            Process.SendEvent("GetRandomLevelResult", false, jsonLevel.error_code);
            yield break;
        }
        
        PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
        if (null == level)
        {
            Process.SendEvent("GetRandomLevelResult", false);
            yield break;
        }

        if (debug)
            Debug.Log("############ Level Search retrieve " + level.name + " (" + level.status + ", " + level.difficulty + ") ############-");

        level.cacheLocal = System.DateTime.Now;
        // The level takes the requested list type, so the caller can tell which list it was drawn
        // for.
        level.type = type;
        Process.SendEvent("GetRandomLevelResult", true, level);
    }

    #endregion


    #region UnratedLevel

    /// <summary>
    /// Hands out one random untested level. While the cached UNRATED list is fresh, a level is
    /// drawn from it, removed and the list saved, so each cached level is handed out at most once.
    /// Otherwise it fetches the newest untested published levels, skips ids already in
    /// StateUnratedLevel.listTestedLevels, and draws from the new list in the same way.
    /// </summary>
    public IEnumerator GetRandomLevelUnrated()
    {
        if (debug)
            Debug.Log(">>> GetRandomLevelUnrated()");

        PW_ListLevels unratedListLevels = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.UNRATED, false);
        if (true == IsCacheValid(unratedListLevels))
        {
            int nbLevels = unratedListLevels.GetNumberOfLevels();
            // Random.Range with integers excludes the upper bound, so the index always lies within
            // 0 to nbLevels - 1. IsCacheValid has already made sure the list is not empty.
            int levelIndex = UnityEngine.Random.Range(0, nbLevels);
            PW_Level level = unratedListLevels.GetLevel(levelIndex);
            unratedListLevels.Remove(levelIndex);
            unratedListLevels.SaveFile();
            if (level != null)
                Process.SendEvent("GetRandomLevelUnratedResult", true, level);
            else
                Process.SendEvent("GetRandomLevelUnratedResult", false);
            yield break;
        }

        JSON_CallParam callParam = new JSON_CallParam(1, 100);
        callParam.AddFilter("status", "PUBLISHED");
        callParam.AddFilter("difficulty", "UNTESTED");
        callParam.SetSortDescending("createdAt");
        IsValidJson(callParam.ToJson());
        byte[] rawData = System.Text.Encoding.ASCII.GetBytes(callParam.ToJson());
        if (debug)
            Debug.Log("Call /rest/levels/filters/ => " + callParam.ToJson());
        
        WWW www = new WWW(url + WS_LIST_LEVELS, rawData, getHeaders);
        working++;
        yield return www;
        working--;
        if (www.error != null)
        {
            Debug.LogError("GetRandomLevelUnrated " + www.error);
            if (GetResponseCode(www) == 400)
                TokenExpired();

            Process.SendEvent("GetRandomLevelUnratedResult", false, www.error);
            yield break;
        }

        JSON_ListLevels jsonListLevels = JSON_ListLevels.CreateFromJSON(www.text);
        if ((jsonListLevels.error_code != null) && (jsonListLevels.error_code != string.Empty))
        {
            if (GetErrorCode(jsonListLevels.error_code) == ERROR_CODE.TOKEN_EXPIRED)
                TokenExpired();

            Debug.LogError("GetRandomLevelUnrated " + jsonListLevels.error_code);
            Process.SendEvent("GetRandomLevelUnratedResult", false, jsonListLevels.error_code);
            yield break;
        }
        
        PW_ListLevels newUnratedListLevels = new PW_ListLevels(LIST_LEVEL_TYPE.UNRATED);
        
        for (int i = 0; i < jsonListLevels.levels.Length; i++) 
        {   
            JSON_Level jsonLevel = jsonListLevels.levels[i];
            
            PW_Level level = jsonLevel.GetLevel(LIST_LEVEL_TYPE.NONE, false);
            if (null == level)
            {
                Debug.LogError("GetParseLevelsList(); Failed!");
                continue;
            }

            // Levels this player has already tested are left out of the new list.
            if (StateUnratedLevel.listTestedLevels.Contains(level._id))
                continue;
             
            if (debug)
                Debug.Log("############ Level Unrtated retrieve " + level.name + " (" + level.status + ", " + level.GetFirstPage().dataUrl + ") ############-");

            level = newUnratedListLevels.AddOrReplace(level);
            if (level == null)
                continue;
                
            level.cacheLocal = System.DateTime.Now;
        }

        {
            int nbLevels = newUnratedListLevels.GetNumberOfLevels();
            // An empty result, for example when every returned level was already tested, sends a
            // failure event without data.
            if (nbLevels > 0)
            {
                int levelIndex = UnityEngine.Random.Range(0, nbLevels);
                PW_Level unratedLevel = newUnratedListLevels.GetLevel(levelIndex);
                newUnratedListLevels.Remove(levelIndex);
                // The drawn level is removed before the save, so the saved list only holds levels
                // that have not been handed out yet.
                newUnratedListLevels.SaveFile();
                Process.SendEvent("GetRandomLevelUnratedResult", true, unratedLevel);
            }
            else
            {
                Process.SendEvent("GetRandomLevelUnratedResult", false);
            }
        }
    }
    #endregion


    #region User

    /// <summary>
    /// Uploads the wallet text produced by GameFlowService as a JSON string with a PUT. It sends no
    /// event: failures are only logged, and a 400 on either path triggers TokenExpired.
    /// </summary>
    public IEnumerator SaveUserWallet()
    {
        if (debug)
            Debug.Log("SaveUserWallet()");

        // The wallet text is inserted between quotes as it is; IsValidJson reports it if the
        // result does not parse.
        string json = "{\"wallet\":\"" + GameFlowService.instance.ToString() + "\"}";
        IsValidJson(json);
        UnityWebRequest www = UnityWebRequest.Put(url + WS_SAVE_WALLET, json);
        SetHeaders(www);

        if (debug)
            Debug.Log("SaveUserWallet(): Call Param = " + json);

        working++;
        yield return www.Send();
        working--;

        if (www.error != null)
        {
            Debug.LogError("SaveUser Error=" + www.error);
            if (www.responseCode == 400)
                TokenExpired();
            yield break;
        }

        if (debug)
            Debug.Log("Response: " + www.downloadHandler.text);
        
        if (www.responseCode != 200)
        {
            Debug.LogError("www.responseCode=" + www.responseCode);
            Debug.LogError("Response: " + www.downloadHandler.text);
            if (www.responseCode == 400)
                TokenExpired();
        }
    }

    /// <summary>
    /// Uploads a snapshot of the profile: mail, country, name, year, the wallet text, and the role
    /// as its enum name. Only HTTP 200 sends SaveUserResult true; any error or other status sends
    /// false.
    /// </summary>
    public IEnumerator SaveUser()
    {
        if (debug)
            Debug.Log(">>> SaveUser()");

        JSON_User user = new JSON_User();
        user.email = Game.instance.gameData.user.mail;
        user.country = Game.instance.gameData.user.country;
        user.fullname = Game.instance.gameData.user.name;
        user.year = Game.instance.gameData.user.year;
        user.wallet = GameFlowService.instance.ToString();
        user.role = Game.instance.gameData.user.role.ToString();

        IsValidJson(user.CurrentUserToJson());
        UnityWebRequest www = UnityWebRequest.Put(url + WS_SAVE_USER, user.CurrentUserToJson());
        SetHeaders(www);
        working++;
        yield return www.Send();
        working--;
        if (www.error != null)
        {
            Debug.LogError("SaveUser Error=" + www.error);
            if (www.responseCode == 400)
                TokenExpired();
            Process.SendEvent("SaveUserResult", false);
            yield break;
        }
        
        if (debug)
            Debug.Log("Response: " + www.downloadHandler.text);
        if (www.responseCode != 200)
        {
            Debug.LogError("www.responseCode=" + www.responseCode);
            Debug.LogError("Response: " + www.downloadHandler.text);
            if (www.responseCode == 400)
                TokenExpired();
            Process.SendEvent("SaveUserResult", false);
            yield break;
        }
        
        Process.SendEvent("SaveUserResult", true);
    }
    #endregion


    #region Utility

    /// <summary>
    /// Reads the numeric status from WWW's "STATUS" response header. A line such as "HTTP/1.1 404
    /// Not Found" gives 404. It returns 0 when there are no headers or no status line, which
    /// callers treat as a generic failure.
    /// </summary>
    public static int GetResponseCode(WWW request)
    {
        int responseCode = 0;

        if (request.responseHeaders == null)
        {
            Debug.LogError("no response headers.");
        }
        else if (!request.responseHeaders.ContainsKey("STATUS"))
        {
            Debug.LogError("response headers has no STATUS.");
        }
        else
        {
            responseCode = parseResponseCode(request.responseHeaders["STATUS"]);
        }

        return responseCode;
    }

    /// <summary>
    /// Needs at least three space-separated parts, so "HTTP/1.1 200 OK" gives 200 while "HTTP/1.1
    /// 200" without a reason phrase gives 0. A failed TryParse also leaves 0.
    /// </summary>
    private static int parseResponseCode(string statusLine)
    {
        int responseCode = 0;

        string[] components = statusLine.Split(' ');
        if (components.Length < 3)
        {
            Debug.LogError("invalid response status: " + statusLine);
        }
        else if (false == int.TryParse(components[1], out responseCode))
        {
            Debug.LogError("invalid response code: " + components[1]);
        }

        return responseCode;
    }

    /// <summary>
    /// Cache lifetime in minutes, shared by every list. SaveConfig replaces it when the server
    /// sends a positive cacheLifetime.
    /// </summary>
    public static int cacheTime = 5; // In MIN

    /// <summary>
    /// A null or empty list is never fresh. Freshness is judged from the first level's cacheLocal
    /// alone. For example, a timestamp 3 minutes old with cacheTime 5 is valid, and one 6 minutes
    /// old is not.
    /// </summary>
    bool IsCacheValid(PW_ListLevels listLevels)
    {
        if ((listLevels == null) || (listLevels.GetNumberOfLevels() <= 0))
            return false;

        PW_Level firstlevel = listLevels.GetLevel(0);
        System.DateTime oldestDateCacheLocal = firstlevel.cacheLocal;

        System.TimeSpan ts = System.DateTime.Now - oldestDateCacheLocal;
        if (ts.TotalMinutes < cacheTime)
        {
            if (debug)
                Debug.Log("Cache " + listLevels.levelType + " valid for " + (cacheTime - ts.Minutes) + " more min => do not download");
            return true;
        }
        else
        {
            if (debug)
                Debug.Log("Cache " + listLevels.levelType + " invalid since " + (ts.Minutes - cacheTime) + " min => Download");
            return false;
        }
    }

    /// <summary>
    /// Applies the same three headers as getHeaders to a UnityWebRequest, reading accessToken at
    /// the moment it is called.
    /// </summary>
    private void SetHeaders(UnityWebRequest www)
    {
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("Authorization", "Bearer " + accessToken);
        www.SetRequestHeader("redirect", "0");
    }
    private void SetHeaders(WWWForm form)
    {
        form.headers["Content-Type"] = "application/json";
        form.headers["Authorization"] = "Bearer " + accessToken;
        form.headers["redirect"] = "0"; // http://answers.unity3d.com/questions/680076/downloading-large-files-with-wwwwithform.html
    }

    /// <summary>
    /// Builds a new dictionary on each read, so every WWW request gets its own headers with the
    /// token current at that moment.
    /// </summary>
    private Dictionary<string, string> getHeaders
    {
        get
        {
            headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/json";
            headers["Authorization"] = "Bearer " + accessToken;
            headers["redirect"] = "0";
            return headers;
        }
    }

    /// <summary>
    /// Always shows the toast. The status only changes when no login is running, so an expired
    /// token seen during sign-in does not restart it.
    /// </summary>
    void TokenExpired()
    {
        AndroidNativeFunctions.ShowToast("Token Expired: please restart");
        if (AuthenticateInterface.status != AuthenticateInterface.STATUS.LOGIN_IN_PROGRESS)
            AuthenticateInterface.status = AuthenticateInterface.STATUS.LOGIN_REQUEST;
    }

    /// <summary>
    /// Tries to parse the text with JsonUtility. Failures only show up inside the catch, which logs
    /// the text and reports it to analytics cut to at most 128 characters. Callers in this class
    /// ignore the returned value.
    /// </summary>
    private static bool IsValidJson(string strInput)
    {
        System.Object l_jsonObject = null;
        try
        {
            l_jsonObject = JsonUtility.FromJson<System.Object>(strInput);
        }
        catch (Exception e)
        {
            // The sign-in's password is kept out of the log and the analytics.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "\"password\":\"[^\"]*\"", "\"password\":\"\"");
            Debug.LogError("excep = " + e);
            Debug.LogError("strInput = " + strInput);
            GoogleAnalytics.LogEvent("Error", "jsonformat", strInput.Substring(0, Mathf.Min(strInput.Length, 128)));
        }
    
        return (l_jsonObject != null);
    }
    #endregion
}
