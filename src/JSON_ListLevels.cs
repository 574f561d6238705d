using UnityEngine;

/// <summary>
/// A list of levels as the server sends it.
/// </summary>
[System.Serializable]
public class JSON_ListLevels {
    public string error_code;
    public JSON_Level[] levels = new JSON_Level[0];

    public static JSON_ListLevels CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<JSON_ListLevels>(jsonString);
    }
}
