/*
 * Animates the overrides of the attached URP Volume each frame in one of two modes. Start caches
 * each override found in the profile along with its starting value, and Update oscillates values
 * around those baselines, scaled by strength. Withdrawal instances write the static lomkaWeight,
 * and Trip instances read it to fade the global shader float _BR_Trip, so the two modes interact
 * through static state. OnDisable resets whichever shared value the instance drives.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Volume))]
public class DrugTripFX : MonoBehaviour
{
    public enum Mode { Trip, Withdrawal }
    public Mode mode = Mode.Trip;
    [Range(0f, 2f)] public float strength = 1f;
    [Header("Приход")] public float hueSwing = 70f, hueSpeed = 0.05f, breathe = 0.33f;
    [Header("Ломка")] public float bpm = 96f;
    /// <summary>
    /// Shared by all instances; it scales only the _BR_Trip value.
    /// </summary>
    public static float tripScale = 1f;
    static float lomkaWeight;
    BoxCollider zone;
    Volume vol;
    ColorAdjustments col; LensDistortion lens; ChromaticAberration chroma;
    Bloom bloom; Vignette vig; SplitToning split; ChannelMixer mix;
    /// <summary>
    /// Values are recomputed from these baselines every frame rather than accumulated, so the
    /// oscillation never drifts.
    /// </summary>
    float baseSat, baseExp, baseLens, baseCA, baseBloom, baseVig, baseBal, baseRB, baseGR;

    void Start()
    {
        vol = GetComponent<Volume>();
        zone = GetComponent<BoxCollider>();
        var p = vol.profile;
        // TryGet leaves a field null when the profile lacks that override, which is why every use
        // below is null-checked.
        p.TryGet(out col); p.TryGet(out lens); p.TryGet(out chroma);
        p.TryGet(out bloom); p.TryGet(out vig); p.TryGet(out split); p.TryGet(out mix);
        if (col) { baseSat = col.saturation.value; baseExp = col.postExposure.value; }
        if (lens) baseLens = lens.intensity.value;
        if (chroma) baseCA = chroma.intensity.value;
        if (bloom) baseBloom = bloom.intensity.value;
        if (vig) baseVig = vig.intensity.value;
        if (split) baseBal = split.balance.value;
        if (mix) { baseRB = mix.redOutBlueIn.value; baseGR = mix.greenOutRedIn.value; }
    }

    void Update()
    {
        float t = Time.time, s = strength;
        var camera = Camera.main;
        if (mode == Mode.Withdrawal && vol != null && vol.isGlobal)
            lomkaWeight = vol.weight;
        else if (mode == Mode.Withdrawal && zone != null && camera != null)
        {
            Vector3 p = camera.transform.position;
            float d = Vector3.Distance(p, zone.ClosestPoint(p));
            // Weight falls off linearly with the camera's distance from the zone. With a
            // blendDistance of 5, a distance of 2 gives 0.6, and inside the zone it gives 1. If
            // neither branch applies, lomkaWeight keeps its previous value.
            lomkaWeight = 1f - Mathf.Clamp01(d / Mathf.Max(0.01f, vol.blendDistance));
        }

        if (mode == Mode.Trip)
        {
            float onset = 0.8f + 0.2f * Mathf.Sin(t * 0.7f);
            // For example, with lomkaWeight 0.5, onset 1, strength 1, tripScale 1 and volume
            // weight 1, the value is 0.5. The onset factor itself swings between 0.6 and 1.0.
            Shader.SetGlobalFloat("_BR_Trip", (1f - lomkaWeight) * onset * Mathf.Clamp01(s) * tripScale * (vol ? vol.weight : 1f));
            // Periods are 1/breathe seconds (about 3 s at 0.33) and 1/hueSpeed seconds (20 s at
            // 0.05).
            float breath = Mathf.Sin(t * breathe * 2f * Mathf.PI);
            float flow   = Mathf.Sin(t * hueSpeed * 2f * Mathf.PI);
            // Hue swings by ±hueSwing·s plus ±6·s of faster wobble, clamped to the ±180 range of
            // the parameter.
            if (col)   col.hueShift.value = Mathf.Clamp(flow * hueSwing * s + Mathf.Sin(t * 1.7f) * 6f * s, -180f, 180f);
            if (col)   col.saturation.value = Mathf.Clamp(baseSat + 25f * s * Mathf.Sin(t * 0.53f), -100f, 100f);
            if (col)   col.postExposure.value = baseExp + 0.15f * s * breath;
            if (lens)  lens.intensity.value = Mathf.Clamp(baseLens + 0.16f * s * breath, -1f, 1f); // «дыхание» мира
            if (chroma) chroma.intensity.value = Mathf.Clamp01(baseCA + 0.2f * s * (0.5f + 0.5f * Mathf.Sin(t * 2.3f)));
            if (bloom) bloom.intensity.value = Mathf.Max(0f, baseBloom * (1f + 0.2f * s * Mathf.Sin(t * 0.9f)));
            if (vig)   vig.intensity.value = Mathf.Clamp01(baseVig + 0.08f * s * breath);
            if (split) split.balance.value = Mathf.Clamp(baseBal + 60f * s * Mathf.Sin(t * 0.27f), -100f, 100f);
            // Green-from-red tilts opposite to red-from-blue, at 0.6 of its size.
            if (mix)
            { float tilt = 20f * s * Mathf.Sin(t * 0.41f); mix.redOutBlueIn.value = Mathf.Clamp(baseRB + tilt, -200f, 200f); mix.greenOutRedIn.value = Mathf.Clamp(baseGR - 0.6f * tilt, -200f, 200f); }
        }
        else // Withdrawal
        {
            // сердцебиение: двойной удар + дрожь
            float beat = 60f / Mathf.Max(30f, bpm), ph = (t % beat) / beat;
            // A full pulse at phase 0 and a 0.6-strength pulse at 0.22 of the beat form the double
            // beat.
            float pulse = Pulse(ph, 0f) + 0.6f * Pulse(ph, 0.22f);
            // Perlin noise minus 0.5 gives a jitter of roughly ±0.5.
            float jitter = Mathf.PerlinNoise(t * 7f, 0.3f) - 0.5f;
            if (vig) vig.intensity.value = Mathf.Clamp01(baseVig + 0.15f * s * pulse);
            if (lens) lens.intensity.value = Mathf.Clamp(baseLens - 0.12f * s * pulse, -1f, 1f); // пульс мира
            if (chroma) chroma.intensity.value = Mathf.Clamp01(baseCA + 0.4f * s * pulse + 0.2f * s * jitter);
            if (col) col.postExposure.value = baseExp - 0.25f * s * pulse + 0.1f * s * jitter;
        }
    }

    void OnDisable()
    {
        // A shader global persists after the volume is disabled, so a Trip instance has to clear
        // _BR_Trip itself.
        if (mode == Mode.Trip) Shader.SetGlobalFloat("_BR_Trip", 0f);
        else lomkaWeight = 0f; // ломка ушла — приход больше не гасим
    }

    // «удар»: резкий рост на фазе, затем экспоненциальный спад
    static float Pulse(float ph, float at)
    {
        // Wrapping keeps d in 0–1, so the pulse peaks at 1 when the phase reaches at and falls to
        // about 0.17 by d = 0.1.
        float d = ph - at; if (d < 0f) d += 1f;
        return Mathf.Exp(-d * 18f);
    }
}
