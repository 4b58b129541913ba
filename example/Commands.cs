// The typed commands: tap PATH, key NAME, drag PATH DX, wait SECONDS, show [PATH], pause, resume, quit.
// Lookups walk the scene as it is and never make objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>Carries out one command line and returns what it prints.</summary>
    public static string Run(string line)
    {
        // Split(' ', 2) cuts at the first space only, so the argument keeps its inner spaces; a
        // line with no space gets an empty argument.
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "tap":
                Button button = Active<Button>(arg);
                if (button == null || !button.interactable)
                {
                    return "can't tap " + arg + (button == null ? ": no active button there" : ": not interactable");
                }
                // A listener that throws is logged and the command still prints nothing, so one
                // failing click does not end the input loop.
                try
                {
                    button.onClick.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                return "";
            case "key":
                if (!Enum.TryParse(arg, out KeyCode key))
                {
                    return "no such key: " + arg;
                }
                Player.PressKey(key);
                return "";
            case "drag":
                // The number is what follows the last space and the path is all before it:
                // "List/View 120" gives cut 9, path "List/View" and dx "120"; with no space, cut
                // is 0 and the path is empty.
                int cut = Math.Max(arg.LastIndexOf(' '), 0);
                ScrollRect scroll = Active<ScrollRect>(arg.Substring(0, cut));
                if (scroll == null)
                {
                    return "no scroll view at " + arg;
                }
                if (!float.TryParse(arg.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float dx))
                {
                    return "not a number: " + arg.Substring(cut + 1);
                }
                Player.Drag(scroll, dx);
                return "";
            case "wait":
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    return "not a number: " + arg;
                }
                // Player.Run rounds to whole 1/30 s frames, so "wait 1" runs 30 frames and "wait
                // 0.01" runs none.
                Player.Run(seconds);
                return "";
            case "show":
                Transform root = Find(arg == "" ? "Canvas" : arg);
                // A root that is missing or inactive in the hierarchy gives the message, not an
                // empty tree.
                if (root == null || !root.gameObject.activeInHierarchy)
                {
                    return "nothing shown at " + arg;
                }
                var output = new StringBuilder();
                Print(root, arg == "" ? "Canvas" : arg, output);
                return output.ToString().TrimEnd('\n');
            case "pause":
                Player.Pause();
                return "";
            case "resume":
                Player.Resume();
                return "";
            case "quit":
                Player.Quit();
                return "";
        }
        return "unknown command: " + line;
    }

    /// <summary>
    /// TryGetComponent never adds a component, so a plain object gives default here rather than a
    /// newly made engine component; an inactive object also gives default.
    /// </summary>
    static T Active<T>(string path)
    {
        Transform t = Find(path);
        T component = default;
        return t != null && t.gameObject.activeInHierarchy && t.gameObject.TryGetComponent(out component) ? component : default;
    }

    /// <summary>The object at a /-separated path from a root; name#2 is the second of that name.</summary>
    public static Transform Find(string path)
    {
        IEnumerable<Transform> level = Player.Roots.Select(g => g.transform);
        Transform found = null;
        foreach (string part in path.Split('/'))
        {
            // "Item#2" splits into the name "Item" and nth 2; a suffix that is not a number
            // returns null, and #0 or a negative number skips nothing, so it gives the first
            // match.
            string[] p = part.Split('#');
            int nth = 1;
            if (p.Length > 1 && !int.TryParse(p[1], out nth))
            {
                return null;
            }
            found = level.Where(t => t.name == p[0]).Skip(nth - 1).FirstOrDefault();
            if (found == null)
            {
                return null;
            }
            // Inactive objects match too, because callers check activity; the next part searches
            // only the children of the object just found.
            level = Enumerable.Range(0, found.childCount).Select(found.GetChild).ToList();
        }
        return found;
    }

    static void Print(Transform t, string path, StringBuilder output)
    {
        string text = t.gameObject.TryGetComponent(out Text label) ? label.text
            : t.gameObject.TryGetComponent(out TextMeshProUGUI tmp) ? tmp.text : "";
        if (text != "")
        {
            output.Append(path).Append(": ").Append(text).Append('\n');
        }
        var seen = new Dictionary<string, int>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            // Siblings are counted before the active check, so numbering matches Find's #n: for
            // children A, inactive A, A, the third prints as A#3.
            seen[child.name] = seen.TryGetValue(child.name, out int n) ? n + 1 : 1;
            if (child.gameObject.activeSelf)
            {
                Print(child, path + "/" + child.name + (seen[child.name] > 1 ? "#" + seen[child.name] : ""), output);
            }
        }
    }
}
