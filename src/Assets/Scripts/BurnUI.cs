/*
 * Supplies shared UI building blocks for interfaces built from scripts: a fixed colour palette,
 * font assets and procedural textures, each created on first access and cached in a static field.
 * It also provides helpers that create screen-space canvases, bare RectTransform nodes, and images
 * or labels under them. The textures are white with alpha from a formula, so a Graphic's colour
 * tints them. Higher helpers are built from lower ones: KeyCap uses Node, Img, Text and Full, and
 * HintRow lays out KeyCaps and slash separators in a horizontal row that sizes itself to its
 * content.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Общая UI‑база игры: палитра, шрифты, процедурные текстуры (виньетки, градиенты, ореол, зерно),
// сборка каркаса Canvas/узлов и примитивы (тексты, тени, огненный градиент, подсказки клавиш).
public static class BurnUI
{
    // палитра: тёплая, живая, умирающая
    public static readonly Color Bone   = new Color(0.92f, 0.89f, 0.84f);
    public static readonly Color Ash    = new Color(0.56f, 0.54f, 0.51f);
    public static readonly Color Smoke  = new Color(0.32f, 0.31f, 0.30f);
    public static readonly Color Ember  = new Color(1.00f, 0.42f, 0.09f);
    public static readonly Color Hot    = new Color(1.00f, 0.80f, 0.32f);
    public static readonly Color Blood  = new Color(0.86f, 0.07f, 0.04f);
    public static readonly Color Ink    = new Color(0.025f, 0.020f, 0.020f);
    public static readonly Color Dawn   = new Color(0.74f, 0.81f, 0.88f); // холодный предрассветный

    /// <summary>
    /// Backing caches for the font properties; a cache that holds a destroyed asset tests false, so
    /// its property builds the asset again.
    /// </summary>
    private static TMP_FontAsset fTitle, fHead, fBody, fBodyReg;

    /// <summary>
    /// Each getter builds its asset only on first use; when the font file is missing, TMP's default
    /// font asset is cached in place of the requested one.
    /// </summary>
    public static TMP_FontAsset Title   => fTitle   ? fTitle   : (fTitle   = LoadFont("RubikDistressed-Regular"));
    public static TMP_FontAsset Head    => fHead    ? fHead    : (fHead    = LoadFont("RussoOne-Regular"));
    public static TMP_FontAsset Body    => fBody    ? fBody    : (fBody    = LoadFont("PTSansNarrow-Bold"));
    public static TMP_FontAsset BodyReg => fBodyReg ? fBodyReg : (fBodyReg = LoadFont("PTSansNarrow-Regular"));

    // .ttf → TMP‑атлас (один раз)
    private static TMP_FontAsset LoadFont(string file)
    {
        // Resources.Load means the font must sit under a Resources/UI/Fonts folder in the project.
        var f = Resources.Load<Font>("UI/Fonts/" + file);
        if (!f) { Debug.LogWarning("BurnUI: нет шрифта " + file); return TMP_Settings.defaultFontAsset; }
        // Dynamic SDF atlas of 1024×1024 sampled at 72 points with 8 pixels of padding; glyphs are
        // added as text first needs them, and the final true lets further atlas pages be added
        // when one fills.
        var a = TMP_FontAsset.CreateFontAsset(f, 72, 8,
            UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA,
            1024, 1024, AtlasPopulationMode.Dynamic, true);
        a.name = file;
        return a;
    }

    // ---------- текстуры: все процедурно, белые (окраска цветом Graphic), альфа по формуле ----------
    private static Texture2D tH, tV, tRadial, tTight, tGlow, tNoise;

    // прозрачный центр → непрозрачные края (маска виньетки, тесная)
    public static Texture2D RadialTight => tTight ? tTight : (tTight = Grad(128, 128, (float x, float y) =>
    {
        float dx = (x-0.5f)*2f, dy = (y-0.5f)*2f;
        // UV 0..1 is mapped to -1..1 around the centre, and dx² weighted by 0.75 widens the clear
        // area sideways; alpha is 0 inside distance 0.18 and reaches 1 at 0.80, so the centre is
        // clear and a corner (distance √1.75≈1.32) clamps to 1.
        return Mathf.Pow(Mathf.Clamp01((Mathf.Sqrt(dx*dx*0.75f + dy*dy) - 0.18f) / 0.62f), 1.4f);
    }));
    // слева направо → 0 у правого края
    public static Texture2D HGrad => tH ? tH : (tH = Grad(128, 1, (float x, float y) => Mathf.Pow(1f - x, 1.6f)));
    // снизу вверх → 0 у верхнего края
    public static Texture2D VGrad => tV ? tV : (tV = Grad(1, 128, (float x, float y) => Mathf.Pow(1f - y, 1.6f)));
    /// <summary>
    /// Softer, wider vignette: clear out to distance 0.45 and fully opaque at 1.20, eased by
    /// SmoothStep; at the middle of a side edge the distance is √0.8≈0.89, so t≈0.59 and
    /// alpha≈0.64.
    /// </summary>
    public static Texture2D Radial => tRadial ? tRadial : (tRadial = Grad(128, 128, (float x, float y) =>
    {
        float dx = (x-0.5f)*2f, dy = (y-0.5f)*2f;
        return Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Mathf.Sqrt(dx*dx*0.8f + dy*dy) - 0.45f) / 0.75f));
    }));
    // круглый «тлеющий» ореол
    public static Texture2D Glow => tGlow ? tGlow : (tGlow = Grad(128, 64, (float x, float y) =>
    {
        float dx = (x-0.5f)*2f, dy = (y-0.5f)*2f;
        // Alpha is 1 at the centre and falls to 0 at normalised radius 1, squared for a soft
        // falloff; the circle is drawn in UV space, so its shape follows the rect that shows it.
        return Mathf.Pow(Mathf.Clamp01(1f - Mathf.Sqrt(dx*dx + dy*dy)), 2.0f);
    }));
    // мелкое зерно со случайной прозрачностью (мерцание огня и т.п.)
    public static Texture2D Noise
    {
        get
        {
            if (tNoise) return tNoise;
            // Point filtering keeps each grain a crisp pixel, and Repeat wrap lets UV offsets and
            // scales tile it.
            tNoise = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Point };
            var c = new Color32[128*128];
            // The fixed seed gives every run the same grain, with an independent random grey and
            // alpha for each pixel.
            var r = new System.Random(7);
            for (int i = 0; i < c.Length; i++)
            { byte v = (byte)r.Next(256); c[i] = new Color32(v, v, v, (byte)r.Next(256)); }
            // Apply(false, true) uploads without mipmaps and makes the texture non-readable, so
            // its pixels can't be read or rewritten afterwards.
            tNoise.SetPixels32(c); tNoise.Apply(false, true);
            return tNoise;
        }
    }
    /// <summary>
    /// Builds a w×h white texture with alpha from a(x, y), where both coordinates run 0..1
    /// including the edges; a dimension of 1 passes 0 instead of dividing by zero, so HGrad's 128×1
    /// sends x = 0, 1/127 … 1 with y = 0, and Clamp wrap keeps bilinear filtering from bleeding
    /// across edges.
    /// </summary>
    private static Texture2D Grad(int w, int h, Func<float, float, float> a)
    {
        var t = new Texture2D(w, h, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
        var px = new Color[w*h];
        for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            px[y*w + x] = new Color(1f, 1f, 1f,
                a(w > 1 ? x/(float)(w-1) : 0f, h > 1 ? y/(float)(h-1) : 0f));
        t.SetPixels(px); t.Apply(false, true);
        return t;
    }

    // ---------- каркас ----------

    // Канвас поверх экрана, масштаб от 1920×1080 (поровну по ширине и высоте).
    public static Canvas MakeCanvas(Transform parent, string name, int order)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // SetParent with false keeps local values, so the new node isn't offset by the parent's
        // world pose.
        go.transform.SetParent(parent, false);
        var c = go.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay; c.sortingOrder = order;
        var s = go.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(1920, 1080);
        // A match of 0.5 averages the width and height ratios in log space, so at 2560×1080 the
        // ratios 1.333 and 1 give a scale of √1.333≈1.155.
        s.matchWidthOrHeight = 0.5f;
        return c;
    }

    // Пустой узел с RectTransform (без префабов), позиционирование задаётся явно.
    public static RectTransform Node(Transform parent, string name)
    {
        // The GameObject is created with a RectTransform, so the cast on return always succeeds.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    // Centred stretch anchors fill parent
    public static RectTransform Full(RectTransform r)
    {
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.pivot = new Vector2(.5f, .5f);
        // Zero offsets make the node exactly the parent's size; callers can then set offsetMin and
        // offsetMax as insets, as KeyCap does.
        r.offsetMin = r.offsetMax = Vector2.zero;
        return r;
    }
    // фикс: anchor в точке (0..1 родителя), свой pivot, позиция/размер в пикселях Canvas
    public static RectTransform Place(RectTransform r, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
    {
        // With point anchors, sizeDelta is the literal size and pos runs from the anchor point to
        // the pivot.
        r.anchorMin = r.anchorMax = anchor; r.pivot = pivot;
        r.anchoredPosition = pos; r.sizeDelta = size;
        return r;
    }

    // ---------- примитивы GUI ----------

    public static Image Img(Transform parent, string name, Color c)
    { var i = Node(parent, name).gameObject.AddComponent<Image>(); i.color = c; i.raycastTarget = false; return i; }
    /// <summary>
    /// Like Img, raycastTarget is turned off so decorative graphics never block clicks on UI
    /// beneath them.
    /// </summary>
    public static RawImage Raw(Transform parent, string name, Texture tex, Color c)
    { var i = Node(parent, name).gameObject.AddComponent<RawImage>(); i.texture = tex; i.color = c; i.raycastTarget = false; return i; }

    /// <summary>
    /// NoWrap with Overflow lets text spill past its rect instead of wrapping or clipping, so the
    /// rect mostly matters for alignment and layout.
    /// </summary>
    public static TextMeshProUGUI Text(Transform parent, string name, string s, TMP_FontAsset font,
                                       float size, Color c,
                                       TextAlignmentOptions align = TextAlignmentOptions.Left)
    {
        var t = Node(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = font; t.fontSize = size; t.color = c; t.alignment = align; t.text = s;
        t.raycastTarget = false; t.textWrappingMode = TextWrappingModes.NoWrap; t.overflowMode = TextOverflowModes.Overflow;
        return t;
    }
    // мягкая тень для читаемости (underlay TMP)
    public static void Shadow(TMP_Text t, float soft = 0.4f, float off = 1.2f, float alpha = 0.85f)
    {
        // fontMaterial gives this label its own material instance, so the underlay affects only
        // this text and not others sharing the font; the offsets push the shadow down and half as
        // far right.
        var m = t.fontMaterial;
        m.EnableKeyword("UNDERLAY_ON");
        m.SetColor("_UnderlayColor", new Color(0, 0, 0, alpha));
        m.SetFloat("_UnderlaySoftness", soft);
        m.SetFloat("_UnderlayOffsetX", off*0.5f);
        m.SetFloat("_UnderlayOffsetY", -off);
        m.SetFloat("_UnderlayDilate", 0.15f);
    }
    public static void FireGradient(TMP_Text t)
    {
        // градиент угли→огонь по вертикали (верх букв ярче)
        t.enableVertexGradient = true;
        // The vertex gradient is multiplied by the base colour, so white leaves it unchanged; the
        // corners are top-left, top-right, bottom-left and bottom-right, which makes the tops Hot.
        t.color = Color.white;
        t.colorGradient = new VertexGradient(Hot, Hot, Ember, new Color(0.8f, 0.16f, 0.04f));
    }

    // клавиша: костяная рамка, буква внутри → готовая RectTransform подсказки
    public static RectTransform KeyCap(Transform parent, string key, float h = 40f)
    {
        var cap = Node(parent, "Key_" + key);
        var outer = cap.gameObject.AddComponent<Image>();
        outer.color = new Color(Bone.r, Bone.g, Bone.b, 0.85f); outer.raycastTarget = false;
        var inner = Img(cap, "Inner", new Color(0.06f, 0.055f, 0.05f, 0.95f));
        // The inner panel is inset 2 px on the left, right and bottom but 4 px at the top, so the
        // bone frame shows thicker above.
        Full(inner.rectTransform); inner.rectTransform.offsetMin = new Vector2(2, 2); inner.rectTransform.offsetMax = new Vector2(-2, -4);
        var t = Text(cap, "Label", key, Head, h*0.46f, Bone, TextAlignmentOptions.Center);
        Full(t.rectTransform); t.rectTransform.offsetMin = new Vector2(0, 2);
        // The mesh is forced now so that preferredWidth reflects the new label before any layout
        // pass runs.
        t.ForceMeshUpdate();
        // The width is never below h: with h=40, a 12 px label gives max(40, 12+24)=40, while a 50
        // px label gives 74.
        float w = Mathf.Max(h, t.preferredWidth + h*0.6f);
        cap.sizeDelta = new Vector2(w, h);
        // The LayoutElement lets HintRow's HorizontalLayoutGroup read the cap's size.
        var le = cap.gameObject.AddComponent<LayoutElement>();
        le.preferredWidth = w; le.preferredHeight = h;
        return cap;
    }
    // последовательность клавиш через «/», после — подпись
    public static RectTransform HintRow(Transform parent, string name, string[] keys, string label, float h, Color labelCol, float labelSize = 0f)
    {
        var row = Node(parent, name);
        // The left pivot makes the row grow rightward from its position as the ContentSizeFitter
        // replaces the placeholder width of 10.
        row.sizeDelta = new Vector2(10, h); row.pivot = new Vector2(0, .5f);
        var g = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        g.spacing = h*0.25f; g.childAlignment = TextAnchor.MiddleLeft;
        // The group sets child widths from their preferred widths but leaves heights alone, so
        // every item keeps its own height.
        g.childControlWidth = true; g.childControlHeight = false; g.childForceExpandWidth = false; g.childForceExpandHeight = false;
        row.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        for (int i = 0; i < keys.Length; i++)
        {
            // Separators go only between keys, so { "W", "Up" } yields W / Up.
            if (i > 0) { var s = Text(row, "Slash", "/", Body, h*0.6f, Ash, TextAlignmentOptions.Center); s.rectTransform.sizeDelta = new Vector2(h*0.4f, h); }
            KeyCap(row, keys[i], h);
        }
        if (!string.IsNullOrEmpty(label))
        {
            // A labelSize of 0 or less falls back to 0.62·h.
            var l = Text(row, "Label", label, Body, labelSize > 0 ? labelSize : h*0.62f, labelCol);
            l.rectTransform.sizeDelta = new Vector2(10, h); l.alignment = TextAlignmentOptions.Left;
        }
        return row;
    }

    // курсор над узлом (узел существует и активен в иерархии)
    public static bool Hover(RectTransform r)
        => r && r.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(r, Input.mousePosition, null);
}
