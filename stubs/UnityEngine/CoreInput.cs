// Заглушка движка Unity (stand-in): ввод, приложение, PlayerPrefs в файле, экран, курсор, журнал, ресурсы
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Space, Return, KeypadEnter, Escape, Backspace, Tab, LeftShift, LeftControl,
        UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), frameHeld = new(), down = new();
        static Vector2 delta, frameDelta;
        public static Vector3 mousePosition = new(960, 540, 0);

        // хост: нажатие/отпускание клавиши и движение мыши до следующего кадра
        public static void SetKey(KeyCode k, bool pressed) { if (pressed) held.Add(k); else held.Remove(k); }
        public static void MoveMouse(float dx, float dy) { delta += new Vector2(dx, dy); mousePosition += new Vector3(dx, dy, 0); }

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (var k in held) if (!frameHeld.Contains(k)) down.Add(k);
            frameHeld.Clear(); frameHeld.UnionWith(held);
            frameDelta = delta; delta = Vector2.zero;
        }

        public static bool GetKey(KeyCode k) => frameHeld.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);

        // оси как в стандартном Input Manager; мышь — 0.1 на пиксель
        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Horizontal": return Dir(KeyCode.D, KeyCode.RightArrow) - Dir(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Dir(KeyCode.W, KeyCode.UpArrow) - Dir(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return frameDelta.x * 0.1f;
                case "Mouse Y": return frameDelta.y * 0.1f;
            }
            throw new ArgumentException("Input Axis " + axis + " is not setup.");
        }
        /// <summary>
        /// GetAxis returns the raw value here, with no smoothing, unlike Unity, where keyboard axes
        /// ramp toward their target.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);
        static float Dir(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }

    public static class Application
    {
        public static bool quitRequested { get; private set; }
        public static void Quit() { quitRequested = true; }
    }

    // настройки в текстовом файле: ключ, тип, значение
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("BURNRUN_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BurnRun", "prefs.txt");
        static Dictionary<string, string> data;
        static Dictionary<string, string> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) data[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                return data;
            }
        }
        // перечитать файл (новый запуск)
        public static void Reload() { data = null; }
        static string Get(string k) => Data.TryGetValue(k, out var v) ? v : null;
        public static float GetFloat(string k, float def = 0f) { var v = Get(k); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : def; }
        public static int GetInt(string k, int def = 0) { var v = Get(k); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : def; }
        public static void SetFloat(string k, float v) { Data[k] = v.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetInt(string k, int v) { Data[k] = v.ToString(CultureInfo.InvariantCulture); }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (var kv in Data) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(path, lines);
        }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;
    }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }
    public static class QualitySettings { public static int vSyncCount = 1; }

    public static class Debug
    {
        public static void LogWarning(object m) => Console.Error.WriteLine("warning: " + m);
    }

    // арт не поставляется: скрипты сами обходятся без него
    public static class Resources
    {
        /// <summary>
        /// This stub always returns null, unlike Unity, which returns the asset when one exists at
        /// the path.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }
}
