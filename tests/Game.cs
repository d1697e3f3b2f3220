using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Обвязка тестов: сцены и команды примера (examples/Play), текст экрана, настройки во временном файле
static class Game
{
    public static readonly StringWriter Screen = new();
    /// <summary>
    /// The process id keeps separate test runs from writing the same prefs file.
    /// </summary>
    public static readonly string Prefs = Path.Combine(Path.GetTempPath(), "burnrun-tests-" + Environment.ProcessId + ".txt");

    /// <summary>
    /// This runs before any member of Game is used, so prefs and screen output are redirected
    /// before the first scene starts.
    /// </summary>
    static Game() { PlayerPrefs.path = Prefs; Program.Out = Screen; }

    public static void Start(string scene) { Screen.GetStringBuilder().Clear(); Program.Start(scene); }
    public static void Do(params string[] commands) { foreach (var c in commands) Program.Do(c); }
    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

    // ждать (по кадрам хоста), пока условие не выполнится; false — не дождались
    public static bool Until(Func<bool> done, float seconds)
    {
        // The condition is polled every 0.25 s of game time and checked once more after the last
        // wait, so a timeout of 2 s gives at most 8 waits.
        for (float t = 0f; t < seconds; t += 0.25f)
        {
            if (done()) return true;
            Do("wait 0.25");
        }
        return done();
    }

    // как играет человек: к барыге, [E], приход — до погони
    public static StoryDirector ToChase()
    {
        Start("Game");
        var sd = Find<StoryDirector>();
        Do("hold W 8");
        Assert.True(Until(() => sd.Prompt != null, 40f));
        Do("press E");
        Assert.True(Until(() => sd.Phase == StoryDirector.State.Chase, 60f));
        return sd;
    }

    // новый запуск примера: команды на вход, экран с выхода
    public static string Launch(params string[] commands)
    {
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Play.dll"))
        { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // The child uses the same prefs file, so settings it saves can be read back here after
        // PlayerPrefs.Reload.
        psi.Environment["BURNRUN_PREFS"] = Prefs;
        using var p = Process.Start(psi);
        p.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing stdin marks the end of the command list.
        p.StandardInput.Close();
        // Draining stderr in the background keeps a full stderr pipe from blocking the child while
        // stdout is read to the end.
        p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
