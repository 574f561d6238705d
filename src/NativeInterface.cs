/*
 * Bridges the game to the Android activity over JNI: it calls into the activity for permissions,
 * photo capture or picking, sharing, alarms and logging, and receives results back through public
 * callback methods. The Unity player class and current activity are resolved lazily and cached in
 * static fields by CheckJNIInit, which every native call goes through; in the Windows editor it
 * returns false and each call returns its default instead. TakePhoto and PickImage store the
 * result delegate on the singleton before calling the activity, and the crop, failure and
 * permission callbacks later report through that stored delegate.
 */
using UnityEngine;

public class NativeInterface : MonoBehaviour {
    bool debug = false;

    /// <summary>
    /// Set in Awake; other code reaches this component through the instance property.
    /// </summary>
    static NativeInterface _instance = null;
    static AndroidJavaClass _activityClass = null;
    static AndroidJavaObject _activityObject = null;

    public delegate void OnCrop(bool success, string filePath);
    OnCrop onCrop;

    public delegate void OnActionShare(bool success);
    OnActionShare onActionShare;

    /// <summary>
    /// Stays empty in the Windows editor, or when the content resolver or the Settings.Secure class
    /// cannot be obtained.
    /// </summary>
    string androidID = string.Empty;

    /// <summary>
    /// Awake needs the activity already resolved by SetCallbackObject, because the content resolver
    /// is read from _activityObject directly afterwards; in the Windows editor it reads nothing.
    /// </summary>
    public void Awake() {
        _instance = this;

        // Registers the "~Scripts" object name with the activity through its setCallbackObject
        // method.
        SetCallbackObject("~Scripts");

        // android id (none in the Windows editor, where no activity is resolved)
        if (!CheckJNIInit())
            return;
        AndroidJavaObject contentResolver = _activityObject.Call<AndroidJavaObject>("getContentResolver");
        if (contentResolver == null)
            return;

        AndroidJavaClass settingsSecureClass = new AndroidJavaClass("android.provider.Settings$Secure");
        if (settingsSecureClass == null)
            return;

        androidID = settingsSecureClass.CallStatic<string>("getString", contentResolver, "android_id");
    } // method

    public static NativeInterface instance {
        get {
            if (_instance == null) {
                Debug.LogError("uninitialized instance");
                _instance = new NativeInterface();
                NativeInterface.SetCallbackObject("~Scripts");
            } // if
            return _instance;
        }
    } // method

    static void SetCallbackObject(string objectName) {
        if (!CheckJNIInit())
            return;
        _activityObject.Call("setCallbackObject", objectName);
    } // method

    /// <summary>
    /// Returns false only in the Windows editor; elsewhere it resolves the UnityPlayer class and
    /// its currentActivity once and reuses them, so later calls skip the JNI lookups.
    /// </summary>
    static bool CheckJNIInit() {
        if (Application.platform == RuntimePlatform.WindowsEditor)
            return false;

        if (_activityClass == null)
            _activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        if (_activityObject == null)
            _activityObject = _activityClass.GetStatic<AndroidJavaObject>("currentActivity");

        return true;
    }


    public bool AutorizePushPermissions(bool requestPermission) {
        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("authorizePushPermission", requestPermission);
    } // method

    public bool AutorizeCameraPermissions(bool run) {
        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("autorizeCameraPermissions", run);
    } // method

    public bool AutorizeStoragePermissions() {
        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("autorizeStoragePermissions");
    } // method

    public bool CheckCameraPermissions() {
        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("checkCameraPermissions");
    } // method

    public bool CheckStoragePermissions() {
        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("checkStoragePermissions");
    } // method

    public bool TakePhoto(OnCrop _onCrop) {
        if (!CheckJNIInit())
            return false;

        // Stored on the singleton so that the onCropSucceed and failure callbacks, which run
        // later, report to this delegate.
        instance.onCrop = _onCrop;
        return _activityObject.Call<bool>("takePicture");
    } // method

    public string GetUrlScheme() {
        if (!CheckJNIInit())
            return string.Empty;
        return _activityObject.Call<string>("getUrlScheme");
    } // method

    public string GetAndroidID() {
        return androidID;
    } // method

    public bool PickImage(OnCrop _onCrop) {
        if (!CheckJNIInit())
            return false;

        instance.onCrop = _onCrop;

        if (_onCrop == null)
            Debug.LogError("PickImage: _onCrop == null");

        return _activityObject.Call<bool>("pickImage");
    } // method

    /// <summary>
    /// The toast and the analytics event are issued before the JNI check, so they happen even when
    /// no activity is available and false is returned.
    /// </summary>
    bool Share(string urlScheme, string title, string body, string action, string urlImg) {
        if (debug)
            Debug.Log("Share(" + urlScheme + ", " + title + ", " + body + ", " + action + ", " + urlImg + ")");

        AndroidNativeFunctions.ShowToast("Please wait...");

        GoogleAnalytics.LogEvent("Invites", "Send", string.Empty);

        if (!CheckJNIInit())
            return false;
        return _activityObject.Call<bool>("share", urlScheme, title, body, action, urlImg);
    } // method

    public static void JNILog(string tag, string message) {
        if (!CheckJNIInit())
            return;
        _activityObject.Call("log", tag, message);
    } // method

    //----------
    // callback
    //----------
    public void onAuthorizePushPermissionResult(string success) {
        // "C-OK" only queues an enable request that PushInterface applies in its next FixedUpdate;
        // "C-NOK" switches push off directly; any other string is logged as an error and changes
        // nothing.
        if (success == "C-OK")
            PushInterface.instance.pushEnableRequest = 1;
        else if(success == "C-NOK")
            PushInterface.instance.pushEnable = false;
        else
            Debug.LogError("Failed onAuthorizePushPermissionResult " + success);
    } // method

    public void onPermission(string result) {
        switch (result) {
        case "Camera":
            // A "Camera" result retries the photo action only while the current process state is
            // exactly StateBuildSelectSource; in any other state nothing is reported to the stored
            // delegate.
            if (Process.stateProcess.GetType() == typeof(StateBuildSelectSource)) {
                StateBuildSelectSource cbs = Process.stateProcess as StateBuildSelectSource;
                if(cbs != null)
                    cbs.OnClickPhotoUnity();
            }
            break;
        // Each denial shows a localized toast and reports failure with a null path to the delegate
        // saved by TakePhoto or PickImage.
        case "NO_CAM":
            AndroidNativeFunctions.ShowToast(Local.Get("Camera Permissions access denied"), false);
            instance.onCrop(false, null);
            break;
        case "NO_EXT":
            AndroidNativeFunctions.ShowToast(Local.Get("Storage Permissions access denied"), false);
            instance.onCrop(false, null);
            break;
        default:
            AndroidNativeFunctions.ShowToast(Local.Get("Permissions access denied"), false);
            instance.onCrop(false, null);
            break;
        } // switch
    } // method
    

    public void onCropSucceed(string filePath) {
        if (debug)
            Debug.Log("onCropSucceed: " + filePath);
        instance.onCrop(true, filePath);
    } // method

    public void onCropFailed() {
        Debug.Log("onCropFailed");
        instance.onCrop(false, null);
    } // method

    public void onTakePhotoFailed() {
        Debug.Log("onTakePhotoFailed: ");
        instance.onCrop(false, null);
    } // method

    public void onPickImageFailed() {
        Debug.Log("onPickImageFailed");
        instance.onCrop(false, null);
    } // method

    public void onActionShareSucceed() {
        Debug.Log("onActionShareSucceed");
    } // method

    public void onActionShareFailed() {
        Debug.Log("onActionShareFailed");
    } // method

    /// <summary>
    /// Calls the activity's setAlarm with the id, texts and delay unchanged; removeAlarm takes the
    /// same id.
    /// </summary>
    public void setAlarm(int id, string title, string msg, int delay) {
        if (debug)
            AndroidNativeFunctions.ShowToast("Set Alarm " + id + " in " + delay);

        if (!CheckJNIInit())
            return;
        _activityObject.Call("setAlarm", id, title, msg, delay);
    } // method

    public void removeAlarm(int id) {
        if (debug)
            AndroidNativeFunctions.ShowToast("Remove Alarm");

        if (!CheckJNIInit())
            return;
        _activityObject.Call("removeAlarm", id);
    } // method

    public void setError(string errorMsg) {
        GoogleAnalytics.LogEvent("Error", "FileNotFound", errorMsg);
        Debug.Log(errorMsg);
    } // method

    public void Share(PW_Level level, bool mine) {
        // The deep link joins the level id and the current user's name, separated by a slash,
        // after the app's own scheme.
        string deepLink = "dyg://" + level._id + "/" + Game.instance.gameData.user.name;

        string title;
        string message;

        if (mine) {
            title = Local.Get("Check out my world on Draw Your Game!");
            // The %s in the localized sentence is replaced by the level name wrapped in double
            // quotes.
            message = Local.Get("Hi") + "\n" + Local.Get("I draw a wonderful world on DrawYourGame named %s try it now", "\"" + level.name + "\"");
        }
        else {
            title = Local.Get("Come and try this world on 'Draw Your Game'!");
            message = Local.Get("Hi") + "\n" + Local.Get("I just played a super cool world on 'Draw Your Game' named %s, come and try it now!", "\"" + level.name + "\"");
        }

        string buttonText = Local.Get("PLAY!");
        string urlImg = level.thumb_url;
        
        // The message is cut to its first 100 characters, e.g. a 130-character text keeps
        // characters 0 to 99, and the cut may fall inside a word.
        if(message.Length > 100)
            message = message.Substring(0, 100);

        Share(deepLink, title, message, buttonText, urlImg);
    } // method
} // class
