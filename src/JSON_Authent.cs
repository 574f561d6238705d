/*
 * Holds an authentication reply, an error code plus token and settings objects, read from and
 * written to JSON with Unity's JsonUtility.
 */
using UnityEngine;

[System.Serializable]
public class JSON_Authent {
    public string error_code;
    public JSON_Token token;
    public JSON_Settings settings;

    public static JSON_Authent CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<JSON_Authent>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
}
