using UnityEngine;

// Пользовательские настройки: громкость, чувствительность мыши, FOV, тряска, размер субтитров,
// полный экран и VSync + запоминание в PlayerPrefs между запусками + «По умолчанию».

// Глобальные настройки (через статику): общий источник для меню, игрока и UI сцен.
public static class GameSettings
{
    public static float Volume = 1f;          // AudioListener.volume
    public static float Sensitivity = 2f;     // множитель mouseSensitivity игрока
    /// <summary>
    /// -1 means unset. Apply changes BaseFov only for positive values.
    /// </summary>
    public static float Fov = -1f;           // -1 = не задан (остаётся StoryDirector.BaseFov сцены)
    public static float Shake = 1f;           // 1 = как задумано, 0 = без тряски (StoryDirector.ShakeScale)
    public static int   SubSize = 1;         // 0 мелкие / 1 средние / 2 крупные (SubScale)
    public static bool  Fullscreen = true;
    public static bool  VSync = true;

    public static readonly string[] SubNames = {"МЕЛКИЕ", "СРЕДНИЕ", "КРУПНЫЕ"};
    /// <summary>
    /// Any value other than 0 or 2 scales as medium (1).
    /// </summary>
    public static float SubScale => SubSize == 0 ? 0.82f : SubSize == 2 ? 1.25f : 1f;

    // загрузка из PlayerPrefs один раз за запуск
    private static bool loaded;
    public static void Load()
    {
        // The flag is set before reading, so later calls keep in-memory changes even if nothing
        // was saved.
        if (loaded) return;
        loaded = true;
        Volume = PlayerPrefs.GetFloat("br_volume", 1f);
        Sensitivity = PlayerPrefs.GetFloat("br_sens", 2f);
        Fov = PlayerPrefs.GetFloat("br_fov", -1f);
        Shake = PlayerPrefs.GetFloat("br_shake", 1f);
        SubSize = PlayerPrefs.GetInt("br_subs", 1);
        // When no key is saved, the current display and VSync state become the defaults.
        Fullscreen = PlayerPrefs.GetInt("br_fullscreen", Screen.fullScreen ? 1 : 0) == 1;
        VSync = PlayerPrefs.GetInt("br_vsync", QualitySettings.vSyncCount > 0 ? 1 : 0) == 1;
    }
    public static void Save()
    {
        PlayerPrefs.SetFloat("br_volume", Volume);
        PlayerPrefs.SetFloat("br_sens", Sensitivity);
        PlayerPrefs.SetFloat("br_fov", Fov);
        PlayerPrefs.SetFloat("br_shake", Shake);
        PlayerPrefs.SetInt("br_subs", SubSize);
        PlayerPrefs.SetInt("br_fullscreen", Fullscreen ? 1 : 0);
        PlayerPrefs.SetInt("br_vsync", VSync ? 1 : 0);
        // Writes the preferences to disk now instead of waiting for a normal quit.
        PlayerPrefs.Save();
    }

    // «По умолчанию»: вернуть всем параметрам дефолтные значения (FOV — переданный из сцены).
    public static void ResetDefaults(float sceneFov)
    {
        Volume = 1f; Sensitivity = 2f; Fov = sceneFov; Shake = 1f;
        SubSize = 1; Fullscreen = true; VSync = true;
        // Apply runs first so the defaults take effect, then Save makes them persist.
        Apply(); Save();
    }

    // Применить настройки непосредственно к целям (звук, мышь, FOV, тряска, экран).
    public static void Apply()
    {
        AudioListener.volume = Volume;
        // A missing player or director is skipped, but ShakeScale is static and always set.
        var p = Object.FindAnyObjectByType<RavePlayerController>();
        if (p) p.mouseSensitivity = Sensitivity;
        var sd = Object.FindAnyObjectByType<StoryDirector>();
        if (sd && Fov > 0f) sd.BaseFov = Fov;
        StoryDirector.ShakeScale = Shake;
        // Assigning only on change avoids a redundant display mode switch.
        if (Screen.fullScreen != Fullscreen) Screen.fullScreen = Fullscreen;
        // 1 waits for every vertical blank, and 0 turns VSync off.
        QualitySettings.vSyncCount = VSync ? 1 : 0;
    }
}
