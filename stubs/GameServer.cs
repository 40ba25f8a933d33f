// Stands in for the game's server: login, share and nickname calls over HTTP on 127.0.0.1, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class GameServer
{
    private class User
    {
        public string unionid, nickname, token;
        public DateTime shareDay;
    }

    private readonly string publicKey;
    private readonly List<User> users = new List<User>();
    private HttpListener listener;

    public GameServer(string publicKey)
    {
        this.publicKey = publicKey;
    }

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        HttpListener l = listener;
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Reply(c));
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Reply(HttpListenerContext c)
    {
        Dictionary<string, string> f = new Dictionary<string, string>();
        string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
        foreach (string kv in body.Split('&'))
        {
            int i = kv.IndexOf('=');
            if (i > 0)
            {
                f[WebUtility.UrlDecode(kv.Substring(0, i))] = WebUtility.UrlDecode(kv.Substring(i + 1));
            }
        }
        string answer;
        try
        {
            lock (users)
            {
                answer = Answer(c.Request.Url.AbsolutePath.Trim('/'), f);
            }
        }
        catch (Exception)
        {
            answer = Fail("请求错误");
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        c.Response.ContentType = "application/json; charset=utf-8";
        c.Response.ContentLength64 = bytes.Length;
        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        c.Response.Close();
    }

    private static string Fail(string msg)
    {
        return "{\"status\":\"FAIL\",\"msg\":\"" + msg + "\"}";
    }

    private string Answer(string path, Dictionary<string, string> f)
    {
        if (path == "login")
        {
            string unionid = f.GetValueOrDefault("unionid", "");
            string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(unionid + publicKey + f.GetValueOrDefault("timestamp", "")))).ToLowerInvariant();
            if (f.GetValueOrDefault("encode") != md5)
            {
                return Fail("校验失败");
            }
            int id = users.FindIndex(x => x.unionid == unionid);
            if (id < 0)
            {
                users.Add(new User { unionid = unionid, nickname = f.GetValueOrDefault("nickname") });
                id = users.Count - 1;
            }
            users[id].token = Guid.NewGuid().ToString("N");
            return "{\"status\":\"SUCCESS\",\"userid\":" + (10001 + id) + ",\"token\":\"" + users[id].token
                + "\",\"timestamp\":\"" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "\"}";
        }
        if (path != "findUserTodayShareInfo" && path != "shareResult" && path != "updateusername")
        {
            return Fail("unknown");
        }
        int n = int.Parse(f.GetValueOrDefault("userid", "0")) - 10001;
        if (n < 0 || n >= users.Count || users[n].token != f.GetValueOrDefault("token"))
        {
            return Fail("令牌无效");
        }
        User u = users[n];
        bool shared = u.shareDay == DateTime.Today;
        if (path == "findUserTodayShareInfo")
        {
            return "{\"isexist\":" + (shared ? 1 : 0) + "}";
        }
        if (path == "shareResult")
        {
            if (shared)
            {
                return Fail("今日已分享");
            }
            u.shareDay = DateTime.Today;
            return "{\"coincount\":20}";
        }
        u.nickname = Encoding.UTF8.GetString(Convert.FromBase64String(f["username"].Replace(' ', '+')));
        return "{\"status\":\"SUCCESS\"}";
    }
}
