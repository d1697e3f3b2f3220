using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// ВСЯ атмосфера уровня одним компонентом:
///  • объёмные световые шафты от прожекторов и уличных огней + ореолы
///  • огонь/тлеющие угли/дым/пар на реквизите (по имени объекта)
///  • пыль в воздухе у камеры, угли погони, огонь у фигуры DevilFace, выбросы и вспышки при разрушениях
/// Меши шафта и ореола строятся процедурно.
/// </summary>
[DefaultExecutionOrder(50)]
public class AtmosphereFX : MonoBehaviour
{
    /// <summary>
    /// Cached property ID shared by shafts and halos; each lamp's colour goes in RGB and its
    /// per-frame strength goes in alpha.
    /// </summary>
    static readonly int TintId = Shader.PropertyToID("_Tint");

    /// <summary>
    /// When either material is unassigned, MakeShaft or MakeHalo returns early and that kind of
    /// renderer is never created, but the lamps still flicker and still take part in shadow
    /// selection.
    /// </summary>
    [Header("Свет")]
    public Material shaftMat, haloMat;
    /// <summary>
    /// Per-light record, built once in BuildLamps and updated every frame by UpdateLamps.
    /// </summary>
    class Lamp
    {
        /// <summary>
        /// Scene light this record drives; it may be destroyed later, which UpdateLamps detects
        /// with !lp.l.
        /// </summary>
        public Light l;
        /// <summary>
        /// Intensity captured at build time; flicker multiplies this value rather than the current
        /// one, so factors never compound from frame to frame.
        /// </summary>
        public float baseI;
        /// <summary>
        /// Noise phase offset of n * 7.31, so the third light found gets 21.93 and no two lamps
        /// flicker in step.
        /// </summary>
        public float seed;
        /// <summary>
        /// Chosen from the light's name prefix in BuildLamps and used as the switch key in
        /// LampFactor.
        /// </summary>
        public int kind;               // 0 steady, 1 flicker, 2 fire, 3 neon blink
        /// <summary>
        /// Either renderer stays null when no shaft or halo was built for this light; UpdateLamps
        /// checks both before use.
        /// </summary>
        public MeshRenderer shaft, halo;
        /// <summary>
        /// Base alpha for shaft and halo, later multiplied by flicker, dawn and the global
        /// strength.
        /// </summary>
        public float shaftA, haloA;
        /// <summary>
        /// Light colour captured once at build; later colour changes on the light do not reach the
        /// shaft or halo tint.
        /// </summary>
        public Color col;
        /// <summary>
        /// Shadow weight from 0 to 1, eased toward the target each frame so shadows fade in and
        /// out.
        /// </summary>
        public float shadowW;
    }
    /// <summary>
    /// Holds every non-directional active light outside CITY_Backdrop, including lights that got no
    /// shaft or halo, so flicker and shadow selection still apply to them.
    /// </summary>
    readonly List<Lamp> lamps = new List<Lamp>();
    /// <summary>
    /// Rebuilt every 0.25 s with at most shadowLamps entries, nearest first.
    /// </summary>
    readonly List<Lamp> shadowed = new List<Lamp>();
    [Header("Настройки")]
    [Range(0, 8)] public int shadowLamps = 4;       // реалтайм-тени от стольких ближних ламп
    /// <summary>
    /// Multiplies shaft alpha only; halos ignore it.
    /// </summary>
    [Range(0f, 2f)] public float shaftStrength = 1f;
    /// <summary>
    /// Eased toward 0.25 while Dawn is set and back toward 1 otherwise; it dims shafts fully and
    /// halos halfway.
    /// </summary>
    float dawnK = 1f;

    [Header("Частицы")]
    public Material fireMat, emberMat, sparkMat, smokeMat, steamMat, dustMat, glintMat, hazeMat;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points here; the static Burst and
    /// Flash do nothing while it is null.
    /// </summary>
    public static AtmosphereFX I;
    /// <summary>
    /// Reset to false in Awake because a static outlives scene loads; read every frame by
    /// UpdateLamps and Update.
    /// </summary>
    public static bool Dawn;     // финал: днём — шафты тусклее, угли погони гаснут
    /// <summary>
    /// One block reused for every renderer; the tint is set on it right before each
    /// SetPropertyBlock call.
    /// </summary>
    MaterialPropertyBlock mpb;
    /// <summary>
    /// Optional; when absent, Update treats the story as never being in the chase phase.
    /// </summary>
    StoryDirector sd;
    /// <summary>
    /// Optional; when absent, Update uses full fire charge and half speed for the chase embers.
    /// </summary>
    RavePlayerController pc;
    /// <summary>
    /// Null without a main camera; then camera effects are never built, shadow selection never
    /// runs, and Update stops after the lamps.
    /// </summary>
    Transform cam;

    /// <summary>
    /// dust and embers follow the camera; the b-prefixed systems have zero emission rate and only
    /// get particles through Emit.
    /// </summary>
    ParticleSystem dust, embers, bSparks, bDust, bEmbers, bGlass, bFire, bSmoke, bSteam;
    /// <summary>
    /// Created only when a DevilFace child of Dealer is found; Update animates its intensity.
    /// </summary>
    Light devilLight;
    /// <summary>
    /// Unscaled time of the next shadow pick; it starts at 0, so the first Update picks at once.
    /// </summary>
    float nextShadowPick;

    /// <summary>
    /// Setting the instance in Awake makes it available to other components' Start methods before
    /// this component's own Start runs.
    /// </summary>
    void Awake() { I = this; Dawn = false; }

    void Start()
    {
        // Every builder runs before the Broken subscription, so OnBroken never fires before the
        // burst systems exist.
        mpb = new MaterialPropertyBlock();
        sd = FindAnyObjectByType<StoryDirector>();
        pc = FindAnyObjectByType<RavePlayerController>();
        cam = Camera.main ? Camera.main.transform : null;
        BuildLamps();
        BuildEmitters();
        BuildBursts();
        BuildCameraFX();
        // Static event, removed again in OnDestroy so a destroyed instance is no longer called.
        Breakable.Broken += OnBroken;
    }

    void OnDestroy()
    {
        // Unsubscribing here keeps the static event from holding on to this component after it is
        // gone.
        Breakable.Broken -= OnBroken;
        if (I == this) I = null;
    }

    // ---------------- свет ----------------

    static bool UnderCity(Transform t)
    {
        // Walks up the parent chain; any ancestor named exactly CITY_Backdrop excludes the light,
        // whatever its own name is.
        for (; t != null; t = t.parent) if (t.name == "CITY_Backdrop") return true;
        return false;
    }

    // не давать лучей: вывески-полигоны, бутафория, сцена финала
    static bool NoBeam(string n) => n.StartsWith("Laser") || n.StartsWith("Pit_") || n.Contains("Fill")
        || n.StartsWith("Billboard") || n.StartsWith("NeonSign")
        || n.StartsWith("Gap_") || n.StartsWith("Ledge_") || n.StartsWith("RoofB_") || n.StartsWith("Final_") || n.StartsWith("Moon")
        || n.StartsWith("FireLight") || n.StartsWith("Cine");

    /// <summary>
    /// Registers a Lamp for each eligible light, then decides by type and name whether it gets a
    /// shaft along its axis, a halo only, a downward shaft with a halo, or nothing.
    /// </summary>
    void BuildLamps()
    {
        // Shafts and halos hang under this container, not under their lights, so they stay where
        // they were placed even if a light moves.
        var root = new GameObject("FX_Lamps").transform;
        root.SetParent(transform, false);
        // Inactive lights are excluded, so a light activated later never gets a Lamp record.
        var allLights = FindObjectsByType<Light>(FindObjectsInactive.Exclude);
        // Counter starts at 1 so no seed is zero.
        int n = 1;
        foreach (var l in allLights)
        {
            // Directional lights are skipped entirely: no record, no flicker, no shadow
            // management.
            if (l.type == LightType.Directional) continue;
            if (UnderCity(l.transform)) continue;               // городской задник — без лучей
            string nm = l.name;
            var lp = new Lamp { l = l, baseI = l.intensity, seed = n++ * 7.31f, col = l.color };
            // FireLight lights still get the fire flicker even though NoBeam keeps them from
            // getting a shaft.
            lp.kind = nm.StartsWith("FlickerLight") ? 1 : nm.StartsWith("FireLight") ? 2 : nm.StartsWith("BlinkLight") ? 3 : 0;
            lamps.Add(lp);
            // Moon spot lights get a shaft along their forward axis, 0.8 × range long, with a
            // radius of tan(half angle) × range × 0.6. For example, spotAngle 60 and range 10 give
            // tan 30° ≈ 0.577, radius ≈ 3.46, length 8 and strength 0.5.
            if (l.type == LightType.Spot && nm.StartsWith("Moon"))
            {
                // лунный луч по оси прожектора
                MakeShaft(lp, root, l.transform.position, l.transform.forward, l.range * 0.8f,
                          Mathf.Tan(l.spotAngle * 0.5f * Mathf.Deg2Rad) * l.range * 0.6f, 0.5f);
            }
            else if (l.type == LightType.Point && !NoBeam(nm))
            {
                // A blink light gets a halo of size 0.35 and strength 1.2 at its own position; the
                // continue skips all the downward-beam code below.
                if (nm.StartsWith("BlinkLight"))
                {
                    // мигающая вывеска: только ореол
                    MakeHalo(lp, root, l.transform.position, 0.35f, 1.2f);
                    continue;
                }
                // балконные/фонарные — пучок ВНИЗ, пыль в луче
                var p = l.transform.position;
                // Default beam direction is straight down, used when a ceiling is found.
                Vector3 apex, dir = Vector3.down;
                // A ceiling within 1.3 m above puts the cone's top 7 cm under that surface; layer
                // mask -1 hits every layer and triggers are ignored.
                if (Physics.Raycast(p, Vector3.up, out var up, 1.3f, -1, QueryTriggerInteraction.Ignore))
                    apex = up.point + Vector3.down * 0.07f;
                else
                {
                    // потолка нет — ищем ближнюю стену по восьми направлениям
                    bool fnd = false; RaycastHit wh = default; float bd = 9f;
                    // Casts eight horizontal rays 45° apart, each 1.2 m long. It keeps the closest
                    // hit whose normal is nearly horizontal (|y| < 0.3), so floors and ceilings do
                    // not count as walls.
                    for (int k = 0; k < 8; k++)
                    {
                        // k × 45° yaw applied to forward gives the eight compass directions.
                        var d = Quaternion.Euler(0, k * 45f, 0) * Vector3.forward;
                        if (Physics.Raycast(p, d, out var wT, 1.2f, -1, QueryTriggerInteraction.Ignore) && wT.distance < bd && Mathf.Abs(wT.normal.y) < 0.3f)
                        { bd = wT.distance; wh = wT; fnd = true; }
                    }
                    // With neither a ceiling nor a wall, the light keeps its Lamp record (flicker,
                    // shadows) but gets no shaft or halo.
                    if (!fnd) continue;
                    // Apex sits 0.2 m out from the wall and 0.4 m up; the beam tilts away from the
                    // wall as down plus 0.28 × normal, normalised.
                    apex = wh.point + wh.normal * 0.2f + Vector3.up * 0.4f;
                    dir = (Vector3.down + wh.normal * 0.28f).normalized;
                }
                // The ray starts 5 cm along the beam so it does not hit the surface at the apex; a
                // hit gives its distance plus 0.1 m, and a miss within 9 m gives 5 m.
                float len = Physics.Raycast(apex + dir * 0.05f, dir, out var hh, 9f, -1, QueryTriggerInteraction.Ignore) ? hh.distance + 0.1f : 5f;
                // Worked example: a floor 3 m away gives len 3.1 and r = 1.395. A floor 0.5 m away
                // gives 0.6, clamped to 1.2, and r = max(0.54, 0.7) = 0.7.
                len = Mathf.Clamp(len, 1.2f, 8f);
                float r = Mathf.Clamp(len * 0.45f, 0.7f, 2.8f);
                // Shaft strength scales with intensity: 7 gives 0.5, 3 is raised to 0.35, and 28
                // is capped at 1.3.
                float str = Mathf.Clamp(l.intensity / 14f, 0.35f, 1.3f);
                MakeShaft(lp, root, apex, dir, len, r, str);
                // Halo size runs from 0.45 at intensity 0 to 0.8 at 20 and above; intensity 10
                // gives 0.625.
                MakeHalo(lp, root, apex + dir * 0.05f, Mathf.Lerp(0.45f, 0.8f, Mathf.Clamp01(l.intensity / 20f)), str);
            }
        }
    }

    // Конус 20 сторон, вершина в apex, основание вниз. UV: u — по кругу, v — высота.
    static Mesh coneMesh, quadMesh;

    /// <summary>
    /// Places one shared cone mesh at the apex, with X/Z scaled by the radius and Y by the length,
    /// and records the renderer and its base alpha on the lamp.
    /// </summary>
    void MakeShaft(Lamp lp, Transform root, Vector3 apex, Vector3 dir, float len, float radius, float strength)
    {
        if (!shaftMat) return;
        var go = new GameObject("Shaft_" + lp.l.name);
        go.transform.SetParent(root, false);
        // The cone mesh extends along local -Y, so rotating local down onto dir makes the beam
        // point along dir.
        go.transform.SetPositionAndRotation(apex, Quaternion.FromToRotation(Vector3.down, dir));
        go.transform.localScale = new Vector3(radius, len, radius);
        // Every shaft shares the one static cone mesh; only the transform scale differs.
        go.AddComponent<MeshFilter>().sharedMesh = Cone();
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = shaftMat;
        // Shafts neither cast nor receive shadows and skip light and reflection probes, so only
        // the material and the tint block decide their look.
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        mr.lightProbeUsage = LightProbeUsage.Off;
        mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
        lp.shaft = mr; lp.shaftA = strength;
    }

    /// <summary>
    /// Puts the shared unit quad at the given point with uniform scale; no rotation is applied
    /// here, so the quad keeps the identity rotation under its parent.
    /// </summary>
    void MakeHalo(Lamp lp, Transform root, Vector3 at, float size, float strength)
    {
        if (!haloMat) return;
        var go = new GameObject("Halo_" + lp.l.name);
        go.transform.SetParent(root, false);
        go.transform.position = at;
        go.transform.localScale = Vector3.one * size;
        go.AddComponent<MeshFilter>().sharedMesh = Quad();
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = haloMat;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        mr.lightProbeUsage = LightProbeUsage.Off;
        mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
        lp.halo = mr; lp.haloA = strength;
    }

    /// <summary>
    /// Builds a 20-sided truncated cone once: a top ring of radius 0.1 at y = 0 and a bottom ring
    /// of radius 1 at y = -1. The 21 vertex pairs repeat the seam so u can run from 0 to 1 without
    /// wrapping.
    /// </summary>
    static Mesh Cone()
    {
        // Cached in a static field, so all instances and all shafts reuse one mesh.
        if (coneMesh) return coneMesh;
        var v = new List<Vector3>(); var nrm = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
        const int SIDES = 20;
        // Vertical part of the side normals before normalising; it tilts them upward.
        float ty = 0.9f;
        for (int i = 0; i <= SIDES; i++)
        {
            float a = 2f * Mathf.PI * i / SIDES, cx = Mathf.Cos(a), sz = Mathf.Sin(a);
            var nn = new Vector3(cx, ty, sz).normalized;
            // Top-ring vertex with v = 1; the matching bottom vertex gets v = 0, so v measures
            // height along the beam.
            v.Add(new Vector3(cx * 0.1f, 0f, sz * 0.1f)); nrm.Add(nn); uv.Add(new Vector2((float)i / SIDES, 1f));
            v.Add(new Vector3(cx, -1f, sz)); nrm.Add(nn); uv.Add(new Vector2((float)i / SIDES, 0f));
        }
        for (int i = 0; i < SIDES; i++)
        {
            // Pair i uses indices 2i (top) and 2i+1 (bottom); the next pair supplies c and d, and
            // the last pair is the duplicated seam, so no index runs past the end.
            int a = i * 2, b = i * 2 + 1, c = i * 2 + 2, d = i * 2 + 3;
            tri.Add(a); tri.Add(c); tri.Add(b);  tri.Add(b); tri.Add(c); tri.Add(d);
        }
        coneMesh = new Mesh { name = "FX_Cone" };
        coneMesh.SetVertices(v); coneMesh.SetNormals(nrm); coneMesh.SetUVs(0, uv); coneMesh.SetTriangles(tri, 0);
        // Explicit bounds centred at y = -0.5 and 2.2 × 1.2 × 2.2 in size, covering x and z in
        // [-1.1, 1.1] and y in [-1.1, 0.1], a little wider than the mesh itself.
        coneMesh.bounds = new Bounds(new Vector3(0, -0.5f, 0), new Vector3(2.2f, 1.2f, 2.2f));
        return coneMesh;
    }

    /// <summary>
    /// Unit quad in the XY plane centred at the origin, with two triangles and UVs 0 to 1; it is
    /// built once and then cached like the cone.
    /// </summary>
    static Mesh Quad()
    {
        if (quadMesh) return quadMesh;
        quadMesh = new Mesh { name = "FX_Quad" };
        quadMesh.SetVertices(new List<Vector3> { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) });
        quadMesh.SetUVs(0, new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
        quadMesh.SetTriangles(new[] { 0, 2, 1, 0, 3, 2 }, 0);
        // Bounds three units wide, larger than the quad itself.
        quadMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 3f);
        return quadMesh;
    }

    /// <summary>
    /// Returns the intensity multiplier for the lamp's kind at time t; kind 0 and any unknown kind
    /// give 1.
    /// </summary>
    float LampFactor(Lamp lp, float t)
    {
        switch (lp.kind)
        {
            case 1:    // флуоресцентка: редкие заикания
                // Slow Perlin gate; only while it exceeds 0.66 does the tube stutter.
                float gate = Mathf.PerlinNoise(t * 0.7f + lp.seed, 3.1f);
                if (gate > 0.66f)
                {
                    // s steps 22 times per second, so the pseudo-random r from the scaled sine's
                    // fractional part stays fixed within each step; each step is either full
                    // brightness or 0.06.
                    float s = Mathf.Floor(t * 22f);
                    var h = Mathf.Sin((s + lp.seed) * 12.9898f) * 43758.547f; float r = h - Mathf.Floor(h);
                    return r > 0.45f ? 1f : 0.06f;
                }
                // Outside a stutter the lamp hums between 0.94 and 1.0.
                return 0.94f + 0.06f * Mathf.PerlinNoise(t * 9f, lp.seed);
            case 2:    // огонь: НИЗКОЧАСТОТНОЕ дыхание
                // Two noise layers at 7 and 23 Hz; the nominal range is 0.7 to 1.12, so fire can
                // briefly exceed its base intensity.
                return 0.7f + 0.3f * Mathf.PerlinNoise(t * 7f, lp.seed) + 0.12f * Mathf.PerlinNoise(t * 23f, lp.seed + 5f);
            case 3:    // мигающая вывеска: короткие вспышки
                // 1.3 s period with the light on for the first 12% (about 0.156 s); the seed
                // shifts each sign's phase.
                return ((t / 1.3f + lp.seed) % 1f) < 0.12f ? 1f : 0.04f;
        }
        return 1f;
    }

    /// <summary>
    /// Three passes. First it sets flicker and tints, then it picks the nearest lamps for shadows
    /// at most four times a second, and finally it fades each lamp's shadows toward its target.
    /// </summary>
    void UpdateLamps()
    {
        float t = Time.time;
        // At 0.5 per unscaled second, going from 1 to 0.25 takes 1.5 s, and it keeps moving while
        // time scale is zero.
        dawnK = Mathf.MoveTowards(dawnK, Dawn ? 0.25f : 1f, Time.unscaledDeltaTime * 0.5f);   // в финале шафты не исчезают, а тускнеют
        foreach (var lp in lamps)
        {
            // A destroyed light hides its shaft and halo; the Lamp stays in the list and is
            // skipped like this every frame.
            if (!lp.l) { if (lp.shaft) lp.shaft.enabled = false; if (lp.halo) lp.halo.enabled = false; continue; }   // лампу разбили — луч и ореол гаснут
            float f = LampFactor(lp, t);
            // Only animated kinds write intensity; steady lights are left alone, so other code can
            // set their intensity.
            if (lp.kind != 0) lp.l.intensity = lp.baseI * f;
            // The shaft and halo follow the light's own active state, so switching the light off
            // hides them.
            bool on = lp.l.isActiveAndEnabled;
            if (lp.shaft)
            {
                lp.shaft.enabled = on;
                // Alpha is shaftA × flicker × dawnK × shaftStrength; for example 0.5 × 1 × 0.25 ×
                // 1 = 0.125 at full dawn.
                mpb.SetColor(TintId, new Color(lp.col.r, lp.col.g, lp.col.b, lp.shaftA * f * dawnK * shaftStrength));
                lp.shaft.SetPropertyBlock(mpb);
            }
            if (lp.halo)
            {
                lp.halo.enabled = on;
                // Halos dim only to half at dawn: Lerp(0.5, 1, 0.25) = 0.625 of their base alpha.
                mpb.SetColor(TintId, new Color(lp.col.r, lp.col.g, lp.col.b, lp.haloA * f * Mathf.Lerp(0.5f, 1f, dawnK)));
                lp.halo.SetPropertyBlock(mpb);
            }
        }
        // Runs four times per unscaled second, not every frame; the candidate list is allocated
        // anew on each pick.
        if (cam && Time.unscaledTime > nextShadowPick)
        {
            nextShadowPick = Time.unscaledTime + 0.25f;
            shadowed.Clear();
            var cp = cam.position; var camFwd = cam.forward;
            var cand = new List<(float d, Lamp lp)>();
            foreach (var lp in lamps)
            {
                if (!lp.l || !lp.l.isActiveAndEnabled || lp.l.type == LightType.Directional) continue;
                // Blink signs never get shadows.
                if (lp.kind == 3) continue;                       // мигающая вывеска: тень ни к чему
                var d = lp.l.transform.position - cp;
                float dist = d.magnitude;
                // For range 10, lights beyond 18 m from the camera are skipped.
                if (dist > lp.l.range * 1.4f + 4f) continue;       // дальше радиуса света на тени смотреть нечего
                // The dot product is the distance along the camera's view axis; lights more than
                // one range behind the camera plane are dropped.
                if (Vector3.Dot(d, camFwd) < -lp.l.range) continue;   // далеко позади камеры
                cand.Add((dist, lp));
            }
            // Nearest first; the first shadowLamps entries become the shadowed set.
            cand.Sort((a, b) => a.d.CompareTo(b.d));
            for (int i = 0; i < cand.Count && i < shadowLamps; i++) shadowed.Add(cand[i].lp);
        }
        foreach (var lp in lamps)
        {
            if (!lp.l || lp.l.type == LightType.Directional) continue;
            bool want = shadowed.Contains(lp);
            // At 2.5 per second a full fade in or out takes 0.4 s.
            lp.shadowW = Mathf.MoveTowards(lp.shadowW, want ? 1f : 0f, Time.unscaledDeltaTime * 2.5f);   // плавно: без хлопка
            if (lp.shadowW > 0.001f)
            {
                // On the first frame with weight above zero, soft shadows are switched on with
                // fixed near-plane and bias values that replace the light's own settings.
                if (lp.l.shadows == LightShadows.None)
                {
                    lp.l.shadows = LightShadows.Soft; lp.l.shadowNearPlane = 0.2f;
                    lp.l.shadowBias = 0.04f; lp.l.shadowNormalBias = 0.6f;
                }
                // Shadow strength tops out at 0.92 at full weight.
                lp.l.shadowStrength = lp.shadowW * 0.92f;
            }
            else if (lp.l.shadows != LightShadows.None) lp.l.shadows = LightShadows.None;
        }
    }

    // ---------------- эмиттеры ----------------

    static ParticleSystem NewPS(string name, Transform parent, Vector3 pos, Material mat, int max, bool world = true)
    {
        // Parenting keeps the world position, and the position is then set explicitly, so pos is
        // always in world space.
        var go = new GameObject(name); if (parent) go.transform.SetParent(parent, true);
        go.transform.position = pos;
        // The system is stopped and cleared right away so the modules below are set up on an idle
        // system; each caller calls Play after its own setup.
        var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var m = ps.main;
        m.maxParticles = max;
        m.simulationSpace = world ? ParticleSystemSimulationSpace.World : ParticleSystemSimulationSpace.Local;
        // Hierarchy scaling lets a parent's scale affect particle size and shape.
        m.playOnAwake = true; m.loop = true; m.scalingMode = ParticleSystemScalingMode.Hierarchy;
        // Random start rotation over the full circle.
        m.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        var r = go.GetComponent<ParticleSystemRenderer>();
        r.sharedMaterial = mat;
        r.shadowCastingMode = ShadowCastingMode.Off;
        r.receiveShadows = false;
        r.lightProbeUsage = LightProbeUsage.Off;
        r.reflectionProbeUsage = ReflectionProbeUsage.Off;
        r.sortingFudge = 0f;
        return ps;
    }

    /// <summary>
    /// Each tuple gives one colour key and one alpha key at the same time, with alpha taken from
    /// the colour's a channel.
    /// </summary>
    static ParticleSystem.MinMaxGradient Grad(params (float t, Color c)[] keys)
    {
        var g = new Gradient();
        var ck = new GradientColorKey[keys.Length]; var ak = new GradientAlphaKey[keys.Length];
        for (int i = 0; i < keys.Length; i++)
        {
            ck[i] = new GradientColorKey(keys[i].c, keys[i].t);
            ak[i] = new GradientAlphaKey(keys[i].c.a, keys[i].t);
        }
        g.SetKeys(ck, ak);
        return new ParticleSystem.MinMaxGradient(g);
    }

    /// <summary>
    /// Takes flat time-value pairs, so (0, 0.6, 0.2, 1, 1, 0.25) becomes keys (0, 0.6), (0.2, 1)
    /// and (1, 0.25); an odd trailing value is ignored and the curve multiplier is 1.
    /// </summary>
    static ParticleSystem.MinMaxCurve Curve(params float[] kv)
    {
        var ac = new AnimationCurve();
        for (int i = 0; i + 1 < kv.Length; i += 2) ac.AddKey(kv[i], kv[i + 1]);
        return new ParticleSystem.MinMaxCurve(1f, ac);
    }

    /// <summary>
    /// Turns on noise with damping, so the strength stays in step with the frequency.
    /// </summary>
    static void Noise(ParticleSystem ps, float strength, float freq, float scroll = 0.3f)
    {
        var n = ps.noise; n.enabled = true;
        n.strength = strength; n.frequency = freq; n.scrollSpeed = scroll;
        n.quality = ParticleSystemNoiseQuality.Medium; n.damping = true;
    }

    /// <summary>
    /// Looping upward flame cone; scale multiplies speed, size, cone radius and noise strength,
    /// while the 38-per-second rate stays fixed.
    /// </summary>
    public ParticleSystem Flames(Transform parent, Vector3 pos, float scale)
    {
        var ps = NewPS("FX_Flames", parent, pos, fireMat, 80);
        var m = ps.main;
        m.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.85f);
        m.startSpeed = new ParticleSystem.MinMaxCurve(0.6f * scale, 1.5f * scale);
        m.startSize = new ParticleSystem.MinMaxCurve(0.2f * scale, 0.4f * scale);
        m.gravityModifier = -0.15f;                     // огонь тянет вверх
        var em = ps.emission; em.rateOverTime = 38f;
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone;
        // Rotating the cone -90° about X turns its default +Z axis to +Y, so every emitter built
        // this way fires upward.
        sh.angle = 6f; sh.radius = 0.22f * scale; sh.rotation = new Vector3(-90, 0, 0);
        var col = ps.colorOverLifetime; col.enabled = true;
        // Particles are born transparent, peak by 12% of life, and redden to nothing by the end.
        col.color = Grad((0f, new Color(1f, 0.95f, 0.7f, 0f)),
                         (0.12f, new Color(1f, 0.75f, 0.3f, 1f)),
                         (0.5f, new Color(1f, 0.35f, 0.06f, 0.8f)),
                         (1f, new Color(0.6f, 0.05f, 0.02f, 0f)));
        var sz = ps.sizeOverLifetime; sz.enabled = true;
        // Size starts at 0.6, reaches full at 20% of life, and shrinks to 0.25.
        sz.size = Curve(0f, 0.6f, 0.2f, 1f, 1f, 0.25f);
        var ro = ps.rotationOverLifetime; ro.enabled = true;
        ro.z = new ParticleSystem.MinMaxCurve(-1.5f, 1.5f);
        Noise(ps, 0.35f * scale, 1.6f, 0.8f);
        ps.Play();
        return ps;
    }

    /// <summary>
    /// Rising sparks with a caller-chosen rate; start colour is random between the two oranges.
    /// </summary>
    public ParticleSystem Embers(Transform parent, Vector3 pos, float scale, float rate)
    {
        var ps = NewPS("FX_Embers", parent, pos, emberMat, 120);
        var m = ps.main;
        m.startLifetime = new ParticleSystem.MinMaxCurve(1.4f, 3.2f);
        m.startSpeed = new ParticleSystem.MinMaxCurve(0.9f * scale, 2.6f * scale);
        m.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.06f);
        m.gravityModifier = -0.05f;
        m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.55f, 0.15f), new Color(1f, 0.8f, 0.35f));
        var em = ps.emission; em.rateOverTime = rate;
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone;
        sh.angle = 18f; sh.radius = 0.2f * scale; sh.rotation = new Vector3(-90, 0, 0);
        var col = ps.colorOverLifetime; col.enabled = true;
        col.color = Grad((0f, new Color(1f, 1f, 1f, 1f)), (0.7f, new Color(1f, 0.5f, 0.2f, 0.9f)), (1f, new Color(1f, 0.1f, 0.05f, 0f)));
        Noise(ps, 0.9f, 1.2f, 0.6f);
        ps.Play();
        return ps;
    }

    /// <summary>
    /// The steam flag swaps the name and material, shortens the lifetime, and lowers the peak alpha
    /// from 0.7 to 0.55.
    /// </summary>
    public ParticleSystem Smoke(Transform parent, Vector3 pos, float scale, bool steam, float rate)
    {
        var ps = NewPS(steam ? "FX_Steam" : "FX_Smoke", parent, pos, steam ? steamMat : smokeMat, 90);
        var m = ps.main;
        m.startLifetime = new ParticleSystem.MinMaxCurve(steam ? 2.4f : 3.5f, steam ? 4f : 6f);
        m.startSpeed = new ParticleSystem.MinMaxCurve(0.35f * scale, 0.9f * scale);
        m.startSize = new ParticleSystem.MinMaxCurve(0.35f * scale, 0.7f * scale);
        m.gravityModifier = -0.02f;
        var em = ps.emission; em.rateOverTime = rate;
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone;
        sh.angle = 12f; sh.radius = 0.2f * scale; sh.rotation = new Vector3(-90, 0, 0);
        var col = ps.colorOverLifetime; col.enabled = true;
        col.color = steam
            ? Grad((0f, new Color(1, 1, 1, 0f)), (0.15f, new Color(1, 1, 1, 0.55f)), (1f, new Color(1, 1, 1, 0f)))
            : Grad((0f, new Color(1, 1, 1, 0f)), (0.2f, new Color(1, 1, 1, 0.7f)), (1f, new Color(1, 1, 1, 0f)));
        var sz = ps.sizeOverLifetime; sz.enabled = true;
        // Puffs grow from 0.4 to 2.6 times their start size.
        sz.size = Curve(0f, 0.4f, 1f, 2.6f);
        var ro = ps.rotationOverLifetime; ro.enabled = true;
        ro.z = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);
        Noise(ps, 0.25f * scale, 0.5f, 0.2f);
        ps.Play();
        return ps;
    }

    /// <summary>Дымка низко у пола — «дымный тоннель» даже без прожекторов</summary>
    public ParticleSystem Haze(Transform parent, Bounds area, Color tint, float density)
    {
        // The emitter sits 0.8 m above the bottom of the area.
        var ps = NewPS("FX_Haze", parent, new Vector3(area.center.x, area.min.y + 0.8f, area.center.z), hazeMat, 160);
        var m = ps.main;
        m.startLifetime = new ParticleSystem.MinMaxCurve(9f, 14f);
        m.startSpeed = new ParticleSystem.MinMaxCurve(0.02f, 0.12f);
        m.startSize = new ParticleSystem.MinMaxCurve(2.5f, 4.5f);
        m.startColor = tint;
        m.prewarm = true;                               // сразу заполнен — без «облачка с нуля» в кадре
        // Rate is footprint × 0.004 × density, clamped to 4–14. For example, a 40 × 20 area at
        // density 1.2 gives 3.84, raised to 4.
        var em = ps.emission; em.rateOverTime = Mathf.Clamp(area.size.x * area.size.z * 0.004f * density, 4f, 14f);
        var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Box;
        // Box covers 90% of the footprint and is 1.2 m tall.
        sh.scale = new Vector3(area.size.x * 0.9f, 1.2f, area.size.z * 0.9f);
        var col = ps.colorOverLifetime; col.enabled = true;
        col.color = Grad((0f, new Color(1, 1, 1, 0f)), (0.3f, new Color(1, 1, 1, 1f)), (0.7f, new Color(1, 1, 1, 1f)), (1f, new Color(1, 1, 1, 0f)));
        var ro = ps.rotationOverLifetime; ro.enabled = true;
        ro.z = new ParticleSystem.MinMaxCurve(-0.1f, 0.1f);
        Noise(ps, 0.15f, 0.2f, 0.05f);
        ps.Play();
        return ps;
    }

    /// <summary>
    /// Without an object named LEVEL the method returns at once, so no prop emitters, haze,
    /// cigarette smoke, devil fire or devilLight are made.
    /// </summary>
    void BuildEmitters()
    {
        var root = new GameObject("FX_Emitters").transform;
        root.SetParent(transform, false);
        var level = GameObject.Find("LEVEL");
        if (!level) return;
        // По префиксу имени: бочки с огнём, вентиляция и канализация
        foreach (var t in level.GetComponentsInChildren<Transform>(true))
        {
            string n = t.name;
            // Flames sit 5 cm under the barrel top, with embers 0.2 m and smoke 0.7 m above. All
            // three hang under the emitter root, so they do not follow a moved barrel.
            if (n.StartsWith("FireBarrel"))
            {
                var b = BoundsOf(t);
                var p = new Vector3(b.center.x, b.max.y - 0.05f, b.center.z);
                Flames(root, p, 1f);
                Embers(root, p + Vector3.up * 0.2f, 1f, 7f);
                Smoke(root, p + Vector3.up * 0.7f, 1f, false, 5f);
            }
            else if (n.StartsWith("Vent") || n.StartsWith("Pipe_Sewer"))
            {
                // Steam comes from the top centre of the vent's combined renderer bounds.
                var b = BoundsOf(t);
                Smoke(root, new Vector3(b.center.x, b.max.y, b.center.z), 0.8f, true, 6f);
            }
        }
        // Дымка в сценах-тоннелях: зал и два туннеля
        foreach (var z in new[] {
            ("Seg32_Corridor_hall",     new Color(0.55f, 0.25f, 0.75f, 0.10f), 1.2f),
            ("Seg49_Corridor_tunnelA",  new Color(0.45f, 0.50f, 0.45f, 0.07f), 0.8f),
            ("Seg51_Corridor_tunnelB",  new Color(0.45f, 0.50f, 0.45f, 0.07f), 0.8f) })
        {
            // Looked up by name across the whole scene, not only under LEVEL; a missing segment is
            // skipped.
            var seg = GameObject.Find(z.Item1);
            if (!seg) continue;
            var b = BoundsOf(seg.transform);
            // отступ от стен
            b.Expand(new Vector3(-1.5f, 0f, -1.5f));
            // Expanding by -1.5 shrinks each side by 0.75 m; areas left under 1 m on either axis
            // get no haze.
            if (b.size.x > 1f && b.size.z > 1f) Haze(root, b, z.Item2, z.Item3);
        }
        // Сигарета дилера: тонкая струйка дыма
        var dealer = GameObject.Find("Dealer");
        // Both the cigarette smoke and the devil fire are searched for only among Dealer's
        // children, inactive ones included.
        if (dealer)
        {
            foreach (var t in dealer.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "Cigarette_Ember")
                {
                    // Parented to the ember so the wisp moves with it; the overrides below change
                    // the system after Smoke has already started it.
                    var s = Smoke(t, t.position, 0.18f, true, 5f);
                    var m = s.main;
                    m.startSpeed = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);   // не вихрь — струйка у пальцев
                    m.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.10f);
                    m.startLifetime = new ParticleSystem.MinMaxCurve(2.0f, 3.2f);
                    var n = s.noise; n.strength = 0.12f; n.frequency = 1.5f;
                }
                // The fire and its embers are parented to the figure, and the flames switch to
                // local space so they move with it.
                if (t.name == "DevilFace")
                {
                    // огонь над фигурой + угли + свой маленький источник света
                    var apex = t.position + t.up * 0.32f;
                    var fl = Flames(t, apex, 0.42f);
                    var m = fl.main; m.simulationSpace = ParticleSystemSimulationSpace.Local;   // за быстрым пробегом не отстаёт
                    var sh = fl.shape; sh.radius = 0.14f;
                    var em = fl.emission; em.rateOverTime = 34f;
                    Embers(t, t.position + t.up * 0.35f, 0.6f, 9f);
                    // The light sits at a fixed local offset on the figure; Update drives its
                    // intensity each frame.
                    var go = new GameObject("Devil_FireLight");
                    go.transform.SetParent(t, false);
                    go.transform.localPosition = new Vector3(0f, 0.5f, -0.25f);
                    devilLight = go.AddComponent<Light>();
                    devilLight.type = LightType.Point;
                    devilLight.color = new Color(1f, 0.32f, 0.08f);
                    devilLight.range = 3f; devilLight.intensity = 2f;
                    devilLight.shadows = LightShadows.None;
                }
            }
        }
    }

    /// <summary>
    /// Union of all child renderer bounds, inactive ones included; with no renderer it returns a
    /// 0.5 m cube at the transform's position.
    /// </summary>
    static Bounds BoundsOf(Transform t)
    {
        var rs = t.GetComponentsInChildren<Renderer>(true);
        if (rs.Length == 0) return new Bounds(t.position, Vector3.one * 0.5f);
        // Starting from the first renderer's bounds keeps the world origin out of the union.
        var b = rs[0].bounds;
        foreach (var r in rs) b.Encapsulate(r.bounds);
        return b;
    }

    /// <summary>
    /// Builds seven pooled burst systems at the origin with zero emission rate, all looping and
    /// playing, so Emit can move them anywhere and spawn particles at once.
    /// </summary>
    void BuildBursts()
    {
        var root = new GameObject("FX_Bursts").transform;
        root.SetParent(transform, false);

        // искры: отскакивают от мира
        bSparks = NewPS("Burst_Sparks", root, Vector3.zero, sparkMat, 400);
        {
            // Looped with a zero rate: the system stays playing but spawns nothing by itself.
            var m = bSparks.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 1.1f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, 8f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.06f);
            m.gravityModifier = 1.4f;
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.85f, 0.5f), new Color(0.6f, 0.9f, 1f));
            var em = bSparks.emission; em.rateOverTime = 0;
            var sh = bSparks.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.2f;
            var col = bSparks.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 1)), (0.6f, new Color(1f, 0.6f, 0.2f, 1f)), (1f, new Color(1f, 0.2f, 0.05f, 0f)));
            // World collision lets sparks bounce; each hit costs 20% of their remaining lifetime.
            var coll = bSparks.collision; coll.enabled = true;
            coll.type = ParticleSystemCollisionType.World;
            coll.dampen = 0.4f; coll.bounce = 0.35f; coll.lifetimeLoss = 0.2f;
            coll.quality = ParticleSystemCollisionQuality.Low;
            var r = bSparks.GetComponent<ParticleSystemRenderer>();
            // Stretched along velocity so fast sparks read as streaks.
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.velocityScale = 0.05f; r.lengthScale = 1.5f;
        }

        // пыль
        bDust = NewPS("Burst_Dust", root, Vector3.zero, smokeMat, 200);
        {
            var m = bDust.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.4f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(0.8f, 3f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.5f, 1.3f);
            m.gravityModifier = 0.05f;
            m.startColor = new Color(0.75f, 0.7f, 0.65f, 0.45f);
            var em = bDust.emission; em.rateOverTime = 0;
            var sh = bDust.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.6f;
            var col = bDust.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 0.9f)), (1f, new Color(1, 1, 1, 0f)));
            var sz = bDust.sizeOverLifetime; sz.enabled = true;
            sz.size = Curve(0f, 0.6f, 1f, 1.8f);
            // Velocity limiting drags the puff down toward 0.5 m/s soon after the burst.
            var lv = bDust.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.15f; lv.limit = 0.5f;
        }

        // тлеющие угли
        bEmbers = NewPS("Burst_Embers", root, Vector3.zero, emberMat, 300);
        {
            var m = bEmbers.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 2f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 5f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.08f);
            // Negative gravity makes burst embers drift upward.
            m.gravityModifier = -0.15f;
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.45f, 0.1f), new Color(1f, 0.85f, 0.3f));
            var em = bEmbers.emission; em.rateOverTime = 0;
            var sh = bEmbers.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.4f;
            var col = bEmbers.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 1)), (1f, new Color(1f, 0.2f, 0.05f, 0f)));
            var lv = bEmbers.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.08f; lv.limit = 1.2f;
            Noise(bEmbers, 1f, 1.5f, 0.6f);
        }

        // стекло
        bGlass = NewPS("Burst_Glass", root, Vector3.zero, glintMat, 200);
        {
            var m = bGlass.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.4f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 4.5f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            m.gravityModifier = 1.6f;   // быстрее стекло на пол
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(0.7f, 1f, 0.85f), new Color(1f, 1f, 1f));
            var em = bGlass.emission; em.rateOverTime = 0;
            var sh = bGlass.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.15f;
            var col = bGlass.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 1)), (1f, new Color(1, 1, 1, 0f)));
            // Glass shards collide with the world like sparks but bounce less.
            var coll = bGlass.collision; coll.enabled = true;
            coll.type = ParticleSystemCollisionType.World; coll.dampen = 0.5f; coll.bounce = 0.2f;
            coll.quality = ParticleSystemCollisionQuality.Low;
        }

        // огонь
        bFire = NewPS("Burst_Fire", root, Vector3.zero, fireMat, 200);
        {
            var m = bFire.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.8f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(1f, 4f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.3f, 0.8f);
            m.gravityModifier = -0.4f;
            var em = bFire.emission; em.rateOverTime = 0;
            var sh = bFire.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.3f;
            var col = bFire.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1f, 0.95f, 0.7f, 1f)), (0.4f, new Color(1f, 0.45f, 0.08f, 0.9f)), (1f, new Color(0.5f, 0.05f, 0.02f, 0f)));
            var sz = bFire.sizeOverLifetime; sz.enabled = true;
            sz.size = Curve(0f, 0.7f, 0.3f, 1f, 1f, 0.3f);
            // Velocity limiting slows the fast initial flames to 1 m/s.
            var lv = bFire.limitVelocityOverLifetime; lv.enabled = true; lv.dampen = 0.2f; lv.limit = 1f;
        }

        bSmoke = NewPS("Burst_Smoke", root, Vector3.zero, smokeMat, 120);
        {
            var m = bSmoke.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(1.5f, 3f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.6f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.4f, 0.9f);
            m.gravityModifier = -0.08f;
            m.startColor = new Color(0.25f, 0.24f, 0.26f, 0.6f);
            var em = bSmoke.emission; em.rateOverTime = 0;
            var sh = bSmoke.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.3f;
            var col = bSmoke.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 0.9f)), (1f, new Color(1, 1, 1, 0f)));
            var sz = bSmoke.sizeOverLifetime; sz.enabled = true;
            sz.size = Curve(0f, 0.6f, 1f, 2.2f);
        }

        // пар
        bSteam = NewPS("Burst_Steam", root, Vector3.zero, steamMat, 120);
        {
            var m = bSteam.main; m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.2f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.6f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
            m.gravityModifier = -0.04f;
            m.startColor = new Color(1f, 1f, 1f, 0.8f);
            var em = bSteam.emission; em.rateOverTime = 0;
            var sh = bSteam.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.05f;
            var col = bSteam.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 0.9f)), (1f, new Color(1, 1, 1, 0f)));
            var sz = bSteam.sizeOverLifetime; sz.enabled = true;
            sz.size = Curve(0f, 0.5f, 1f, 3f);
            Noise(bSteam, 0.15f, 1.2f, 0.3f);
        }
        // All seven systems must be playing for their emitted particles to simulate.
        foreach (var ps in new[] { bSparks, bDust, bEmbers, bGlass, bFire, bSmoke, bSteam }) ps.Play();
    }

    /// <summary>
    /// Moves the shared system to the point and emits n particles. A positive radius overwrites the
    /// shape radius and stays for later calls, so the default -1 keeps whatever radius was last
    /// set.
    /// </summary>
    static void Emit(ParticleSystem ps, Vector3 at, int n, float radius = -1f)
    {
        if (!ps || n <= 0) return;
        ps.transform.position = at;
        if (radius > 0f) { var sh = ps.shape; sh.radius = radius; }
        ps.Emit(n);
    }

    /// <summary>Выброс частиц заданного вида в точке.</summary>
    public static void Burst(string kind, Vector3 at, int count, float radius = -1f)
    {
        // Does nothing when no instance exists; an unknown kind string matches no case and is
        // ignored.
        if (!I) return;
        switch (kind)
        {
            case "sparks": Emit(I.bSparks, at, count, radius); break;
            case "dust": Emit(I.bDust, at, count, radius); break;
            case "embers": Emit(I.bEmbers, at, count, radius); break;
            case "glass": Emit(I.bGlass, at, count, radius); break;
            case "fire": Emit(I.bFire, at, count, radius); break;
            case "smoke": Emit(I.bSmoke, at, count, radius); break;
            case "steam": Emit(I.bSteam, at, count, radius); break;
        }
    }

    /// <summary>Короткая вспышка света — из боевых/разрушительных событий</summary>
    public static void Flash(Vector3 at, Color c, float intensity, float range, float dur)
    {
        if (!I) return;
        // The coroutine runs on the instance, so the caller needs no MonoBehaviour of its own.
        I.StartCoroutine(I.FlashCo(at, c, intensity, range, dur));
    }

    IEnumerator FlashCo(Vector3 at, Color c, float intensity, float range, float dur)
    {
        // A standalone, unparented light, removed at the end of the coroutine.
        var go = new GameObject("FX_Flash"); go.transform.position = at;
        var l = go.AddComponent<Light>();
        l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity; l.shadows = LightShadows.None;
        // Uses unscaled time, so the flash fades even while the game is paused. The fall-off is
        // quadratic: at half of dur the intensity is 0.25 of its peak.
        for (float t = 0f; t < dur; t += Time.unscaledDeltaTime)
        {
            l.intensity = intensity * (1f - t / dur) * (1f - t / dur);
            yield return null;
        }
        Destroy(go);
    }

    // ---------------- реакция на разбитое ----------------

    void OnBroken(Breakable b)
    {
        // Picks effects for a broken object: enemies first, then doors by material name, then
        // other props by name, with plain dust as the fallback.
        if (!b) return;
        Bounds bb = BoundsOf(b.transform);
        var c = bb.center; string nm = b.name;
        // Burst radius follows object size; half-extents of 0.5 on each axis give 0.866 × 0.6 ≈
        // 0.52, clamped to 0.15–1.2.
        float r = Mathf.Clamp(bb.extents.magnitude * 0.6f, 0.15f, 1.2f);
        // The enemy check comes first and returns, so enemy flags win over door flags.
        if (b.isEnemy)
        {
            Burst("embers", c, 45, r);
            Burst("fire", c, 10, r * 0.6f);
            Flash(c, new Color(1f, 0.45f, 0.1f), 9f, 6f, 0.35f);
            return;
        }
        // Every door gets dust near its base; metal-sounding names add sparks and a flash, and a
        // name with Glass also adds shards, so one door can get all three.
        if (b.isDoor)
        {
            Burst("dust", new Vector3(c.x, bb.min.y + 0.6f, c.z), 26, r);
            if (nm.Contains("Iron") || nm.Contains("Steel") || nm.Contains("Roof") || nm.Contains("Exit") || nm.Contains("Fence") || nm.Contains("Gate"))
            {
                Burst("sparks", c, 30, r * 0.5f);
                Flash(c, new Color(1f, 0.75f, 0.4f), 5f, 5f, 0.15f);
            }
            if (nm.Contains("Glass")) Burst("glass", c, 60, r);
        }
        else
        {
            // Name checks run in order and return on match, so a name containing both NeonLamp and
            // Bottle gets only the neon effect.
            if (nm.Contains("NeonLamp"))
            {
                Burst("sparks", c, 55, 0.2f);
                Burst("glass", c, 25, 0.2f);
                Flash(c, new Color(0.8f, 0.9f, 1f), 10f, 6f, 0.2f);
                return;
            }
            if (nm.Contains("Speaker") || nm.Contains("DJDesk"))
            {
                Burst("sparks", c, 40, r * 0.5f);
                Burst("smoke", c, 10, r * 0.5f);
                Flash(c, new Color(0.7f, 0.85f, 1f), 7f, 5f, 0.18f);
                return;
            }
            if (nm.Contains("Bottle"))
            {
                Burst("glass", c, 18, 0.1f);
                return;
            }
            // Any other breakable only puffs dust.
            Burst("dust", c, 12, r);
        }
    }

    /// <summary>
    /// Needs the main camera; both systems are parented to this object and repositioned by Update,
    /// and world simulation leaves their particles in place as the camera moves.
    /// </summary>
    void BuildCameraFX()
    {
        if (!cam) return;

        // пыль в воздухе перед лицом
        dust = NewPS("FX_AirDust", transform, cam.position, dustMat, 320);
        {
            var m = dust.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(5f, 9f);
            // Zero start speed; the motes drift only through noise.
            m.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.012f, 0.03f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.92f, 0.8f, 0.6f), new Color(0.8f, 0.9f, 1f, 0.45f));
            var em = dust.emission; em.rateOverTime = 45;
            // A 9 × 4 × 9 box around the point 2.5 m ahead of the camera.
            var sh = dust.shape; sh.shapeType = ParticleSystemShapeType.Box; sh.scale = new Vector3(9, 4, 9);
            var col = dust.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 0f)), (0.2f, new Color(1, 1, 1, 1f)), (0.8f, new Color(1, 1, 1, 1f)), (1f, new Color(1, 1, 1, 0f)));
            // Prewarm is set before Play so the box is already full on the first frame.
            Noise(dust, 0.06f, 0.35f, 0.1f);
            // сразу заполнена — без пустого первого кадра
            m.prewarm = true; dust.Play();
        }

        // угли погони перед камерой (позицию ведёт Update)
        embers = NewPS("FX_ChaseEmbers", transform, cam.position, emberMat, 260);
        {
            var m = embers.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.6f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.4f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.06f);
            m.gravityModifier = -0.12f;
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.4f, 0.08f), new Color(1f, 0.75f, 0.25f));
            // Zero rate here; Update sets it during the chase.
            var em = embers.emission; em.rateOverTime = 0;
            // A flat 6 × 0.5 × 6 slab below eye level.
            var sh = embers.shape; sh.shapeType = ParticleSystemShapeType.Box; sh.scale = new Vector3(6, 0.5f, 6);
            var col = embers.colorOverLifetime; col.enabled = true;
            col.color = Grad((0f, new Color(1, 1, 1, 0f)), (0.15f, new Color(1, 1, 1, 1f)), (0.7f, new Color(1f, 0.6f, 0.3f, 0.9f)), (1f, new Color(1f, 0.15f, 0.05f, 0f)));
            Noise(embers, 0.8f, 0.9f, 0.5f);
            embers.Play();
        }
    }

    /// <summary>
    /// Lamps update every frame, even without a camera; everything after the camera check needs
    /// one.
    /// </summary>
    void Update()
    {
        UpdateLamps();
        // Fire light flicker with a nominal range of 1.6 to 3.4.
        if (devilLight && devilLight.isActiveAndEnabled)
            devilLight.intensity = 1.6f + 1.2f * Mathf.PerlinNoise(Time.time * 9f, 1.3f) + 0.6f * Mathf.PerlinNoise(Time.time * 27f, 4.1f);
        if (!cam) return;
        var p = cam.position;
        if (dust)
        {
            // Keeps the dust volume 2.5 m ahead of the camera.
            dust.transform.position = p + cam.forward * 2.5f;
            var dc = dust.emission;
            dc.rateOverTime = Dawn ? 70f : 45f;                     // днём: пыль в свете — чаще
            // The brighter dawn start colour is written only while Dawn is set.
            if (Dawn)
            {
                var dm = dust.main;
                dm.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.9f, 0.75f, 0.9f), new Color(0.9f, 0.9f, 1f, 0.7f));
            }
        }
        if (embers)
        {
            // Embers burn only in the chase phase and never at dawn.
            bool chase = sd && sd.Phase == StoryDirector.State.Chase;
            // fireCharge is normalised over 0–5; without a player it counts as full.
            float fire = pc ? Mathf.Clamp01(pc.fireCharge / 5f) : 1f;
            // Speed is normalised over 0–10; without a player it counts as half.
            float spd = pc ? Mathf.Clamp01(pc.currentSpeed / 10f) : 0.5f;
            // The slab sits 3 m ahead and 1.1 m below the camera.
            embers.transform.position = p + cam.forward * 3f + Vector3.down * 1.1f;
            var em = embers.emission;
            // Rate is Lerp(4, 34, fire) × (0.6 + 0.6 × spd). For example, fire 0.5 gives 19, which
            // becomes 22.8 at full speed or 11.4 when standing still; the full range is 2.4 to
            // 40.8.
            em.rateOverTime = (chase && !Dawn) ? Mathf.Lerp(4f, 34f, fire) * (0.6f + 0.6f * spd) : 0f;   // днём — не горит
        }
    }
}
