using UnityEngine;

/// <summary>
/// A user as the server sends it (login, account creation) and as SaveUser sends it back.
/// error is set only when the server refused the call.
/// </summary>
[System.Serializable]
public class JSON_User {
    public string error;
    public string fullname;
    public string email;
    public string country;
    public int year;
    public string role;
    public string wallet;
    public string[] favorites;

    public static JSON_User CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<JSON_User>(jsonString);
    }

    public string CurrentUserToJson() {
        return JsonUtility.ToJson(this);
    }
}
