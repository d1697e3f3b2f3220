/*
 * Runs a cellular fire effect on a grid of heat values 0..36 and writes it into a point-filtered
 * texture each time Step is called. Step reseeds the bottom row from the level, rebuilds every
 * higher row from the row below with random drift and cooling, then maps heat through a static
 * 37-entry palette built by the first instance.
 */
using UnityEngine;

public class PixelFire
{
    public readonly int w, h;
    public readonly Texture2D tex;
    private readonly byte[] f;
    private readonly Color32[] px;
    private readonly System.Random rnd = new System.Random();
    private static Color32[] pal;

    public PixelFire(int w, int h)
    {
        this.w = w; this.h = h;
        f = new byte[w * h];
        px = new Color32[w * h];
        tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        tex.wrapMode = TextureWrapMode.Clamp;
        if (pal == null) BuildPalette();
        tex.SetPixels32(px);
        tex.Apply(false);
    }

    private static void BuildPalette()
    {
        int[] hex = {0x070707,0x1F0707,0x2F0F07,0x470F07,0x571707,0x671F07,0x771F07,0x8F2707,0x9F2F07,0xAF3F07,
            0xBF4707,0xC74707,0xDF4F07,0xDF5707,0xDF5707,0xD75F07,0xD75F07,0xD7670F,0xCF6F0F,0xCF770F,
            0xCF7F0F,0xCF8717,0xC78717,0xC78F17,0xC7971F,0xBF9F1F,0xBF9F1F,0xBFA727,0xBFA727,0xBFAF2F,
            0xB7AF2F,0xB7B72F,0xB7B737,0xCFCF6F,0xDFDF9F,0xEFEFC7,0xFFFFFF};
        pal = new Color32[37];
        for (int i = 0; i < 37; i++)
        {
            // Alpha grows by 17 per index and caps at 245, so heat 0 is transparent, heat 5 gives
            // 85, and heat 15 and above give 245.
            byte a = (byte)(i == 0 ? 0 : Mathf.Clamp(i * 17, 0, 245));
            pal[i] = new Color32((byte)(hex[i] >> 16), (byte)((hex[i] >> 8) & 255), (byte)(hex[i] & 255), a);
        }
    }

    // level 0..1
    public void Step(float level, float wind = 0f, int decay = 2, float srcWidth = 1f)
    {
        int src = Mathf.Clamp(Mathf.RoundToInt(36f * level), 0, 36);
        float half = w * srcWidth * 0.5f, cx = (w-1) * 0.5f;
        for (int x = 0; x < w; x++)
        {
            // Cells inside the centred band get src minus 0..5; with w=64 and srcWidth 0.5,
            // |x−31.5|≤16 covers x 16..47.
            int v = Mathf.Abs(x - cx) <= half ? src - (src > 0 ? rnd.Next(0, 6) : 0) : 0;
            f[x] = (byte)Mathf.Clamp(v, 0, 36);
        }
        int sign = wind > 0.3f ? 1 : wind < -0.3f ? -1 : 0;
        for (int y = h - 1; y >= 1; y--)
        {
            int row = y * w, below = (y - 1) * w;
            for (int x = 0; x < w; x++)
            {
                int s = x + rnd.Next(-1, 2) + (rnd.Next(3) == 0 ? sign : 0);
                // Wraps sideways, so drift off one edge reappears on the other.
                if (s < 0) s += w; else if (s >= w) s -= w;
                // One time in four a cell keeps its source heat; otherwise it cools by 1..decay.
                int v = f[below + s] - (rnd.Next(4) == 0 ? 0 : rnd.Next(1, decay + 1));
                f[row + x] = (byte)(v < 0 ? 0 : v);
            }
        }
        for (int i = 0; i < f.Length; i++) px[i] = pal[f[i]];
        tex.SetPixels32(px);
        tex.Apply(false);
    }
}
