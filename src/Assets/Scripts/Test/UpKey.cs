/*
 * Checks at startup whether the installed package's signing certificate is in a built-in list.
 * After a one-second wait, init fetches a JSON flag from a URL built from SDK.GetBiaoQian(). Only
 * when the request succeeds and its auth field is true does it read the first signature's hash
 * through Android's package manager. It compares that hash with passKey and quits the application
 * when there is no match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

[DataContract]
public class ChickKey
{
    [DataMember(Order = 0)]
    public bool auth { get; set; }

    [DataMember(Order = 1)]
    public string[] whiteList { get; set; }
}

public class UpKey : MonoBehaviour
{
    private string key;
    private bool isChick = false;
    /// <summary>
    /// Entries are compared with the decimal text of a Java hashCode, so they are kept as strings.
    /// </summary>
    private string[] passKey = new string[]
    {
        "-1363447788",
        "1213731813",
    };

    string url = string.Empty;
    
    void Start()
    {
        StartCoroutine(init());
    }

    private IEnumerator init()
    {
        Debug.Log(11111);
        yield return new WaitForSeconds(1.0f);
        url = "http://label/" + SDK.GetBiaoQian() + ".json";
        WWW www = new WWW(url);
        yield return www;
        // On a request error, isChick stays false and the signature check is skipped entirely.
        if (string.IsNullOrEmpty(www.error))
        {
            string result = www.text;
            ChickKey obj = JsonUtility.FromJson<ChickKey>(result);

            isChick = obj.auth;

        }
        if (isChick)
        {
            key = GetPublicKey();
            Debug.Log(key);
            if (!CheckLocal())
            {
                Application.Quit();
            }
        }
        Debug.Log("unity:" + isChick);

    }

    private bool CheckLocal()
    {
        for (int i = 0; i < passKey.Length; i++)
        {
            if (key == passKey[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first signature's Java hashCode as decimal text, or an empty string when there
    /// are no signatures, which then matches no passKey entry.
    /// </summary>
    private string GetPublicKey()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManagerObject = jo.Call<AndroidJavaObject>("getPackageManager");

        string packageName = jo.Call<string>("getPackageName");
        int GET_SIGNATURES = packageManagerObject.GetStatic<int>("GET_SIGNATURES");

        AndroidJavaObject packageInfoObject = packageManagerObject.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
        AndroidJavaObject[] signatures = packageInfoObject.Get<AndroidJavaObject[]>("signatures");

        if (signatures != null && signatures.Length > 0)
        {
            int f = signatures[0].Call<int>("hashCode");
            return string.Empty + f;
        }
        return string.Empty;
    }
}
