// Stands in for the channel SDKs (PlatformPlugins, SDKUnityCore, TuiSongManager's promo panels): no channel here.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PayResult { Success, Fail, Cancel, PayResultSuccess, PayResultFail }

public enum PlatformType { Wanpu, PlatformTypeYSBridge }

public enum ShareContentType { UnknowShareType_media }

public class PlatformPlugins
{
    // Billing answers unpaid. Only a test's own call may set this to PayResult.Success.
    public static PayResult PayAnswer = PayResult.Fail;

    private static PlatformPlugins instance;
    public readonly ChannelPlugins Plugins = new ChannelPlugins();

    public static PlatformPlugins Instance()
    {
        return instance ??= new PlatformPlugins();
    }
}

public class ChannelPlugins
{
    public void SDKLogin(Action<PayResult, string, string> callback)
    {
        callback(PayResult.Fail, null, null);
    }

    public void SDKLoginWX(Action<PayResult, string, string> callback)
    {
        callback(PayResult.Fail, null, null);
    }

    public void SDKShare(string title, string desc, int userid, PlatformType platform, int type, Action<PayResult> callback)
    {
        Debug.Log("SDKShare " + platform + " " + desc);
        callback(PayResult.Success);
    }

    public void SDKPay(Action<PayResult, string> callback, params string[] args)
    {
        PayResult p = PlatformPlugins.PayAnswer;
        Debug.Log("SDKPay " + string.Join(",", args) + " -> " + p);
        callback(p, p == PayResult.Success ? "支付成功" : "支付失败");
    }

    public void SDKAiBeiPay(string transid, Action<PayResult, string> callback)
    {
        callback(PayResult.Fail, "支付失败");
    }

    public void SDKMoreGame()
    {
        Debug.Log("SDKMoreGame");
    }
}

public static class SDKUnityCore
{
    public static void pay(string content)
    {
        Debug.Log("SDKUnityCore.pay " + content);
    }
}

public static class SDKUnityProtocolKeys
{
    public const string CP_ORDER_ID = "cp_order_id";
    public const string APP_NAME = "app_name";
    public const string PRODUCT_NAME = "product_name";
    public const string AMOUNT = "amount";
    public const string NOTIFY_URL = "notify_url";
    public const string PAY_CODE = "pay_code";
}

public class TuiSongManager
{
    private static TuiSongManager instance;
    public static TuiSongManager ins { get { return instance ??= new TuiSongManager(); } }

    public List<int> shown = new List<int>();

    public void ShowSPPanle(int type)
    {
        shown.Add(type);
        Debug.Log("TuiSongManager.ShowSPPanle " + type);
    }
}
