/// <summary>
/// The token part of the login reply: the access token, when it expires, and the user.
/// </summary>
[System.Serializable]
public class JSON_Token {
    public string accessToken;
    public string expires;
    public JSON_User user;
}
