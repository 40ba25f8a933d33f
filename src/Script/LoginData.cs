/// <summary>
/// A lazily created singleton of plain login fields. publicKey has a built-in default, which
/// Scenes.Setup passes to the GameServer.
/// </summary>
public class LoginData
{
    private static LoginData instance;
    public static LoginData GetInstance()
    {
        if (instance == null)
        {
            instance = new LoginData();
        }
        return instance;
    }

    public string unionID;
    public string nickname;
    public string enCode;
    public string timeStamp;
    public string publicKey = "hcrss2017key";
    public int userID;
    public string token;
    public string timeStampGeted;
    public string test = string.Empty;
}
