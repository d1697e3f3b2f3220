/*
 * Main calls Start once, then passes each input line to Do until input ends or the application
 * asks to quit. Do turns a command into Input.SetKey or Input.MoveMouse calls and follows it with
 * one or more calls to Step, so every command advances time. Step is the only place that advances
 * the engine. After each engine step it compares the visible texts with the `shown` map, which
 * persists across frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

// Хост вместо Unity: грузит меню, крутит кадры по 1/60 с, читает команды со стандартного входа
// и печатает каждый видимый текст экрана, когда он появляется или меняется.
public static class Program
{
    /// <summary>
    /// Wait turns seconds into a frame count; "wait 0.5" gives RoundToInt(0.5 / (1/60)) = 30
    /// frames.
    /// </summary>
    const float Frame = 1f / 60f;
    /// <summary>
    /// Holds the last printed text for each TMP_Text. Entries are dropped when a text stops being
    /// visible, so text that reappears is printed again.
    /// </summary>
    static readonly Dictionary<TMP_Text, string> shown = new();
    public static System.IO.TextWriter Out = Console.Out;

    public static void Main()
    {
        Start("Menu");
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            // Only parse errors, unknown key names or verbs, and missing arguments print the usage
            // line; any other exception ends the loop.
            try { Do(line); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            { Out.WriteLine("? " + line + " (wait S, press KEY, hold KEY S, down KEY, up KEY, mouse DX DY, click)"); }
        }
    }

    public static void Start(string scene)
    {
        Scenes.Register();
        SceneManager.LoadScene(scene);
        // This first step prints the opening screen before any command is read.
        Step();
    }

    // одна команда: wait S, press KEY, hold KEY S, down KEY, up KEY, mouse DX DY, click
    public static void Do(string line)
    {
        var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        switch (a[0])
        {
            case "wait": Wait(Num(a[1])); break;
            case "press": Press(Key(a[1])); break;
            case "click": Press(KeyCode.Mouse0); break;
            // The key stays down for the whole wait, and the extra Step after release lets one
            // frame see it up.
            case "hold": var k = Key(a[1]); var s = Num(a[2]); Input.SetKey(k, true); Wait(s); Input.SetKey(k, false); Step(); break;
            case "down": Input.SetKey(Key(a[1]), true); Step(); break;
            case "up": Input.SetKey(Key(a[1]), false); Step(); break;
            case "mouse": Input.MoveMouse(Num(a[1]), Num(a[2])); Step(); break;
            default: throw new ArgumentException(a[0]);
        }
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static KeyCode Key(string s) => Enum.Parse<KeyCode>(s, true);
    /// <summary>
    /// The key is down for exactly one frame and up for the next.
    /// </summary>
    static void Press(KeyCode k) { Input.SetKey(k, true); Step(); Input.SetKey(k, false); Step(); }
    /// <summary>
    /// A wait shorter than half a frame rounds to zero frames and does nothing.
    /// </summary>
    static void Wait(float s) { for (int i = 0; i < Mathf.RoundToInt(s / Frame) && !Application.quitRequested; i++) Step(); }

    static void Step()
    {
        Engine.Step(Frame);
        var now = new HashSet<TMP_Text>();
        foreach (var t in UnityEngine.Object.FindObjectsByType<TMP_Text>())
        {
            // Disabled, empty and almost fully transparent texts (alpha below 0.05) count as not
            // visible.
            if (!t.enabled || string.IsNullOrEmpty(t.text) || t.color.a < 0.05f) continue;
            now.Add(t);
            if (shown.TryGetValue(t, out var was) && was == t.text) continue;
            shown[t] = t.text;
            Out.WriteLine("[" + Time.unscaledTime.ToString("F2", CultureInfo.InvariantCulture) + "] " + t.text.Replace("\n", " / "));
        }
        // Iterates over a copy of the keys because entries are removed from the dictionary during
        // the loop.
        foreach (var t in new List<TMP_Text>(shown.Keys)) if (!now.Contains(t)) shown.Remove(t);
    }
}
