/*
 * Keeps the list of selectable player prefabs and maps a player type to its PlayerControlMario,
 * with wrap-around next and previous lookups for a character picker. Awake builds the list once
 * from playerPrefabs, so later lookups see only the prefabs admitted then. FindCurrentPlayer picks
 * the chosen type once character choice is unlocked, otherwise a seasonal or flow-given default.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerInterface : MonoBehaviour {
    bool debug = false;

	public const PLAYER_TYPE DEFAULT_PLAYER_TYPE = PLAYER_TYPE.STICKMAN;

	public UnityEngine.Object[] playerPrefabs;
    List<PlayerControlMario> playerList = new List<PlayerControlMario>();

    public static PlayerInterface instance;

	void Awake() {
        if (instance != null)
            Debug.LogError("Not a null singleton!");
        instance = this;

        UpdatePlayerList();
	} // method

    private void UpdatePlayerList() {
        playerList.Clear();

        foreach(UnityEngine.Object spririteObject in playerPrefabs) {
            GameObject sprite = spririteObject as GameObject;
            if (sprite == null)
                continue;

            PlayerControlMario pcm = sprite.GetComponent<PlayerControlMario>();
            if (pcm == null)
                continue;

            // A prefab is admitted when its scope is ALL, ANDROID_ONLY or PAID_ONLY, when it is
            // IOS_ONLY on the iPhone player, when it has the Christmas scope inside the period, or
            // when any other scope has a PlayerPrefs key equal to its type name.
            if((pcm.scope == PLAYER_SCOPE.IOS_ONLY && Application.platform == RuntimePlatform.IPhonePlayer)
             || (pcm.scope == PLAYER_SCOPE.ANDROID_ONLY)
             || (pcm.scope == PLAYER_SCOPE.ALL)
             || (pcm.scope == PLAYER_SCOPE.PAID_ONLY)
             || (pcm.scope == PLAYER_SCOPE.PERIOD_CHRISTMAS && IsChristmasPeriod())
             || (pcm.scope != PLAYER_SCOPE.PERIOD_CHRISTMAS && PlayerPrefs.HasKey(pcm.type.ToString())))

                playerList.Add(pcm);
        } // foreach
    } // method

    public bool IsChristmasPeriod() {
        DateTime date = DateTime.Now;
        // True from 23 to 26 December inclusive, by local time.
        return date.Month == 12 && DateTime.Now.Day > 22 && DateTime.Now.Day < 27;
    }

    public PlayerControlMario FindCurrentPlayer() {

        PLAYER_TYPE type = PLAYER_TYPE.STICKMAN;

        if (GameFlowService.instance.IsUnlocked(FLOW.CHOOSE_CHARACTER))
            type = Game.instance.gameData.playerType;
        else if (IsChristmasPeriod())
            type = PLAYER_TYPE.NOEL;
        else
            type = GameFlowService.instance.GetCurrentPlayerType();
                
        return FindPlayer(type);
    } // method

    int FindPlayerIndex(PLAYER_TYPE playerType) {
        for (int i = 0; i < playerList.Count; i++) {
            PlayerControlMario pcm = playerList[i];
            if (pcm.type == playerType) {
                return i;
            } // if
        } // for

        // A missing type is logged and index 0 returned, so callers fall back to the first player;
        // that index needs at least one entry in the list.
        Debug.LogError("Cannot Find Player index " + playerType + " (" + playerList.Count + ")");
        return 0;
    } // method

    public PlayerControlMario FindPlayer(PLAYER_TYPE playerType) {
        int index = FindPlayerIndex(playerType);
        if(index < 0) {
            Debug.LogError("Cannot Find Player " + playerType);
            return playerList[0];
        }

        if (index < playerList.Count)
            return playerList[index];

        Debug.LogError("Cannot Find Player " + playerType + " out of range");
        return playerList[0];
    } // method

    public PlayerControlMario FindPlayerTypeNext(PLAYER_TYPE playerType) {
        int index = FindPlayerIndex(playerType);
        if(index < 0)
            return playerList[0];

        // The last entry wraps to the first, e.g. with three players index 2 gives playerList[0].
        if (index == playerList.Count - 1)
            return playerList[0];

        index ++;
        if (index < playerList.Count)
            return playerList[index];

        return playerList[0];
    } // method

    public PlayerControlMario FindPlayerTypePrevious(PLAYER_TYPE playerType) {
        int index = FindPlayerIndex(playerType);
        if(index < 0)
            return playerList[0];

        // The first entry wraps to the last, e.g. with three players index 0 gives playerList[2].
        if (index == 0)
            return playerList[playerList.Count - 1];

        index --;
        if (index < playerList.Count)
            return playerList[index];

        return playerList[0];
    } // method
} // class
