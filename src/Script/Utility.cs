/*
 * Static helpers for the login service: Unix time, hex MD5 digests, a two-hour validity check on
 * the server's timestamp, and a coroutine that posts the login form and stores the answer in
 * LoginData. postURL is read once from the Config/server text resource. DealWWWError, if set, is
 * called on any failed login.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Controller;

public class Utility
{
    public static string postURL = Resources.Load<TextAsset>("Config/server").text.Trim();
    public static bool isTimeValid = false;
    public static bool isTimeUpdatePosted = false;
    public static UnityAction DealWWWError;

    public static long GetTimeStamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static string MD5Encrypt(string str)
    {
        using (MD5 md5 = MD5.Create())
        {
            StringBuilder sb = new StringBuilder();
            // Lower-case hex, two characters per byte, so always 32 characters for the 16-byte MD5
            // of the UTF-8 bytes.
            foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    public static void CheckTimeStamp()
    {
        long geted;
        // Valid only with a token and a parsable server timestamp less than 7200 seconds old: a
        // stamp 7199 seconds old passes, one 7200 seconds old fails.
        isTimeValid = !string.IsNullOrEmpty(LoginData.GetInstance().token)
            && long.TryParse(LoginData.GetInstance().timeStampGeted, out geted)
            && GetTimeStamp() - geted < 7200;
    }

    public static IEnumerator PostLoginService()
    {
        LoginData ld = LoginData.GetInstance();
        // With a token already held this is a refresh, so a new timestamp and digest are made
        // here. A first login sends whatever enCode and timeStamp LoginData already holds.
        bool refresh = !string.IsNullOrEmpty(ld.token);
        if (refresh)
        {
            ld.timeStamp = GetTimeStamp().ToString();
            ld.enCode = MD5Encrypt(ld.unionID + ld.publicKey + ld.timeStamp);
        }
        WWWForm form = new WWWForm();
        form.AddField("unionid", ld.unionID);
        form.AddField("nickname", ld.nickname);
        form.AddField("encode", ld.enCode);
        form.AddField("timestamp", ld.timeStamp);
        using WWW www = new WWW(postURL + "login", form);
        yield return www;

        // A transport error, unparsable JSON and a status other than SUCCESS all lead to the same
        // failure branch.
        LoginResult result = null;
        if (www.error == null)
        {
            try
            {
                result = JsonUtility.FromJson<LoginResult>(www.text);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        if (result == null || result.status != "SUCCESS")
        {
            Debug.Log("登录失败: " + (www.error ?? www.text));
            if (DealWWWError != null)
            {
                DealWWWError();
            }
            yield break;
        }

        ld.userID = result.userid;
        ld.token = result.token;
        ld.timeStampGeted = result.timestamp;
        isTimeValid = true;
        // A refresh only marks the timestamp as posted; a first login moves on to the Start scene.
        if (refresh)
        {
            isTimeUpdatePosted = true;
        }
        else
        {
            SceneManager.LoadScene("Start");
        }
    }
}
