/*
 * Drives the game from the console. Main sets up the scenes, loads Login and lets the engine run,
 * then reads one command per line until "quit", end of input or the game quitting. Do splits a
 * command into its verb and the rest and acts on UI objects found by slash paths. Most verbs then
 * advance the game half a second. Find and Walk agree on naming, including "[k]" for repeated
 * sibling names, so a path printed by show can be typed back into click, toggle or type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Scenes.Setup();
        SceneManager.LoadScene("Login");
        // Half a second of game time lets the Login scene start before the first command.
        Engine.Run(0.5f);
        string line;
        // Engine.Quitting is checked before each read, so a quit from inside the game ends the
        // loop at the next line.
        while (!Engine.Quitting && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            // A failing command, such as a bad number or an unknown key name, prints its message
            // and the loop goes on.
            try
            {
                Do(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        if (Engine.Quitting) Console.WriteLine("the game quit");
        // Stops the server that Scenes.Setup started, however the loop ended.
        Scenes.Server.Stop();
    }

    public static void Do(string line)
    {
        int sp = line.IndexOf(' ');
        // For example, "click MenuPanel/ButtonMode" gives cmd "click" and rest
        // "MenuPanel/ButtonMode". A line with no space is all command, with an empty rest.
        string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        switch (cmd)
        {
            case "click":
                Button b = Get<Button>(rest);
                if (b != null) b.onClick.Invoke();
                break;
            case "toggle":
                Toggle g = Get<Toggle>(rest);
                if (g != null) g.isOn = !g.isOn;
                break;
            case "type":
                // the path is the shortest start of the rest that names an object (paths may hold spaces)
                string path = rest, text = "";
                // Example: in "type NickNamePanel/InputField Bob Lee", the part before the first
                // space already resolves, so the text is "Bob Lee". If no prefix resolves, the
                // whole rest is used as the path and the text is empty.
                foreach (Match m in Regex.Matches(rest, " "))
                {
                    if (Find(rest.Substring(0, m.Index)) == null) continue;
                    path = rest.Substring(0, m.Index);
                    text = rest.Substring(m.Index + 1);
                    break;
                }
                InputField f = Get<InputField>(path);
                if (f != null) f.text = text;
                break;
            case "drag":
                // Expects four numbers x1 y1 x2 y2 in invariant culture. Fewer throw an index
                // error, which Main reports.
                float[] v = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Vector3 a = new Vector3(v[0], v[1], 0), z = new Vector3(v[2], v[3], 0);
                // The pointer is pressed at the start point and moved evenly to the end in 60
                // steps, i = 30 being the midpoint. It is held there for half a second, then
                // released at the end point.
                Input.SetMouse(a, true);
                Engine.Step();
                for (int i = 1; i <= 60; i++)
                {
                    Input.SetMouse(Vector3.Lerp(a, z, i / 60f), true);
                    Engine.Step();
                }
                Engine.Run(0.5f);
                Input.SetMouse(z, false);
                break;
            case "key":
                // Key names are matched to KeyCode ignoring case.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                break;
            case "wait":
                Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                // wait runs only the requested time, skipping the extra half second at the end.
                return;
            case "show":
                // With no path, every active root is listed. Otherwise the subtree is printed from
                // the object under exactly the typed path, and its children use that path's parent
                // part as a prefix.
                if (rest.Length == 0) Walk(Kids(null), "");
                else if (Find(rest) == null) Console.WriteLine("not found: " + rest);
                else if (!Find(rest).gameObject.activeInHierarchy) Console.WriteLine(rest + " (not active)");
                else Walk(new[] { Find(rest) }, rest.Substring(0, rest.LastIndexOf('/') + 1), rest);
                return;
            default:
                Console.WriteLine("unknown command: " + cmd + " (click, toggle, type, drag, key, wait, show, quit)");
                return;
        }
        // Gives the UI half a second to react before the next command.
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Returns the control only if it has a T, is active in the hierarchy and is interactable. Each
    /// failure prints why and returns null, and the callers then do nothing.
    /// </summary>
    static T Get<T>(string path) where T : Selectable
    {
        Transform t = Find(path);
        T c = t == null ? null : t.GetComponent<T>();
        if (c == null) Console.WriteLine("no " + typeof(T).Name + " at " + path);
        else if (!c.gameObject.activeInHierarchy) Console.WriteLine(path + " is not active");
        else if (!c.interactable) Console.WriteLine(path + " is not interactable");
        else return c;
        return null;
    }

    static IEnumerable<Transform> Kids(Transform t)
    {
        // Roots come from FindObjectsOfType, which skips inactive objects, so inactive roots can
        // be neither found nor shown. Children come from GetChild, which includes inactive ones.
        if (t == null) return UnityEngine.Object.FindObjectsOfType<Transform>().Where(x => x.parent == null);
        return Enumerable.Range(0, t.childCount).Select(t.GetChild);
    }

    // path segments are names; "Name[k]" is the k-th (from 0) of same-named siblings, as show prints them
    static Transform Find(string path)
    {
        Transform t = null;
        foreach (string seg in path.Split('/'))
        {
            // Splits a segment into a name and an optional index. "Level1[2]" gives name "Level1"
            // and index 2, while "Text (3)" keeps its parentheses as part of the name.
            Match m = Regex.Match(seg, @"^(.*?)(?:\[(\d+)\])?$");
            string n = m.Groups[1].Value;
            // Skip(k) picks the k-th child with that name, counting inactive ones too.
            t = Kids(t).Where(x => x.name == n).Skip(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0).FirstOrDefault();
            if (t == null) return null;
        }
        return t;
    }

    static void Walk(IEnumerable<Transform> list, string prefix, string first = null)
    {
        Dictionary<string, int> seen = new Dictionary<string, int>();
        foreach (Transform t in list.ToList())
        {
            int k;
            // A name not yet seen leaves k at 0. The count is raised before the inactive check, so
            // an inactive sibling still takes its index, matching Find.
            seen.TryGetValue(t.name, out k);
            seen[t.name] = k + 1;
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) continue;
            // The first sibling with a name has no suffix, and the next one is "[1]". At the top
            // of a shown subtree, the typed path is used as is.
            string p = first ?? prefix + t.name + (k > 0 ? "[" + k + "]" : "");
            Text tx = go.GetComponent<Text>();
            Image im = go.GetComponent<Image>();
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            Button b = go.GetComponent<Button>();
            Toggle g = go.GetComponent<Toggle>();
            InputField f = go.GetComponent<InputField>();
            Sprite s = im != null ? im.sprite : sr != null ? sr.sprite : null;
            Console.WriteLine(p + (tx != null ? " \"" + (tx.text ?? "").Replace("\n", "\\n") + "\"" : "")
                + (s != null ? " sprite=" + s.name : "") + (b != null && !b.interactable ? " (not interactable)" : "")
                + (g != null ? " isOn=" + g.isOn : "") + (f != null ? " input=\"" + f.text + "\"" : ""));
            Walk(Kids(t), p + "/");
        }
    }
}
