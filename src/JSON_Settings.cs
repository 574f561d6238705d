using UnityEngine;

/// <summary>
/// The server's settings: minimum version, ad delay and cost, global message, cache time (min).
/// </summary>
[System.Serializable]
public class JSON_Settings {
    public string error_code;
    public string minVersionAndroid;
    public int videoDelay;
    public int skipVideoCost;
    public string globalMessage;
    public int cacheLifetime;

    public static JSON_Settings CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<JSON_Settings>(jsonString);
    }
}
