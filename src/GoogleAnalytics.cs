/*
 * Builds Google Analytics Measurement Protocol hit URLs for screen views, events and purchases,
 * and sends them from a single persistent object. Start computes the shared query fragments
 * (screen size, client ID, app name and version, locale, installer, package) once, and the static
 * Log methods glue them to per-hit parameters. Each URL goes into a capped queue rather than being
 * sent at once. FixedUpdate takes one URL per physics step and hands it to the Process coroutine,
 * which waits for the response and logs a warning on failure.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
	
public class GoogleAnalytics : MonoBehaviour
{
    /// <summary>
    /// Used only by LogTransaction; the other hit types build their tracking parameter from a local
    /// value instead.
    /// </summary>
    const string propertyID = "&tid=UA-00000000-0";

    /// <summary>
    /// Set by the first Awake, and every static Log method returns silently while it is null.
    /// </summary>
    public static GoogleAnalytics instance;
    /// <summary>
    /// These fields hold ready-made query fragments that include their leading "&amp;key=" so they
    /// can be concatenated directly. They stay null until Start runs, and a null in a C# string
    /// concatenation adds nothing, so a hit queued earlier simply lacks those parameters.
    /// </summary>
    string appName;
    string appVersion;
    string screenRes;
    string clientID;
    string culture;
    string installer;
    readonly string dataSource;

    // Package name to be added for market based referral
    string bundleID = "com.obvimex.draw.your.game";

    // We use a queue to avoid sending multiple requests at a time to the server.
    // GA requests are quite weird, they need to be sent sequancially.
    readonly Queue<string> urlQueue = new Queue<string>();


    void Awake()
    {
        // Only one instance at a time, destroy any others
        if (instance)
        {
            // A second copy, for example from reloading a scene that contains this object, removes
            // itself so only the first instance keeps sending.
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }


    void Start()
    {

        // For example, a 1080 by 1920 screen gives "&sr=1080x1920".
        screenRes = "&sr=" + Screen.width + "x" + Screen.height;
        clientID = "&cid=" + WWW.EscapeURL(NativeInterface.instance.GetAndroidID());
        appVersion = "&av=" + WWW.EscapeURL(CurrentBundleVersion.version);
        appName = "&an=" + WWW.EscapeURL("DrawYourGame");
        // This .NET culture value is the fallback, and on Android it is replaced by the Java
        // locale when that locale has the expected form.
        culture = "&ul=" + CultureInfo.CurrentCulture.ToString();

        // Add the package name for market based referral
        bundleID = "&aid=com.obvimex.draw.your.game";

        installer = string.Empty;
        // Check for type of installer
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass LocaleClass = new AndroidJavaClass("java/util/Locale");
            if (LocaleClass != null)
            {
                AndroidJavaObject curLocale = LocaleClass.CallStatic<AndroidJavaObject>("getDefault");
                if (curLocale != null)
                {
                    string curLocaleString = curLocale.Call<string>("toString");
                    // Only five-character locales such as "en_US" are accepted and become "en-US";
                    // forms such as "en" or ones with a script suffix keep the .NET value.
                    if (curLocaleString != null && curLocaleString.Length == 5)
                    {
                        culture = "&ul=" + curLocaleString.Replace("_", "-");
                    }
                }
            }

            AndroidJavaClass UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (UnityPlayerClass != null)
            {
                AndroidJavaObject CurrentActivity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
                if (CurrentActivity != null)
                {
                    AndroidJavaObject packageManager = CurrentActivity.Call<AndroidJavaObject>("getPackageManager");
                    if (packageManager != null)
                    {
                        // The installer fragment is prefixed with "&aiid=" only when a non-empty
                        // name comes back; a null or empty result stays as it is and adds nothing
                        // to the URL.
                        installer = packageManager.Call<string>("getInstallerPackageName", "com.obvimex.draw.your.game");
                        if (installer != null && installer.Length > 0)
                        {
                            installer = "&aiid=" + installer;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Sends an "appview" hit whose screen name goes in the escaped "cd" parameter.
    /// </summary>
    public static void LogScreen(string title)
    {
        if (instance == null || Game.IsDebugMode)
            return;

        title = "&cd=" + WWW.EscapeURL(title);
        string url;
        var version = "1";
        var trackingCode = "UA-00000000-0";
        var platformId = "000000000";
        url = "https://www.google-analytics.com/collect?v=" + version +
          instance.culture +
          "&t=appview" +
          instance.screenRes +
          instance.appName +
          "&a=" + platformId + 
          "&tid=" + trackingCode +
          instance.installer +
          instance.bundleID +
          instance.clientID +
          "&_u=.sB" +
          instance.appVersion +
          "&_v=ma1b3" +
          title;

        instance.Enqueue(url);
    }


    /// <summary>
    /// Strips the six-character "&amp;aiid=" prefix to return the bare installer package name, or
    /// "undefined" when no installer was found or the platform is not Android.
    /// </summary>
    public string GetInstaller ()
    {
        if (!string.IsNullOrEmpty (installer) && installer.StartsWith ("&aiid=")) {
            return installer.Substring (6);
        }
        // when bundle is not installed from market, ie. installer is empty
        return "undefined"; 
    }

    /// <summary>
    /// Sends an "event" hit with escaped category and action; the label parameter is added only
    /// when a non-empty label is given.
    /// </summary>
    public static void LogEvent(string titleCat, string titleAction, string label = "")
    {
        if (instance == null || Game.IsDebugMode)
            return;

        titleCat = "&ec=" + WWW.EscapeURL(titleCat);
        titleAction = "&ea=" + WWW.EscapeURL(titleAction);
        if (label.Length > 0)
        {
            label = "&el=" + WWW.EscapeURL(label);
        }

        string url;
        var version = "1";
        var trackingCode = "UA-00000000-0"; 
        var platformId = "000000000"; 
        url = "https://www.google-analytics.com/collect?v=" + version + 
            instance.culture +
            "&t=event" + 
            instance.screenRes +
            instance.appName +
            "&a=" + platformId + 
            "&tid=" + trackingCode +
            instance.installer +
            instance.bundleID +
            instance.clientID +
            "&_u=.sB" +
            instance.appVersion +
            "&_v=ma1b3" +
            titleCat +
            titleAction +
            label;

        instance.Enqueue(url);
    }


    /// <summary>
    /// Sends a "transaction" hit with the id, revenue, currency and a single product, marked as a
    /// purchase; the locale and debug-mode checks match the other hits.
    /// </summary>
    public static void LogTransaction(string transactionID, string productID, decimal revenue, string currency)
    {
        if (instance == null || Game.IsDebugMode)
            return;

        transactionID = "&ti=" + WWW.EscapeURL(transactionID);
        var type = "&t=transaction";
        // The revenue is written with a decimal point whatever the device's culture, e.g. "&tr=1.99".
        var totalRevenue = string.Format("&tr=" + revenue.ToString(CultureInfo.InvariantCulture));
        var currencyCode = "&cu=" + currency;
        var productAction = "&pa=purchase";

        productID = "&pr1id="+ productID;			

        string url;
        var version = "1";

        url = "https://www.google-analytics.com/collect?v=" + version + 
            type +  
            transactionID +
            totalRevenue +
            currencyCode +
            productAction +
            productID +
            instance.screenRes +
            instance.appName +
            propertyID +
            instance.installer +
            instance.bundleID +
            instance.clientID +
            instance.appVersion;

        instance.Enqueue(url);

    }


    /// <summary>
    /// Yielding the WWW suspends the coroutine until the request finishes, after which the error
    /// and the STATUS header are checked and the request is disposed either way.
    /// </summary>
    System.Collections.IEnumerator Process(WWW www)
    {
        // Wait for request response
        yield return www;

        if (www.error == null)
        {
            // Send complete
            if (www.responseHeaders.ContainsKey("STATUS"))
            {
                // Only this exact status line counts as success; any other status line is logged
                // as a warning.
                if (www.responseHeaders["STATUS"] == "HTTP/1.1 200 OK")
                {
                    // Success
                }
                else
                {
                    Debug.LogWarning(www.responseHeaders["STATUS"]);
                }
            }
            else
            {
                Debug.LogWarning("Event failed to send to Google");
            }
        }
        else
        {
            Debug.LogWarning(www.error);
        }

        www.Dispose();
    }


    /// <summary>
    /// Once 20 URLs are waiting, new hits are dropped and the older ones already queued are kept.
    /// </summary>
    void Enqueue(string url)
    {
        // If it's too long, we're probably not getting through - don't allow additional attempts later, otherwise
        // the backlog will be just resending old information.
        if (urlQueue.Count < 20)
        {
            urlQueue.Enqueue(url);
        }
    }



    /// <summary>
    /// At most one request starts per fixed step, so a burst of hits is spread out over the physics
    /// timestep. The next request does not wait for the previous response, so two requests can be
    /// in flight at once.
    /// </summary>
    void FixedUpdate()
    {
        // Check for stuff in the queue
        if (urlQueue.Count > 0)
        {
            string url = urlQueue.Dequeue();
            WWW www = new WWW(url);
            StartCoroutine(Process(www));
        }
    }
}
