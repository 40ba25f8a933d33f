/// <summary>
/// A singleton holding the current channel id, Guest by default. The enum members carry explicit
/// numbers, and SDK.GetBiaoQian returns the member's name.
/// </summary>
public class GloablConfig
{
    public enum Platform
    {
        Guest = 1000,
        Android = 1001,
        IOSKuai = 1010,
        IOSKuai1 = 1011
    }

    private static GloablConfig instance;
    public static GloablConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GloablConfig();
            }
            return instance;
        }
    }

    public Platform gChannelID = Platform.Guest;
}
