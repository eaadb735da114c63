/*
 * The start: what the Unity editor and player do for the game. It lays out the levels and prefabs
 * (Scenes.cs, GameLevel.cs), then runs the frame loop, one typed command a line on standard input.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The reader thread fills this and the frame loop empties it. BlockingCollection lets the two
    /// threads add and take lines concurrently.
    /// </summary>
    static BlockingCollection<string> commands = new BlockingCollection<string>();
    /// <summary>
    /// waitText is null when nothing is awaited, empty for a plain timed wait, and otherwise holds
    /// the text the screen must show. pressed names the one input that "press" holds down for a
    /// single frame.
    /// </summary>
    static string waitText, pressed;
    static float waitEnd;

    public static void Main(string[] args)
    {
        // This sets the invariant culture for the main thread and for threads made later. As a
        // result float.Parse reads "0.5" and numbers print with a dot, whatever the machine's
        // locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Setup();
        Engine.Start(0);
        // This is a background thread, so a blocked ReadLine never keeps the process alive. When
        // input ends it queues "quit", so a piped script stops the loop after its last line.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Engine.input = TypedInput;
        while (!Engine.quit) Engine.Step();
        Engine.Shutdown();
    }

    /// <summary>At the start of each frame, as the player reads its input devices: a typed command, unless one is
    /// still waiting.</summary>
    static void TypedInput()
    {
        // This releases the previous frame's press. "press X" sets X to 1 for the frame it runs
        // in, and the next call sets it back to 0 before reading another command.
        if (pressed != null) Input.Set(pressed, 0f);
        pressed = null;
        string line;
        // At most one command runs per frame, and none while a wait is pending, so the lines after
        // a wait run only once it ends.
        if (waitText == null && commands.TryTake(out line)) Run(line.Trim());
        if (waitText == null) return;
        // The whole screen text is rebuilt every frame of a waitfor. An empty waitText never
        // matches, so a plain wait always lasts its full time and prints nothing.
        bool found = waitText.Length > 0 && Screen().Contains(waitText);
        if (!found && Time.time < waitEnd) return;
        if (waitText.Length > 0) Console.WriteLine((found ? "found: " : "timed out: ") + waitText);
        waitText = null;
    }

    static void Run(string line)
    {
        // The line arrives trimmed, so rest is everything after the first word with inner spacing
        // kept. For example, "click StartMenu/HostButton" gives "StartMenu/HostButton".
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "click":
                Button button = Target<Button>(rest);
                if (button == null) return;
                if (button.interactable) button.onClick.Invoke();
                else Console.WriteLine(rest + " is not interactable");
                break;
            case "type":
                // "type NameInputField Ace Pilot" gives the name NameInputField and the text "Ace
                // Pilot". The word after the command serves both as the path and as the part cut
                // from rest.
                string name = words.Length > 1 ? words[1] : string.Empty;
                InputField field = Target<InputField>(name);
                if (field == null) return;
                field.text = rest.Substring(name.Length).Trim();
                field.onEndEdit.Invoke(field.text);
                break;
            case "set":
                Slider slider = Target<Slider>(words[1]);
                if (slider != null) slider.value = float.Parse(words[2]);
                break;
            case "axis":
                // The axis keeps its value until changed again, and hold and release do the same
                // with 1 and 0; only press resets itself.
                Input.Set(words[1], float.Parse(words[2]));
                break;
            case "press":
                Input.Set(words[1], 1f);
                pressed = words[1];
                break;
            case "hold":
            case "release":
                Input.Set(words[1], words[0] == "hold" ? 1f : 0f);
                break;
            case "move":
                Transform moved = Target<Transform>(words[1]);
                if (moved != null) moved.position = new Vector3(float.Parse(words[2]), float.Parse(words[3]), float.Parse(words[4]));
                break;
            case "wait":
                waitText = string.Empty;
                waitEnd = Time.time + float.Parse(words[1]);
                break;
            case "waitfor":
                float seconds = 10f, limit;
                // A trailing number counts as the timeout only when text comes before it. "waitfor
                // Player Name: Ace 3" waits up to 3 seconds for "Player Name: Ace", while "waitfor
                // 5" waits the default 10 seconds for the text "5".
                if (words.Length > 2 && float.TryParse(words[words.Length - 1], out limit))
                {
                    seconds = limit;
                    rest = rest.Substring(0, rest.LastIndexOf(' ')).Trim();
                }
                waitText = rest;
                waitEnd = Time.time + seconds;
                break;
            case "show":
                Console.Write(Screen());
                break;
            case "quit":
                Engine.quit = true;
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    /// <summary>An active object by name, or a path of names from a parent where a part may be a child's index.</summary>
    static T Target<T>(string path) where T : Component
    {
        // The first part goes through GameObject.Find, which takes the first active object of that
        // name anywhere. Each later part is looked up only among the current object's active
        // children.
        string[] parts = path.Split('/');
        GameObject go = GameObject.Find(parts[0]);
        for (int i = 1; i < parts.Length && go != null; i++)
        {
            int index;
            Transform[] children = go.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
            // A part that parses as a number is always an index into the active children, so
            // "ServerListPanel/0" means the first active child. A child named with digits cannot
            // be reached by name, and an index past the end gives null.
            Transform next = int.TryParse(parts[i], out index) ? (index < children.Length ? children[index] : null)
                : children.FirstOrDefault(t => t.name == parts[i]);
            go = next == null ? null : next.gameObject;
        }
        T found = go == null ? null : go.GetComponent<T>();
        // On any miss the message names the wanted type and the path, and the callers then do
        // nothing.
        if (found == null) Console.WriteLine("no " + typeof(T).Name + " at " + path);
        return found;
    }

    /// <summary>What the screen shows, as text.</summary>
    static string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("level: " + Application.loadedLevelName);
        s.AppendLine("cursor: " + Cursor.lockState + (Cursor.visible ? ", visible" : ", hidden"));
        s.AppendLine("fullscreen: " + UnityEngine.Screen.fullScreen + ", resolution: " + UnityEngine.Screen.currentResolution.width
            + " x " + UnityEngine.Screen.currentResolution.height + ", volume: " + AudioListener.volume);
        // Only objects without a parent start a tree, and FindObjectsOfType already leaves out
        // inactive ones. Show then walks down from each root.
        foreach (GameObject go in GameObject.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)) Show(go.transform, s, 0);
        s.AppendLine("end of screen");
        return s.ToString();
    }

    static void Show(Transform t, StringBuilder s, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        string line = null;
        Text text = t.GetComponent<Text>();
        InputField field = t.GetComponent<InputField>();
        Slider slider = t.GetComponent<Slider>();
        MeshRenderer mesh = t.GetComponent<MeshRenderer>();
        // The checks run in this order, so an object with a Button shows only as [name] even if it
        // also has a Text. Its label child, such as a Checkmark, then gets its own line below.
        if (t.GetComponent<Button>() != null) line = "[" + t.name + "]" + (t.GetComponent<Button>().interactable ? "" : " (locked)");
        else if (field != null) line = t.name + ": [" + field.text + "]";
        else if (slider != null) line = t.name + ": " + slider.value + " of " + slider.minValue + ".." + slider.maxValue;
        else if (text != null && text.enabled)
        {
            // Rich-text tags are stripped: "<b>Ready</b>" shows as "Ready", followed by the raw
            // text after three spaces because the two differ.
            string plain = Regex.Replace(text.text, "<[^>]*>", "");
            line = t.name + ": " + plain + (plain != text.text ? "   " + text.text : "")
                + (text.color.Equals(Color.black) ? "" : "   (" + ColorName(text.color) + ")");
        }
        else if ((mesh != null && mesh.enabled) || t.GetComponent<Camera>() != null) line = t.name + " at " + t.position + Path(t);
        else if (t.childCount > 0 || depth == 0) line = t.name;
        // The indent follows depth in the hierarchy, not the count of printed lines. So children
        // of an unprinted object are still indented one step deeper.
        if (line != null) s.AppendLine(new string(' ', depth * 2) + line);
        foreach (Transform child in t) Show(child, s, depth + 1);
    }

    /// <summary>The drawn part of a line renderer (its points not all in one place), as where it ends.</summary>
    static string Path(Transform t)
    {
        LineRenderer path = t.GetComponent<LineRenderer>();
        // A line renderer counts as not drawn and adds nothing if it has fewer than two points or
        // all its points are equal, such as 30 points at one spot.
        if (path == null || !path.enabled || path.positions.Length < 2 || path.positions.All(p => p == path.positions[0])) return "";
        return ", path to " + path.positions[path.positions.Length - 1];
    }

    static string ColorName(Color c)
    {
        return c.Equals(Color.red) ? "red" : c.Equals(Color.green) ? "green" : c.ToString();
    }
}
