// Заглушка движка Unity (stand-in): TextMeshPro — текст как данные, ширина оценивается по длине строки
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA = 4169 }
}

namespace TMPro
{
    public enum AtlasPopulationMode { Static, Dynamic }
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514 }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color tl, Color tr, Color bl, Color br) { topLeft = tl; topRight = tr; bottomLeft = bl; bottomRight = br; }
    }

    public sealed class TMP_FontAsset : ScriptableObject
    {
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
            => new() { name = font ? font.name : "" };
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset def;
        public static TMP_FontAsset defaultFontAsset => def ??= new TMP_FontAsset { name = "LiberationSans SDF" };
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        Material mat;
        public string text = "";
        public TMP_FontAsset font = TMP_Settings.defaultFontAsset;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableVertexGradient;
        public VertexGradient colorGradient = new(Color.white, Color.white, Color.white, Color.white);
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;

        public float alpha { get => color.a; set => color.a = value; }
        // свой экземпляр материала шрифта
        public Material fontMaterial => mat ??= new Material(Shader.Find("TextMeshPro/Distance Field")) { name = font ? font.name + " Material (Instance)" : "" };
        /// <summary>
        /// Width is estimated as half the font size per character, so "Hello" at size 36 gives 5 ×
        /// 36 × 0.5 = 90; real TextMeshPro measures the font's glyph advances instead.
        /// </summary>
        public float preferredWidth => string.IsNullOrEmpty(text) ? 0f : text.Length * fontSize * 0.5f;
        /// <summary>
        /// Empty here, whereas TextMeshPro rebuilds the text mesh on this call.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
