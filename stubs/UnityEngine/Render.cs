// Заглушка движка Unity (stand-in): свет, камера, рендереры, материалы, сетки, текстуры — данные без отрисовки
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Soft = 2 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, MiddleLeft = 3 }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f, innerSpotAngle = 21.8f;
        public LightShadows shadows;
        public float shadowStrength = 1f, shadowBias = 0.05f, shadowNormalBias = 0.4f, shadowNearPlane = 0.2f;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = new(0.192f, 0.302f, 0.475f, 0f);

        // включённая камера с тегом MainCamera, иначе первая включённая
        public static Camera main
        {
            get
            {
                // With no enabled camera tagged MainCamera, this stub falls back to the first
                // enabled camera; Unity returns null instead.
                Camera first = null;
                foreach (Camera c in Engine.Find(typeof(Camera), false))
                {
                    if (!c.enabled) continue;
                    if (c.tag == "MainCamera") return c;
                    first ??= c;
                }
                return first;
            }
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor = new(0.5f, 0.5f, 0.5f), ambientLight = new(0.212f, 0.227f, 0.259f);
        public static float fogDensity = 0.01f;
        public static Material skybox;
        public static Light sun;
    }

    public class Renderer : Component
    {
        Material[] slots = { null };
        readonly List<Material> owned = new();
        MaterialPropertyBlock block;
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial { get => slots[0]; set => slots[0] = value; }
        public Material[] sharedMaterials { get => (Material[])slots.Clone(); set => slots = (Material[])value.Clone(); }
        public Material material { get => Own(0); set => sharedMaterial = value; }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++) Own(i);
                return (Material[])slots.Clone();
            }
        }
        // своя копия общего материала в слоте, как в Unity
        Material Own(int i)
        {
            if (owned.Contains(slots[i])) return slots[i];
            var m = slots[i] ? new Material(slots[i]) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
            m.name += " (Instance)"; owned.Add(m);
            return slots[i] = m;
        }
        public void SetPropertyBlock(MaterialPropertyBlock b) { block = new MaterialPropertyBlock(); block.colors = new(b.colors); }
        public void GetPropertyBlock(MaterialPropertyBlock b) { b.colors = block != null ? new(block.colors) : new(); }

        // мировой AABB сетки
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : transform.WorldBounds(mesh.bounds);
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public sealed class Mesh : Object
    {
        public Bounds bounds;
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); }
        /// <summary>
        /// The submesh index is ignored here and the whole triangle list is replaced, unlike Unity,
        /// which sets triangles per submesh.
        /// </summary>
        public void SetTriangles(IList<int> t, int submesh) { triangles = new List<int>(t).ToArray(); }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        static readonly Dictionary<string, float> globals = new();
        /// <summary>
        /// This stub returns a new shader for any name, unlike Unity, which returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public static void SetGlobalFloat(string name, float v) { globals[name] = v; }
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) ? v : 0f;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new();
        readonly HashSet<string> keywords = new();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material m)
        {
            shader = m.shader; name = m.name;
            props = new(m.props); keywords = new(m.keywords);
        }

        public Color color
        {
            get => props.TryGetValue("_Color", out var v) ? (Color)v : Color.white;
            set => props["_Color"] = value;
        }
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetColor(string n, Color c) { props[n] = c; }
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : new Color(0, 0, 0, 0);
        public void SetFloat(string n, float f) { props[n] = f; }
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public void SetTextureOffset(string n, Vector2 o) { props[n + "_Offset"] = o; }
        public void EnableKeyword(string k) { keywords.Add(k); }
        public void DisableKeyword(string k) { keywords.Remove(k); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, Color> colors = new();
        public void SetColor(int id, Color c) { colors[id] = c; }
        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : new Color(0, 0, 0, 0);
    }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color32[width * height];
        }
        public void SetPixels(Color[] c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c[i]; }
        public void SetPixels32(Color32[] c) { c.CopyTo(pixels, 0); }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public sealed class Font : Object { }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
    }

    public sealed class AnimationCurve
    {
        readonly List<(float time, float value)> keys = new();
        public int AddKey(float time, float value)
        {
            int i = keys.Count;
            while (i > 0 && keys[i - 1].time > time) i--;
            keys.Insert(i, (time, value));
            return i;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}
