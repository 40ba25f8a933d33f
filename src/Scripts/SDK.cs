/*
 * Static entry points to platform services. Most members only log, while Pay and MoreGame go
 * through PlatformPlugins.
 */
using UnityEngine;

public static class SDK
{
    public static bool yifenqian
    {
        // Stored in PlayerPrefs, and true until it is set otherwise.
        get { return PlayerPrefs.GetInt("yifenqian", 1) == 1; }
        set { PlayerPrefs.SetInt("yifenqian", value ? 1 : 0); }
    }

    public static void TDEvent(int id)
    {
        Debug.Log("SDK TDEvent " + id);
    }

    public static void TDGuanQia(int state, string level, string reason)
    {
        Debug.Log("SDK TDGuanQia " + state + " " + level + " " + reason);
    }

    public static void FuHuo()
    {
        Debug.Log("SDK FuHuo");
    }

    public static void PauseGame()
    {
        Debug.Log("SDK PauseGame");
    }

    public static void jinruShop()
    {
        Debug.Log("SDK jinruShop");
    }

    public static string GetBiaoQian()
    {
        return GloablConfig.Instance.gChannelID.ToString();
    }

    public static bool IsShowMoreGame()
    {
        return true;
    }

    public static void MoreGame()
    {
        PlatformPlugins.Instance().Plugins.SDKMoreGame();
    }

    public static void QuiteGame()
    {
        Application.Quit();
    }

    public static void Pay(int id, GameObject go)
    {
        StoreRow row = TableManager.Instance.StoreTable.GetRow(id);
        // The order number is the user id, item id and timestamp joined by underscores, for
        // example "42_3_" followed by the timestamp.
        string orderNo = LoginData.GetInstance().userID + "_" + id + "_" + Utility.GetTimeStamp();
        // The price is sent with two decimals, so 6 becomes "6.00". An id missing from the store
        // table gives a null row, which fails before this call.
        PlatformPlugins.Instance().Plugins.SDKPay((PayResult p, string info) =>
        {
            if (p == PayResult.Success)
            {
                UserData.Instance.coins += row.Coins;
                UserData.Instance.SaveData();
                // Buying the item whose Id equals the row count, the last one when ids run 1 to N,
                // turns yifenqian off.
                if (row.Id == TableManager.Instance.StoreTable.RowCount)
                {
                    yifenqian = false;
                }
                // On success, BuySuccess is sent first and then OrderBack "0". On failure, only
                // OrderBack "1" is sent.
                go.SendMessage("BuySuccess");
                go.SendMessage("OrderBack", "0");
            }
            else
            {
                go.SendMessage("OrderBack", "1");
            }
        }, row.Price.ToString("F2"), row.Name, row.Description, orderNo);
    }
}
