/*
 * Start builds every screen on one canvas; the HUD is built only when a StoryDirector exists. The
 * menu panel is built when MenuScene.I is set; otherwise, with a director, the pause, death and
 * credits panels are built. Each screen is a Panel of Items, and Show keeps at most one visible as
 * `cur`. Nav drives whichever panel is current with the same keyboard and mouse rules. Settings
 * opens from the menu or the pause panel and returns through `from`. In the game, Hud copies the
 * director's subtitle, prompt, flash, fade, bar, death and credits state onto the UI every frame.
 * Load resets the time scale and InputBlocked before every scene change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using K = MenuSettingRow.Key;

// Интерфейс сцены (один на сцену): в меню — титул и пункты, в игре — HUD (субтитры, подсказка, огонь,
// вспышки, затемнения, полосы), пауза, смерть и титры; панель настроек общая для обеих сцен.
public class GameUI : MonoBehaviour
{
    /// <summary>
    /// Static, so Load and OnDestroy reset it; Update sets it only while the pause or settings
    /// panel is current.
    /// </summary>
    public static bool InputBlocked;
    /// <summary>
    /// The latest instance, used by the static CrtOff and Val. OnDestroy clears it only if it still
    /// points to the instance being destroyed.
    /// </summary>
    static GameUI live;
    /// <summary>
    /// Static, so the clips are synthesized once, and the `!cMove` check reuses them after scene
    /// loads.
    /// </summary>
    static AudioClip cMove, cOk, cBack, cPause;

    // пункт списка: подпись (выбранный горит Hot с «›»), действие, смена значения ←/→
    class Item { public RectTransform rt; public TMP_Text text; public string label; public RawImage band; public Action ok; public Action<int> change; }
    /// <summary>
    /// `y` is where the next item will be placed and drops by 64 per item; `sel` is the index of
    /// the highlighted item.
    /// </summary>
    class Panel { public GameObject go; public TMP_Text title, info; public float y; public int sel; public readonly List<Item> items = new(); }

    static readonly string[] Labels = {"ГРОМКОСТЬ", "ЧУВСТВИТЕЛЬНОСТЬ", "ПОЛЕ ЗРЕНИЯ", "ТРЯСКА", "СУБТИТРЫ", "ПОЛНЫЙ ЭКРАН", "VSYNC"};
    // ползунки: громкость, чувствительность, FOV, тряска
    static readonly float[] Lo = {0f, .5f, 60f, 0f}, Hi = {1f, 6f, 110f, 1f}, Step = {.1f, .25f, 5f, .1f};
    static readonly Vector2 C = new(.5f, .5f);

    Canvas canvas;
    AudioSource ui;
    StoryDirector sd;
    RavePlayerController pc;
    /// <summary>
    /// `from` is the panel that settings returns to.
    /// </summary>
    Panel cur, from, menu, pause, death, credits, set;
    readonly List<MenuSettingRow> rows = new();
    MenuSettingRow drag;
    Vector3 lastMouse;
    bool busy, moved;
    /// <summary>
    /// The time scale to restore on Resume, so a story slow-down survives a pause.
    /// </summary>
    float scale0 = 1f;
    int crt; // 0 — HUD живёт, 1 — гаснет, 2 — погас
    RectTransform hud, subs, promptRoot, prompt, barTop, barBot;
    TextMeshProUGUI who, line;
    RawImage frame, gauge, beat;
    Image white, black;
    PixelFire fire;
    /// <summary>
    /// The prompt string the current hint was built from; the hint is rebuilt only when the string
    /// changes.
    /// </summary>
    string promptText;

    void Awake() { live = this; }
    void OnDestroy() { if (live == this) live = null; InputBlocked = false; }

    void Start()
    {
        // Settings are loaded and applied before the rows are built, so the rows show the stored
        // values.
        GameSettings.Load(); GameSettings.Apply();
        if (!cMove) { cMove = Synth.UiMove(); cOk = Synth.UiOk(); cBack = Synth.UiBack(); cPause = Synth.UiPause(); }
        ui = gameObject.AddComponent<AudioSource>(); ui.playOnAwake = false;
        canvas = BurnUI.MakeCanvas(transform, "UI", 10);
        sd = FindAnyObjectByType<StoryDirector>();
        pc = FindAnyObjectByType<RavePlayerController>();
        lastMouse = Input.mousePosition;
        // Later siblings draw on top in Unity UI. Building the HUD first keeps every panel above
        // it.
        if (sd) BuildHud();
        if (MenuScene.I)
        {
            menu = MakePanel("Menu", "BURN RUN", 170f, 300f, false);
            BurnUI.FireGradient(menu.title);
            Button(menu, "ИГРАТЬ", () => StartCoroutine(PlayGame()));
            Button(menu, "НАСТРОЙКИ", OpenSettings);
            Button(menu, "ВЫХОД", Application.Quit, true);
        }
        else if (sd)
        {
            pause = MakePanel("Pause", "ПАУЗА", 130f, 300f, true);
            Button(pause, "ПРОДОЛЖИТЬ", Resume, true);
            Button(pause, "НАСТРОЙКИ", OpenSettings);
            Button(pause, "В МЕНЮ", () => Load("Menu"));
            // Panels with an info line start their items lower: the first item goes at top − 280
            // instead of top − 170.
            death = MakePanel("Death", "ТЫ СДОХ", 150f, 300f, true, "ОГОНЬ ПОГАС");
            death.title.color = BurnUI.Blood;
            Button(death, "ЗАНОВО", () => Load("Game"));
            Button(death, "В МЕНЮ", () => Load("Menu"));
            credits = MakePanel("Credits", "BURN RUN", 170f, 330f, true, "");
            BurnUI.FireGradient(credits.title);
            Button(credits, "В МЕНЮ", () => Load("Menu"));
        }
        set = MakePanel("Settings", "НАСТРОЙКИ", 96f, 420f, true);
        // (K)i ties Labels to the Key enum by position, so both must stay in the same order.
        for (int i = 0; i < Labels.Length; i++) Row((K)i);
        // Outside the game scene −1 is passed, since there is no scene FOV.
        Button(set, "ПО УМОЛЧАНИЮ", () => GameSettings.ResetDefaults(sd ? sd.SceneFov : -1f));
        Button(set, "НАЗАД", () => Show(from, true), true);
        // The cursor is free in the menu scene and locked in the game.
        Free(!sd);
        // In the game scene `menu` is null, so this call only hides everything.
        Show(menu);
    }

    void Update()
    {
        InputBlocked = cur != null && (cur == pause || cur == set);
        // While paused, the time scale is forced to 0 every frame. Any positive scale set by
        // something else in the meantime is captured into scale0, and Resume restores it.
        if (sd && InputBlocked) { if (Time.timeScale > 0f) scale0 = Time.timeScale; Time.timeScale = 0f; } // пауза держится, а время, что задал сюжет, вернётся после неё
        // Hover selection only happens after mouse movement, so a still cursor does not override
        // keyboard choices.
        moved = (Input.mousePosition - lastMouse).sqrMagnitude > 0f; lastMouse = Input.mousePosition;
        if (sd) Hud();
        // During the PlayGame transition, input is ignored but the HUD keeps updating.
        if (busy) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape backs out of settings or pause. With no panel open in the game it pauses,
            // unless the player is dead or the credits are due. It does nothing on the menu, death
            // or credits panels.
            if (cur == set) { Snd(cBack); Show(from, true); }
            else if (cur == pause) { Snd(cBack); Resume(); }
            else if (cur == null && sd && sd.DeadAt < 0f && !sd.ShowCredits) Pause();
        }
        else if (cur != null)
        {
            if (cur == set) Drag();
            Nav(cur);
        }
        // The settings values are refreshed every frame so a dragged slider updates live.
        if (cur == set) Refresh();
    }

    // ---------- списки пунктов: один механизм на все экраны ----------

    Panel MakePanel(string name, string title, float size, float top, bool dim, string info = null)
    {
        var r = BurnUI.Full(BurnUI.Node(canvas.transform, name));
        if (dim) BurnUI.Full(BurnUI.Img(r, "Dim", new Color(0f, 0f, 0f, .78f)).rectTransform);
        // For the menu, top = 300, so the items go at 130, 66 and 2.
        var p = new Panel { go = r.gameObject, y = top - (info != null ? 280f : 170f) };
        p.title = BurnUI.Text(r, "Title", title, BurnUI.Title, size, BurnUI.Bone, TextAlignmentOptions.Center);
        // Anchors at screen centre make every position an offset from the middle of the screen.
        BurnUI.Place(p.title.rectTransform, C, C, new Vector2(0f, top), new Vector2(1600f, size * 1.2f));
        BurnUI.Shadow(p.title);
        if (info != null)
        {
            p.info = BurnUI.Text(r, "Info", info, BurnUI.BodyReg, 40f, BurnUI.Ash, TextAlignmentOptions.Center);
            BurnUI.Place(p.info.rectTransform, C, C, new Vector2(0f, top - 150f), new Vector2(1200f, 170f));
        }
        // Panels start hidden; only Show activates them.
        p.go.SetActive(false);
        return p;
    }

    void Button(Panel p, string label, Action act, bool back = false)
    {
        var t = BurnUI.Text(p.go.transform, label, label, BurnUI.Head, 48f, BurnUI.Bone, TextAlignmentOptions.Center);
        BurnUI.Shadow(t);
        var rt = BurnUI.Place(t.rectTransform, C, C, new Vector2(0f, p.y), new Vector2(640f, 60f));
        // The wrapper plays the confirm or back sound before running the action.
        Add(p, rt, t, label, () => { Snd(back ? cBack : cOk); act(); });
    }

    void Add(Panel p, RectTransform rt, TMP_Text t, string label, Action ok, Action<int> change = null, RawImage band = null)
    {
        p.items.Add(new Item { rt = rt, text = t, label = label, ok = ok, change = change, band = band });
        p.y -= 64f;
    }

    void Show(Panel p, bool back = false)
    {
        if (cur != null) cur.go.SetActive(false);
        cur = p;
        if (p == null) return;
        if (p == set) Refresh();
        // Coming back keeps the previous selection, so returning from settings lands on НАСТРОЙКИ.
        // Any other opening starts at the top item.
        p.go.SetActive(true); if (!back) p.sel = 0;
        Mark(p);
        // Raised here so the flag is already up in the same frame, not at the next Update.
        if (p == pause || p == set) InputBlocked = true;
    }

    void Mark(Panel p)
    {
        for (int i = 0; i < p.items.Count; i++)
        {
            var it = p.items[i]; bool on = i == p.sel;
            it.text.text = on ? "› " + it.label : it.label;
            it.text.color = on ? BurnUI.Hot : BurnUI.Bone;
            // Only settings rows have a band; the selected one glows ember at 35% alpha.
            if (it.band) it.band.color = new Color(BurnUI.Ember.r, BurnUI.Ember.g, BurnUI.Ember.b, on ? .35f : 0f);
        }
    }

    // W/S и стрелки — выбор, A/D и стрелки — значение, Enter/Space или щелчок — действие, мышь выбирает наведением
    void Nav(Panel p)
    {
        int n = p.items.Count, s = p.sel;
        // Selection wraps; with 3 items, moving up from 0 gives (0 + 3 − 1) % 3 = 2.
        if (Key(KeyCode.W, KeyCode.UpArrow)) s = (s + n - 1) % n;
        if (Key(KeyCode.S, KeyCode.DownArrow)) s = (s + 1) % n;
        bool click = Input.GetMouseButtonDown(0);
        if (moved || click)
            for (int i = 0; i < n; i++)
                if (BurnUI.Hover(p.items[i].rt)) s = i;
        // The move sound plays only when the selection really changes.
        if (s != p.sel) { p.sel = s; Mark(p); Snd(cMove); }
        var it = p.items[s];
        if (it.change != null && Key(KeyCode.A, KeyCode.LeftArrow)) it.change(-1);
        if (it.change != null && Key(KeyCode.D, KeyCode.RightArrow)) it.change(1);
        // && binds tighter than ||. A click first moves the selection to the hovered item, so
        // clicking any item selects it and activates it in the same frame.
        if (Key(KeyCode.Return, KeyCode.Space) || click && BurnUI.Hover(it.rt)) it.ok();
    }

    static bool Key(KeyCode a, KeyCode b) => Input.GetKeyDown(a) || Input.GetKeyDown(b);

    void Snd(AudioClip c) { if (ui) ui.PlayOneShot(c, .8f); }

    static void Free(bool on) { Cursor.lockState = on ? CursorLockMode.None : CursorLockMode.Locked; Cursor.visible = on; }

    /// <summary>
    /// The time scale and InputBlocked are global, so they are reset before the new scene loads.
    /// </summary>
    static void Load(string scene) { Time.timeScale = 1f; InputBlocked = false; SceneManager.LoadScene(scene); }

    void OpenSettings() { from = cur; Show(set); }

    /// <summary>
    /// The current scale is saved before zeroing so Resume can restore it.
    /// </summary>
    void Pause() { scale0 = Time.timeScale; Time.timeScale = 0f; Free(true); Snd(cPause); Show(pause); }

    void Resume() { Time.timeScale = scale0; Free(false); Show(null); }

    IEnumerator PlayGame()
    {
        // `busy` blocks input until the scene changes.
        busy = true; Show(null);
        for (float t = 0f; t < 1.5f; t += Time.unscaledDeltaTime)
        {
            if (MenuScene.I) { MenuScene.I.PushIn(t / 1.5f); MenuScene.I.LightsOut(t / 1.5f); }
            yield return null;
        }
        // The loop stops short of t = 1.5, so this final call makes sure both effects reach their
        // end state.
        if (MenuScene.I) { MenuScene.I.PushIn(1f); MenuScene.I.LightsOut(1f); }
        Load("Game");
    }

    // ---------- настройки ----------

    void Row(K k)
    {
        // Each row is placed at the panel's current y, and Add then moves y down for the next
        // item.
        var r = BurnUI.Place(BurnUI.Node(set.go.transform, "Row_" + k), C, C, new Vector2(0f, set.y), new Vector2(1000f, 56f));
        var row = r.gameObject.AddComponent<MenuSettingRow>();
        row.key = k;
        row.band = BurnUI.Raw(r, "Band", BurnUI.HGrad, new Color(0f, 0f, 0f, 0f));
        BurnUI.Full(row.band.rectTransform);
        row.label = BurnUI.Text(r, "Label", Labels[(int)k], BurnUI.Head, 34f, BurnUI.Bone);
        BurnUI.Place(row.label.rectTransform, new Vector2(0f, .5f), new Vector2(0f, .5f), new Vector2(30f, 0f), new Vector2(480f, 56f));
        row.value = BurnUI.Text(r, "Value", "", BurnUI.Body, 36f, BurnUI.Hot, TextAlignmentOptions.Center);
        BurnUI.Place(row.value.rectTransform, new Vector2(1f, .5f), new Vector2(1f, .5f), new Vector2(-10f, 0f), new Vector2(170f, 56f));
        // The closure captures `k`, so Refresh can read each row's display string without a
        // switch.
        r.gameObject.AddComponent<ValueSource>().get = () => Shown(k);
        if ((int)k < Lo.Length)
        {
            row.track = BurnUI.Place(BurnUI.Node(r, "Track"), new Vector2(1f, .5f), new Vector2(1f, .5f), new Vector2(-200f, 0f), new Vector2(300f, 32f));
            Line(row.track, "Line", BurnUI.Smoke);
            row.fill = Line(row.track, "Fill", BurnUI.Ember);
            row.knob = BurnUI.Place(BurnUI.Img(row.track, "Knob", BurnUI.Bone).rectTransform, C, C, Vector2.zero, new Vector2(16f, 32f));
        }
        rows.Add(row);
        // A or D changes any row by ±1. Enter or a click steps a toggle forward but does nothing
        // on a slider.
        Add(set, r, row.label, Labels[(int)k], () => { if (!row.IsSlider) Change(k, 1); }, d => Change(k, d), row.band);
    }

    static RectTransform Line(RectTransform p, string n, Color c)
    {
        var r = BurnUI.Full(BurnUI.Img(p, n, c).rectTransform);
        // The 13 px insets at top and bottom leave a 6 px line inside the 32 px track.
        r.offsetMin = new Vector2(0f, 13f); r.offsetMax = new Vector2(0f, -13f);
        return r;
    }

    void Refresh()
    {
        foreach (var r in rows)
        {
            r.value.text = r.GetComponent<ValueSource>().get();
            if (!r.IsSlider) continue;
            int i = (int)r.key;
            // The value is mapped to 0..1 along the track; FOV 85 gives (85 − 60) / 50 = 0.5.
            float t = Mathf.InverseLerp(Lo[i], Hi[i], Val(i));
            r.fill.anchorMax = new Vector2(t, 1f);
            r.knob.anchorMin = r.knob.anchorMax = new Vector2(t, .5f);
        }
    }

    // ручка ползунка тянется мышью: значение по x над дорожкой
    void Drag()
    {
        if (Input.GetMouseButtonDown(0))
            foreach (var r in rows)
                if (r.IsSlider && (BurnUI.Hover(r.track) || BurnUI.Hover(r.knob))) drag = r;
        if (!Input.GetMouseButton(0)) drag = null;
        if (drag && RectTransformUtility.ScreenPointToLocalPointInRectangle(drag.track, Input.mousePosition, null, out var lp))
        {
            var rc = drag.track.rect; int i = (int)drag.key;
            // The mouse x across the track is mapped into the range. On sensitivity, 30% of the
            // way gives 0.5 + 0.3 × 5.5 = 2.15, and Set snaps that to 2.25.
            Set(i, Mathf.Lerp(Lo[i], Hi[i], Mathf.InverseLerp(rc.x, rc.x + rc.width, lp.x)));
        }
    }

    static float Val(int i)
    {
        if (i == 0) return GameSettings.Volume;
        if (i == 1) return GameSettings.Sensitivity;
        if (i == 3) return GameSettings.Shake;
        // Any index other than 0, 1 and 3 reads FOV. The fallbacks run in order: the stored value
        // if positive, then the director's BaseFov, then the main camera's FOV, then 90.
        if (GameSettings.Fov > 0f) return GameSettings.Fov;
        if (live && live.sd) return live.sd.BaseFov;
        return Camera.main ? Camera.main.fieldOfView : 90f;
    }

    void Set(int i, float v)
    {
        // The value snaps to the step, then clamps; volume 0.37 becomes RoundToInt(3.7) × 0.1 =
        // 0.4.
        v = Mathf.Clamp(Mathf.RoundToInt(v / Step[i]) * Step[i], Lo[i], Hi[i]);
        // An unchanged value returns early, so holding a drag still does not save or click every
        // frame.
        if (Mathf.Abs(v - Val(i)) < 1e-4f) return;
        if (i == 0) GameSettings.Volume = v;
        else if (i == 1) GameSettings.Sensitivity = v;
        else if (i == 2) GameSettings.Fov = v;
        else GameSettings.Shake = v;
        Changed();
    }

    void Change(K k, int d)
    {
        int i = (int)k;
        if (i < Lo.Length) { Set(i, Val(i) + d * Step[i]); return; }
        // The subtitle size cycles through 0–2 both ways; stepping back from 0 gives (0 − 1 + 3) %
        // 3 = 2.
        if (k == K.Subtitles) GameSettings.SubSize = (GameSettings.SubSize + d + 3) % 3;
        else if (k == K.Fullscreen) GameSettings.Fullscreen = !GameSettings.Fullscreen;
        else GameSettings.VSync = !GameSettings.VSync;
        Changed();
    }

    /// <summary>
    /// Every change is applied and saved at once, and plays the move sound.
    /// </summary>
    void Changed() { GameSettings.Apply(); GameSettings.Save(); Snd(cMove); }

    static string Shown(K k)
    {
        switch (k)
        {
            case K.Volume: return Mathf.RoundToInt(GameSettings.Volume * 100f) + "%";
            case K.Shake: return Mathf.RoundToInt(GameSettings.Shake * 100f) + "%";
            case K.Sensitivity: return GameSettings.Sensitivity.ToString("0.00");
            // Going through Val means the fallback FOV is shown while no FOV is stored.
            case K.Fov: return Mathf.RoundToInt(Val(2)) + "°";
            case K.Subtitles: return GameSettings.SubNames[Mathf.Clamp(GameSettings.SubSize, 0, 2)];
            case K.Fullscreen: return GameSettings.Fullscreen ? "ВКЛ" : "ВЫКЛ";
            default: return GameSettings.VSync ? "ВКЛ" : "ВЫКЛ";
        }
    }

    // ---------- HUD игры ----------

    void BuildHud()
    {
        var c = canvas.transform;
        // As the canvas's first child, the beat vignette draws under the HUD and everything else.
        beat = BurnUI.Raw(c, "Beat", BurnUI.Radial, new Color(0f, 0f, 0f, 0f));
        BurnUI.Full(beat.rectTransform);
        hud = BurnUI.Full(BurnUI.Node(c, "HUD"));
        frame = BurnUI.Raw(hud, "Frame", BurnUI.RadialTight, new Color(0f, 0f, 0f, 0f));
        BurnUI.Full(frame.rectTransform);
        fire = new PixelFire(40, 56);
        gauge = BurnUI.Raw(hud, "Fire", fire.tex, Color.white);
        BurnUI.Place(gauge.rectTransform, Vector2.zero, Vector2.zero, new Vector2(48f, 24f), new Vector2(150f, 210f));
        // The bars sit on the top and bottom edges with zero height until Hud grows them.
        barTop = Bar(c, 1f); barBot = Bar(c, 0f);
        // Both covers start fully transparent. Black is created after white, so a black fade draws
        // over a white flash.
        white = Cover(c, "White"); black = Cover(c, "Black");
        subs = BurnUI.Node(c, "Subs");
        who = BurnUI.Text(subs, "Who", "", BurnUI.Head, 30f, Color.white, TextAlignmentOptions.Center);
        BurnUI.Place(who.rectTransform, new Vector2(.5f, 1f), new Vector2(.5f, 1f), Vector2.zero, new Vector2(1700f, 44f));
        line = BurnUI.Text(subs, "Line", "", BurnUI.Body, 46f, Color.white, TextAlignmentOptions.Center);
        BurnUI.Place(line.rectTransform, new Vector2(.5f, 0f), new Vector2(.5f, 0f), Vector2.zero, new Vector2(1700f, 70f));
        BurnUI.Shadow(who); BurnUI.Shadow(line);
        subs.gameObject.SetActive(false);
        promptRoot = BurnUI.Full(BurnUI.Node(c, "Prompt"));
    }

    static RectTransform Bar(Transform p, float y)
    {
        var r = BurnUI.Img(p, "Bar", Color.black).rectTransform;
        r.anchorMin = new Vector2(0f, y); r.anchorMax = new Vector2(1f, y); r.pivot = new Vector2(.5f, y);
        r.sizeDelta = Vector2.zero;
        return r;
    }

    static Image Cover(Transform p, string n)
    {
        var i = BurnUI.Img(p, n, new Color(0f, 0f, 0f, 0f));
        BurnUI.Full(i.rectTransform);
        return i;
    }

    void Hud()
    {
        float now = Time.unscaledTime;
        // субтитры: кто и что, внизу или вверху, с дрожью, проявляются и гаснут
        subs.gameObject.SetActive(sd.SubVisible);
        if (sd.SubVisible)
        {
            var c = sd.SubColor;
            // A line fades in over 0.25 s and out over its last 0.4 s. At 0.1 s after its start
            // the alpha is 0.1 / 0.25 = 0.4.
            c.a = Mathf.Clamp01(Mathf.Min((now - sd.SubStart) / .25f, (sd.SubUntil - now) / .4f));
            who.gameObject.SetActive(!string.IsNullOrEmpty(sd.SubWho));
            who.text = sd.SubWho; line.text = sd.SubText;
            who.color = c; line.color = c;
            who.fontSize = 30f * GameSettings.SubScale; line.fontSize = 46f * GameSettings.SubScale;
            var a = new Vector2(.5f, sd.SubTop ? 1f : 0f);
            var off = sd.SubShake ? new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 8f : Vector2.zero;
            // The block sits 150 px in from the top or bottom edge. When shaking, it jitters by up
            // to 8 px on each axis every frame.
            BurnUI.Place(subs, a, a, new Vector2(0f, sd.SubTop ? -150f : 150f) + off, new Vector2(1700f, 130f * GameSettings.SubScale));
        }
        // подсказка: "[E] / ЛКМ — ЗАБРАТЬ" → клавиши E, ЛКМ и подпись
        if (sd.Prompt != promptText)
        {
            promptText = sd.Prompt;
            // Deactivated first because Destroy only takes effect at the end of the frame.
            if (prompt) { prompt.gameObject.SetActive(false); Destroy(prompt.gameObject); }
            prompt = null;
            if (promptText != null)
            {
                // Without an em dash, d = −1: there are no keys, and Substring(0) makes the whole
                // string the label.
                int d = promptText.IndexOf('—');
                var keys = d < 0 ? new string[0] : promptText.Substring(0, d).Split('/');
                for (int i = 0; i < keys.Length; i++) keys[i] = keys[i].Trim().Trim('[', ']');
                prompt = BurnUI.HintRow(promptRoot, "Hint", keys, promptText.Substring(d + 1).Trim(), 48f, BurnUI.Bone);
                // The hint is centred at 26% of the screen height.
                BurnUI.Place(prompt, new Vector2(.5f, .26f), C, Vector2.zero, prompt.sizeDelta);
            }
        }
        // огонь-заряд и рамка
        hud.gameObject.SetActive(crt == 1 || crt == 0 && sd.HudVisible);
        if (hud.gameObject.activeSelf)
        {
            if (pc) fire.Step(pc.fireCharge / 5f, 0f, 2, .8f);
            // The frame alpha runs from 0.15 at rest to 0.75 at full flash.
            frame.color = new Color(BurnUI.Ember.r, BurnUI.Ember.g, BurnUI.Ember.b, .15f + .6f * Mathf.Clamp01(sd.FrameFlash));
        }
        beat.color = new Color(0f, 0f, 0f, sd.BeatDark);
        white.color = new Color(1f, 1f, 1f, sd.FlashWhite);
        black.color = new Color(0f, 0f, 0f, sd.FadeBlack);
        // The bars grow up to 130 px, eased by SmoothStep.
        barTop.sizeDelta = barBot.sizeDelta = new Vector2(0f, 130f * Mathf.SmoothStep(0f, 1f, sd.Bars));
        // смерть и титры
        if (sd.DeadAt >= 0f && now > sd.DeadAt + 1.5f && cur != death) { Free(true); Show(death); }
        if (sd.ShowCredits && cur != credits)
        {
            int s = (int)sd.RunTime;
            // RunTime is shown as m:ss; 125 s gives 2:05.
            credits.info.text = $"ВРЕМЯ  {s / 60}:{s % 60:00}\nДВЕРИ  {sd.Doors}\nВРАГИ  {sd.Enemies}";
            Free(true); Show(credits);
        }
    }

    // экран гаснет как кинескоп: HUD сжимается в полоску, потом в точку
    public static void CrtOff() { if (live && live.hud) live.StartCoroutine(live.Crt()); }

    IEnumerator Crt()
    {
        crt = 1;
        for (float t = 0f; t < .3f; t += Time.unscaledDeltaTime)
        {
            float k = t / .3f;
            // Uses unscaled time, so it still runs when the time scale is 0. The first half
            // squashes the height to 1%, and the second half shrinks the width to 0.
            hud.localScale = k < .5f ? new Vector3(1f, Mathf.Lerp(1f, .01f, k * 2f), 1f) : new Vector3(Mathf.Lerp(1f, 0f, k * 2f - 1f), .01f, 1f);
            yield return null;
        }
        hud.localScale = Vector3.zero; crt = 2;
    }
}
