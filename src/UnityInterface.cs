/*
 * Defers PlayerPrefs writes, campaign score updates and user saves to the main loop: callers
 * enqueue work or set saveUserRequest, and Update applies at most one score and one preference per
 * frame, then saves the user if asked. It also offers a static log that writes to a file, the
 * Unity console and an in-memory text that SendLog puts in a mail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class UnityInterface : MonoBehaviour {
    public static UnityInterface instance;
    public static string logcat = string.Empty;
    static StreamWriter streamLog = null;
    public bool saveUserRequest = false;

    struct Staging {
        public string stage;
        public float score;
    }
    Queue<Staging> listQueue = new Queue<Staging>();

    enum TYPE { TYPE_INT, TYPE_STRING }
    /// <summary>
    /// Value is boxed as object and cast back in Update by the type tag, so a tag that disagrees
    /// with the stored value makes the cast throw.
    /// </summary>
    struct Prefs {
        public string key;
        public object value;
        public TYPE type;
    }
    Queue<Prefs> listPrefs = new Queue<Prefs>();

    public static void LogMe(string text) {
        // The file is opened on first use and begins with a separator line; each text is flushed
        // right away.
        if(streamLog == null) {
            streamLog = new StreamWriter(Application.persistentDataPath + "/talsator.txt");
            streamLog.WriteLine("-------------------------------");
        }
        if (streamLog != null) {
            streamLog.WriteLine(text);
            streamLog.Flush();
        }
        Debug.Log(text);
        // Texts are joined with no separator, so SendLog sends them as one run-on string.
        logcat += text;
    } // method

    public static void SendLog() {
        // The log text is escaped for the URL, spaces as %20 (a mail body takes '+' as it is).
        Application.OpenURL("mailto:support@studio.example?subject=logcat&body=" + WWW.EscapeURL(logcat).Replace("+", "%20"));
    } // method

    void Awake() {
        if (instance != null) {
            Debug.LogError("Not a null singleton!");
            // A second instance logs and leaves the first one as the singleton.
            return;
        }
        instance = this;
    } // method

    public void SetPrefsInt(string key, int value) {
        Prefs p;
        p.key = key;
        p.value = value;
        p.type = TYPE.TYPE_INT;
        listPrefs.Enqueue(p);
    } // method

    public void SetPrefsString(string key, string value) {
        Prefs p;
        p.key = key;
        p.value = value;
        p.type = TYPE.TYPE_STRING;
        listPrefs.Enqueue(p);
    } // method

    public void SetNewScore(string stage, float score) {
        Staging s;
        s.stage = stage;
        s.score = score;
        listQueue.Enqueue(s);
    } // method

    public bool IsWorking() {
        return listQueue.Count > 0;
    } // method

    void Update() {
        if(listQueue.Count > 0) {
            Staging s = listQueue.Dequeue();
            Game.instance.gameData.user.campaign.SetNewScore(s.stage, s.score);
        } // if

        if(listPrefs.Count > 0) {
            Prefs p = listPrefs.Dequeue();
            switch(p.type) {
            case TYPE.TYPE_INT:
                PlayerPrefs.SetInt(p.key, (int)p.value);
                break;

            case TYPE.TYPE_STRING:
                PlayerPrefs.SetString(p.key, (string)p.value);
                break;
            } // switch
        } // if

        if (saveUserRequest) {
            saveUserRequest = false;
            Game.instance.gameData.user.Save();
        }
    } // method
} // class
