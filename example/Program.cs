// The program's start: plays Unity for the game's scene. It loads the scene built in code, runs
// frames in real time and reads stdin, one user action a line:
//   `                press the console key (BackQuote)
//   key NAME         press a key (KeyCode name: Return, Tab, UpArrow, DownArrow, BackQuote...)
//   type TEXT        type text into the focused field
//   enter TEXT       type text and press Return
//   click NAME       click the active object of that name (a button, toggle, field or banner)
//   wait SECONDS     let the game run
// It prints Debug output, the UI texts that change and the panels that show or hide, and ends at
// the end of input or when the game quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 60f;

    static readonly Dictionary<object, string> s_texts = new Dictionary<object, string>();
    static readonly Dictionary<GameObject, bool> s_panels = new Dictionary<GameObject, bool>();

    static void Main()
    {
        Application.dataPath = Application.persistentDataPath = FindRoot();
        EngineHost.LoadScene(Scene.Build);
        using var crossPromoServer = Scene.StartCrossPromo();

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        float busyUntil = 0;
        while (!EngineHost.QuitRequested)
        {
            if (Time.time >= busyUntil && lines.TryTake(out var line))
                busyUntil = Time.time + Act(line.Trim());
            else if (Time.time >= busyUntil && lines.IsCompleted)
                break;
            EngineHost.Frame(FrameTime);
            PrintChanges();
            Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    /// <summary>Performs one action; returns the game time to let pass before the next one.</summary>
    static float Act(string line)
    {
        var verb = line.Split(' ')[0];
        var arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
        switch (verb)
        {
            case "":
                return 0;
            case "`":
                EngineHost.PressKey(KeyCode.BackQuote);
                return 0.2f;
            case "key":
                if (Enum.TryParse(arg, true, out KeyCode key))
                    EngineHost.PressKey(key);
                else
                    Console.WriteLine("(no key " + arg + ")");
                return 0.2f;
            case "type":
                EngineHost.Type(arg);
                return 0.2f;
            case "enter":
                EngineHost.Type(arg);
                EngineHost.PressKey(KeyCode.Return);
                return 0.2f;
            case "click":
                var target = GameObject.Find(arg);
                if (target)
                    EngineHost.Click(target);
                else
                    Console.WriteLine("(nothing active named " + arg + ")");
                return 0.2f;
            case "wait":
                return float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) ? seconds : 1f;
            default:
                Console.WriteLine("(unknown action: " + line + ")");
                return 0;
        }
    }

    /// <summary>Prints texts that changed (outside input fields) and panels that showed or hid.</summary>
    static void PrintChanges()
    {
        foreach (var go in EngineHost.SceneObjects.ToList())
        {
            if (go.GetComponent<CanvasGroup>() != null)
            {
                bool shown = go.activeInHierarchy;
                if (s_panels.TryGetValue(go, out var was) ? was != shown : shown)
                    Console.WriteLine("(" + go.name + (shown ? " shown" + (go.GetComponent<RawImage>()?.texture ? ", image " + ((RectTransform)go.transform).sizeDelta : "") + ")" : " hidden)"));
                s_panels[go] = shown;
            }
            if (!go.activeInHierarchy || go.GetComponentInParent<TMP_InputField>() != null)
                continue;
            var text = go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
            var owner = (object)go.GetComponent<TMP_Text>() ?? go.GetComponent<Text>();
            if (owner == null || text == null)
                continue;
            if (!s_texts.TryGetValue(owner, out var old) || old != text)
                Console.WriteLine("[" + go.name + "] " + text);
            s_texts[owner] = text;
        }
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Galradex.csproj")))
            dir = dir.Parent;
        return dir?.FullName ?? Directory.GetCurrentDirectory();
    }
}
