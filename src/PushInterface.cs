/*
 * Holds the push-notification on/off state and a list of incoming push messages. Requests to
 * change the state are written to pushEnableRequest, by SwitchPush or by the native permission
 * callback, and applied one at a time in FixedUpdate, which then runs the register or unregister
 * step. AddPush only appends a message with its arrival time and an OPENING status.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PushInterface : MonoBehaviour {
    private const float speed = 2f;
    private const float delayOpen = 2.5f;
    bool debug = false;

    bool unregistred = true;

    public static PushInterface instance;

    public RectTransform dialogPosition;
    public Text dialogTitle;
    public Text dialogTexte;

    public bool pushEnable = true;
    /// <summary>
    /// -1 means no pending change, 1 asks to enable and 0 to disable; FixedUpdate consumes it and
    /// resets it to -1.
    /// </summary>
    public int pushEnableRequest = -1;
    
    enum PUSH_STATUS { OPENING, WAITING, CLOSING }
    class WaitingPush {
        public PUSH_STATUS status;
        public float time;
        public string title;
        public string texte;
    } 
    List<WaitingPush> pushList = new List<WaitingPush>();

    public float closeSwitch;
    public float openSwitch;

    void Awake() {
        if (instance != null)
            Debug.LogError("Not a null singleton!");
        instance = this;
    } // method

    void Start() {
    } // method

    public void AddPush(string title, string texte) {
        WaitingPush push = new WaitingPush();
        push.status = PUSH_STATUS.OPENING;
        push.title = title;
        push.texte = texte;
        push.time = Time.time;
        pushList.Add(push);

        if(debug)
            Debug.Log("PUSH '" + title + "' = " + texte);
    } // method

    void RegisterPush() {
        if (pushEnable == false)
            return;

        if (debug)
            Debug.Log("RegisterPush()");
    } // method

    void UnregisterPush() {
        if (debug)
            Debug.Log("UnregisterPush()");
    } // method

    void FixedUpdate() {
        if (pushEnableRequest == -1)
            return;
        pushEnable = (pushEnableRequest == 1);
        pushEnableRequest = -1;
        if (pushEnable)
            RegisterPush();
        else
            UnregisterPush();
    } // method

    public void SwitchPush() {
        if (pushEnable == true)
            pushEnableRequest = 0;
        else {
            // Enabling is requested only when the native permission call returns true; in the
            // Windows editor it returns false, so push stays off.
            if (NativeInterface.instance.AutorizePushPermissions(true))
                pushEnableRequest = 1;
        }
    } // method
} // class
