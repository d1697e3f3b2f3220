/*
 * Scripts input through Game and reads the text log that Game.Screen keeps to test the menu, the
 * settings, pause and the HUD. Shown matches a log line by its ending. Text fetches the live
 * TMP_Text object, so font sizes can be compared. The volume test launches twice to see the saved
 * value carry over. ResetDefaults runs in finally so that a failing test leaves no changed setting
 * behind.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Интерфейс: меню → игра, настройки между запусками, пауза, HUD (субтитры и подсказка)
public class UiTests
{
    // текст, который экран показал (строка "[время] текст")
    static bool Shown(string screen, string text) =>
        screen.Split('\n').Any(l => l.TrimEnd('\r').EndsWith("] " + text));

    /// <summary>
    /// First throws if no active text equals s exactly, which fails the test at that step.
    /// </summary>
    static TMP_Text Text(string s) => UnityEngine.Object.FindObjectsByType<TMP_Text>().First(t => t.isActiveAndEnabled && t.text == s);

    [Fact]
    public void MenuPlayPushesInAndLoadsGameWithFirstSubtitle()
    {
        Game.Start("Menu");
        Game.Do("wait 0.1");
        var s = Game.Screen.ToString();
        // The arrow prefix marks the selected item, and play is selected first.
        Assert.True(Shown(s, "› ИГРАТЬ") && Shown(s, "НАСТРОЙКИ") && Shown(s, "ВЫХОД"));
        Game.Do("press DownArrow");
        Assert.True(Shown(Game.Screen.ToString(), "› НАСТРОЙКИ"));
        // мышь наводится на «ИГРАТЬ» (центр экрана + 130 по y)
        var m = Input.mousePosition;
        // The move is relative: centre (960, 540) plus 130 on y gives (960, 670), which assumes a
        // 1920×1080 screen.
        Game.Do($"mouse {960 - m.x} {670 - m.y}");
        s = Game.Screen.ToString();
        // The log keeps earlier lines, so the selected play line must be logged after the selected
        // settings line.
        Assert.True(s.LastIndexOf("] › ИГРАТЬ") > s.IndexOf("] › НАСТРОЙКИ"));
        var z0 = Camera.main.transform.position.z;
        Game.Do("press Return", "wait 1");
        Assert.True(Camera.main.transform.position.z > z0 + 1f); // комната наезжает
        // The scene load can lag, so the StoryDirector is polled for up to 2 s.
        Assert.True(Game.Until(() => Game.Find<StoryDirector>() != null, 2f));
        Assert.True(Game.Until(() => Shown(Game.Screen.ToString(), "ГЕРОЙ"), 3f));
        Assert.Contains("] Ох-х-х... Как же крутит", Game.Screen.ToString());
    }

    [Fact]
    public void VolumeIsSavedForNextLaunchAndDefaultsRestoreIt()
    {
        GameSettings.ResetDefaults(-1f);
        try
        {
            // Two LeftArrow presses step 100 to 90 to 80, and RightArrow goes back to 90, so each
            // step is 10%.
            var first = Game.Launch("press S", "press Return", "press LeftArrow", "press LeftArrow", "press RightArrow");
            Assert.True(Shown(first, "› ГРОМКОСТЬ") && Shown(first, "100%"));
            // 80% must appear, and a 90% line must come after it.
            Assert.True(first.IndexOf("] 80%") > 0 && first.LastIndexOf("] 90%") > first.IndexOf("] 80%"));
            PlayerPrefs.Reload();
            // The third argument compares the values to three decimal places.
            Assert.Equal(.9f, PlayerPrefs.GetFloat("br_volume"), 3);
            // новый запуск: 90% загружено; «ПО УМОЛЧАНИЮ» (вверх дважды по кругу) возвращает 100%
            var next = Game.Launch("press S", "press Return", "press W", "press W", "press Return");
            var at = next.IndexOf("] › ПО УМОЛЧАНИЮ");
            // The log is split at the defaults line: 90% before it shows the loaded value, and
            // 100% after it shows the restore.
            Assert.True(at > 0 && Shown(next.Substring(0, at), "90%"));
            Assert.True(Shown(next.Substring(at), "100%"));
            PlayerPrefs.Reload();
            Assert.Equal(1f, PlayerPrefs.GetFloat("br_volume"), 3);
        }
        finally
        {
            GameSettings.ResetDefaults(-1f);
        }
    }

    [Fact]
    public void PauseBlocksHeroInput()
    {
        Game.Start("Game");
        var hero = Game.Find<RavePlayerController>().transform;
        var z = hero.position.z;
        // Without a duration the hold command throws IndexOutOfRangeException, which the test
        // expects.
        Assert.Throws<IndexOutOfRangeException>(() => Game.Do("hold W")); // без секунд: клавиша не залипает
        Game.Do("wait 1", "press Escape");
        // A second of waiting with no input must leave z unchanged to three decimals.
        Assert.Equal(z, hero.position.z, 3);
        Assert.True(Shown(Game.Screen.ToString(), "ПАУЗА"));
        Assert.True(GameUI.InputBlocked);
        Assert.Equal(0f, Time.timeScale);
        var p = hero.position;
        var r = hero.rotation;
        var look = Camera.main.transform.rotation;
        // While paused, a held W and a 400 px mouse move are sent.
        Game.Do("hold W 1", "mouse 400 0", "wait 0.2");
        Assert.Equal(p, hero.position);
        Assert.Equal(0f, Quaternion.Angle(r, hero.rotation)); // и взгляд стоит
        // The camera gets 1° of tolerance, while the hero's position and rotation must stay
        // exactly the same.
        Assert.True(Quaternion.Angle(look, Camera.main.transform.rotation) < 1f); // качка головы не копится
        Game.Do("press Escape", "hold W 1", "mouse 400 0", "wait 0.2");
        Assert.False(GameUI.InputBlocked);
        Assert.Equal(1f, Time.timeScale);
        // After unpausing, the same input must move the hero more than 0.5 m and turn him more
        // than 10°, so the paused checks cannot pass vacuously.
        Assert.True((hero.position - p).magnitude > .5f);
        Assert.True(Quaternion.Angle(r, hero.rotation) > 10f);
    }

    [Fact]
    public void HudShowsSubtitleWithSpeakerAtChosenScaleAndPromptAsKeyCaps()
    {
        try
        {
            Game.Start("Game");
            // Size 1 sets the baseline font sizes.
            GameSettings.SubSize = 1;
            var sd = Game.Find<StoryDirector>();
            Assert.True(Game.Until(() => sd.SubVisible, 3f));
            Game.Do("wait 0.5");
            Assert.True(Shown(Game.Screen.ToString(), "ГЕРОЙ"));
            var who = Text("ГЕРОЙ");
            var line = Text(sd.SubText);
            float w1 = who.fontSize, l1 = line.fontSize;
            GameSettings.SubSize = 2; // крупные: ×1.25
            Game.Do("wait 0.1");
            // For example, a 40 pt name becomes 50 pt.
            Assert.Equal(w1 * 1.25f, who.fontSize, 3);
            Assert.Equal(l1 * 1.25f, line.fontSize, 3);
            // подсказка "[E] / ЛКМ — ЗАБРАТЬ И УКОЛОТЬСЯ" → клавиши E, ЛКМ и подпись
            Game.Do("hold W 8");
            Assert.True(Game.Until(() => sd.Prompt != null, 40f));
            Game.Do("wait 0.1");
            var s = Game.Screen.ToString();
            Assert.True(Shown(s, "E") && Shown(s, "ЛКМ") && Shown(s, "ЗАБРАТЬ И УКОЛОТЬСЯ"));
            // The bracketed form must not appear, because the prompt is split into key caps.
            Assert.DoesNotContain("[E]", s);
            // пауза в катсцене: в настройках — поле зрения игры, а не кадра катсцены
            Game.Do("press Escape", "press S", "press Return");
            // The settings screen must show the game's field of view rounded, while the cutscene
            // camera is more than 1° narrower.
            Assert.True(Shown(Game.Screen.ToString(), Mathf.RoundToInt(sd.SceneFov) + "°") && Camera.main.fieldOfView < sd.SceneFov - 1f);
        }
        finally
        {
            GameSettings.ResetDefaults(-1f);
        }
    }
}
