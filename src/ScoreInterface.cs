/*
 * Records level wins in PlayerPrefs, keyed by level id, and grants first-win rewards. AddWin
 * queues the id in one of two queues by campaign status, and Update takes at most one id from each
 * queue per frame, increments its stored count and, when the count was zero, reports a daily win
 * or adds one diamond.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScoreInterface : MonoBehaviour {
    public static ScoreInterface instance;

    Queue<string> addWinList = new Queue<string>();
    Queue<string> addCampaignWinList = new Queue<string>();

    void Awake() {
        if (instance != null)
            Debug.LogError("Not a null singleton!");
        instance = this;
    } // method

    void Start() {
    }

    public void AddWin(PW_Level level) {
        if (level != null) {
            if(level.status == PW_Level.STATUS.CAMPAIGN)
                addCampaignWinList.Enqueue(level._id);
            else
                addWinList.Enqueue(level._id);
        } // if
    } // method

    void Update() {
        if(addWinList.Count > 0) {
            string id = addWinList.Dequeue();
            // An empty id returns from Update at once, so the campaign queue waits until the next
            // frame.
            if (id == string.Empty)
                return;

            int nb = PlayerPrefs.GetInt(id, 0);
            PlayerPrefs.SetInt(id, nb + 1);

            if (nb == 0) {
                // premier win par jour pour le défi journalier
                GameFlowService.instance.WinByDay();
            } // if
        } // if

        if(addCampaignWinList.Count > 0) {
            string id = addCampaignWinList.Dequeue();
            if (id == string.Empty)
                return;

            int nb = PlayerPrefs.GetInt(id, 0);
            PlayerPrefs.SetInt(id, nb + 1);

            if (nb == 0) {
                // one by one-shot
                GameFlowService.instance.AddDiamonds(1);
            } // if
        } // if
    } // method

    public bool IsWin(PW_Level level) {
        if (level == null)
            return false;

        // A level counts as won once any win has stored its id key.
        return PlayerPrefs.HasKey(level._id);
    } // method
} // class
