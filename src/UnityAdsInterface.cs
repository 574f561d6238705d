using UnityEngine;
using System;

public class UnityAdsInterface : MonoBehaviour {
    private bool debug = false;
    private float unlockingDelay;

    public enum STATUS { READY, SHOWING }
    public static STATUS status;

    public static UnityAdsInterface instance;

    public static  int videoDelay = 300;
    public static int skipVideoCost = 5;
    DateTime previousCall;

    public GameObject imageDark;
    public GameObject buttonDestDiamond;

    [SerializeField]
    private string iosGameId;
    [SerializeField]
    private string androidGameId;
    [SerializeField]
    private bool enableTestMode;

    void Awake() {
        instance = this;
        previousCall = DateTime.Now;
    } // method

    void Start() {
        #if UNITY_IOS
        string gameId = iosGameId;
        #elif UNITY_ANDROID
        string gameId = androidGameId;
        #else
        string gameId = null;
        #endif

        UnityEngine.Advertisements.Advertisement.debugLevel = UnityEngine.Advertisements.Advertisement.DebugLevel.None;

        // Make sure the game ID is valid for the appropriate platform.
        if (string.IsNullOrEmpty(gameId)) {
            Debug.LogError("Failed to initialize Unity Ads. Game ID is null or empty.");
        } // if
        // Make sure Unity Ads is supported at runtime.
        else if (!UnityEngine.Advertisements.Advertisement.isSupported) {
            Debug.LogWarning("Unable to initialize Unity Ads. Platform not supported.");
        } // if
        // Make sure Unity Ads is not already initialized.
        else if (UnityEngine.Advertisements.Advertisement.isInitialized) {
            Debug.Log("Unity Ads is already initialized.");
        } // if
        else {
            // Initialize Unity Ads.
            Debug.Log(string.Format("Initialize Unity Ads using Game ID {0} with Test Mode {1}.", gameId, (enableTestMode ? "enabled" : "disabled")));
            UnityEngine.Advertisements.Advertisement.Initialize(gameId, enableTestMode);
        }
        status = STATUS.READY;

        imageDark.SetActive(false);
    } // method

    public int TimeToWait() {
        TimeSpan t = DateTime.Now - previousCall;
        int sec = videoDelay - (int)t.TotalSeconds;
        return sec;
    } // method

    public bool IsInterstitialReady(string zoneId) {
        if (zoneId == "video" && TimeToWait() > 0) {
            if (debug)
                Debug.Log("Delay not reach " + TimeToWait());
            return false;
        }

        return UnityEngine.Advertisements.Advertisement.IsReady(zoneId);
    } // method

    public int PreviousPubTime() {
        return (int)(DateTime.Now - previousCall).TotalSeconds;
    } // method

    public void ShowInterstitial(string zoneId) {
        GoogleAnalytics.LogEvent("Pub", "Video", string.Empty);
        previousCall = DateTime.Now;

        if (debug)
            Debug.Log("Show interstitiel now");

        UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
        options.resultCallback = HandleShowResult;
        UnityEngine.Advertisements.Advertisement.Show(zoneId, options);

        imageDark.SetActive(false);
        status = STATUS.SHOWING;
    } // method

    void HandleShowResult(UnityEngine.Advertisements.ShowResult result) {
        status = STATUS.READY;
        switch (result) {
        case UnityEngine.Advertisements.ShowResult.Finished:
            GoogleAnalytics.LogEvent("Pub", "VideoAds completed", string.Empty);
            IAPInterface.instance.CheckVideoToWin();
            if (debug) {
                Debug.Log("Video completed");
            }
            break;
        case UnityEngine.Advertisements.ShowResult.Skipped:
            GoogleAnalytics.LogEvent("Pub", "VideoAds was skipped", string.Empty);
            if (debug) {
                Debug.Log("Video was skipped.");
            }
            break;
        case UnityEngine.Advertisements.ShowResult.Failed:
            GoogleAnalytics.LogEvent("Pub", "VideoAds failed to show", string.Empty);
            if (debug) {
                Debug.Log("Video failed to show.");
            }
            break;
        }
    }

} // class
