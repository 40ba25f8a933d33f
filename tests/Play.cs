using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the host does: the example's scenes, its commands, a fresh player each time.
static class Play
{
    public static List<string> Log = new List<string>();
    static bool ready;

    // a new player (saved values given as key, value pairs) that starts the game at the Login scene
    public static void Start(params object[] prefs)
    {
        // The one-time setup: a prefs file in the temp folder, the log hook and the scenes.
        if (!ready)
        {
            ready = true;
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "archer-tests-prefs.json");
            Engine.Log = s => Log.Add(s);
            Scenes.Setup();
        }
        Engine.Reset();
        Log.Clear();
        PlayerPrefs.DeleteAll();
        // Prefs come in key, value pairs: a string value is stored as a string, anything else must
        // be an int. An odd count or another type throws.
        for (int i = 0; i < prefs.Length; i += 2)
        {
            if (prefs[i + 1] is string s) PlayerPrefs.SetString((string)prefs[i], s);
            else PlayerPrefs.SetInt((string)prefs[i], (int)prefs[i + 1]);
        }
        // Clearing the token makes every test log in afresh. Payment fails unless a test says
        // otherwise.
        LoginData.GetInstance().token = null;
        PlatformPlugins.PayAnswer = PayResult.Fail;
        SceneManager.LoadScene("Login");
        Engine.Run(1);
    }

    // logged in and at the menu
    public static void Menu(params object[] prefs)
    {
        Start(prefs);
        Assert.Equal("Start", SceneManager.GetActiveScene().name);
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Program.Do(c);
    }

    public static GameObject Go(string path)
    {
        int k = path.IndexOf('/');
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
        {
            // Looks only among root objects for the first path segment. Returns null when either
            // the root or the rest isn't found.
            if (t.parent == null && t.name == (k < 0 ? path : path.Substring(0, k)))
            {
                Transform f = k < 0 ? t : t.Find(path.Substring(k + 1));
                return f == null ? null : f.gameObject;
            }
        }
        return null;
    }

    public static bool Active(string path)
    {
        GameObject go = Go(path);
        return go != null && go.activeInHierarchy;
    }

    public static string Text(string path)
    {
        // Throws when the path finds nothing.
        return Go(path).GetComponent<Text>().text;
    }
}
