/*
 * Shows a video dialog and plays a video full screen from a direct MP4 stream. OpenDialog either
 * offers the tutorial video or an unlock step; unlocking shows a rewarded ad and hides the lock
 * icon, after which Play resolves the stream URL through RequestVideo and hands it to the handheld
 * movie player. The stream height comes from the "videoSize" preference, 360 by default.
 */
using UnityEngine;
using YoutubeExtractor;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.UI;

public class YoutubeInterface : MonoBehaviour {
    const string VIDEO_URL_CREATE = "kNY5aWl-FkE";

    public int videoSize = 360;

    public GameObject dialogVideoYoutube;
    public Text Text_title;
    public Text Text_no;
    public GameObject Button_unlockYoutube;
    public GameObject Button_playYoutube;

    public GameObject lockedIcon;
    string videoUrl;

    public static YoutubeInterface instance;

    void Awake() {
        instance = this;
    }

    void Start() {
        videoSize = PlayerPrefs.GetInt("videoSize", 360);
    }

    public void OpenDialog(bool create) {

        if (create) {
            videoUrl = VIDEO_URL_CREATE;

            Text_title.text = Local.Get("WATCH TUTORIAL");
        }
        else {
            Text_title.text = Local.Get("UNLOCK HELP");
        }

        // Create mode shows only the play button and the other mode only the unlock button.
        Button_unlockYoutube.SetActive(!create);
        Button_playYoutube.SetActive(create);

        dialogVideoYoutube.SetActive(true);

        Text_no.text = Local.Get("NO");

        Game.Punch(dialogVideoYoutube);
    } // method

    public void OnClick_Unlock() {
        // The lock icon is hidden before the ad runs, so later Play calls go straight to playback
        // whatever the ad result.
        lockedIcon.SetActive(false);
        dialogVideoYoutube.SetActive(false);

        UnityAdsInterface.instance.ShowInterstitial("rewardedVideo");
    } // method


    public void Play(string url = null) {
        if(!String.IsNullOrEmpty(url))
            videoUrl = url;

        // While the lock icon is shown, Play opens the unlock dialog instead; any url passed in is
        // still stored for later.
        if (lockedIcon.activeInHierarchy) {
            OpenDialog(false);
        } else {
            AndroidNativeFunctions.ShowToast("Loading video... Please wait.");
            dialogVideoYoutube.SetActive(false);

            GoogleAnalytics.LogEvent("Video", videoUrl, string.Empty);

            try {
                Handheld.PlayFullScreenMovie(RequestVideo(videoUrl, videoSize), Game.instance.PW_Red);
            }
            catch (Exception e) {
                // No stream of the chosen height, or the video's page could not be read.
                Debug.LogError("Video " + videoUrl + ": " + e.Message);
            }            
        }
    }

    public void Stop() {
        dialogVideoYoutube.SetActive(false);
    } // method


    public string RequestVideo(string urlOrId, int quality) {
        // This replaces the process-wide certificate callback used by later HTTPS requests too.
        ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
        Uri uriResult;
        bool isUrl = Uri.TryCreate(urlOrId, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        // Anything that is not an absolute http or https address is taken as a video id, e.g.
        // "abc" is appended to the watch-page address.
        if (!isUrl) {
            urlOrId = "https://youtube.com/watch?v=" + urlOrId;
        }
        var videoInfos = DownloadUrlResolver.GetDownloadUrls(urlOrId, false);
        VideoInfo bestVideo = null;
        foreach (var info in videoInfos) {
            // Takes the first MP4 stream whose height equals quality exactly; bestVideo stays null
            // when there is no such stream, and Play reports it.
            if (info.VideoType == VideoType.Mp4 && info.Resolution == quality) {
                bestVideo = info;
                break;
            }
        }
        if (bestVideo.RequiresDecryption) {
            DownloadUrlResolver.DecryptDownloadUrl(bestVideo);
        }
        return bestVideo.DownloadUrl;
    } // method

    /// <summary>
    /// Accepts a server certificate only when there are no policy errors.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
        return sslPolicyErrors == SslPolicyErrors.None;
    } // method
}
