/*
 * Animates a looping menu backdrop every frame from unscaled time, so it keeps moving while the
 * game clock is paused. Start records the authored camera pose, light intensities and emission
 * colours as baselines and creates the audio sources. Update rebuilds every effect from those
 * baselines each frame instead of adding to the previous frame's values. PushIn and LightsOut
 * store a push-in amount and a darkness amount that later frames read, with most lights scaled by
 * live = 1 - dark.
 */
using System;
using UnityEngine;

// Сцена-заставка меню: камера медленно плывёт и может наезжать к цели,
// лампочка раскачивается и мигает, телевизор мерцает, свечи подрагивают,
// неон моргает, за окном проезжает машина с фарами, на полу светится
// звонящий телефон. Звук: музыка, дождь, гул лампы, проезд машины.
// Свет можно приглушить.
public class MenuScene : MonoBehaviour
{
    public static MenuScene I;

    [Header("Камера")]
    public Transform cam;
    public Vector3 lookAt, pushTarget;
    public float drift = 0.16f;

    [Header("Лампочка")]
    public Transform bulbPivot;
    public Light bulbLight;
    public Renderer bulbRenderer;

    [Header("Окно, телевизор, свечи")]
    public Light neonLight, windowLight, tvLight;
    public Renderer tvScreen;
    public Light[] candleLights;
    public Transform[] candleFlames;
    public float headX = -8f, headY = 1.30f;

    [Header("Телефон на полу — звонит, никто не берёт")]
    public Light phoneLight;
    public Renderer phoneRenderer;

    [Header("Фары за окном")]
    public Light headlight;

    /// <summary>
    /// These baselines are multiplied afresh each frame, so any runtime edit to these lights'
    /// intensities is overwritten by the next Update.
    /// </summary>
    Vector3 camPos0; Quaternion camRot0;
    float bulbI, neonI, winI, tvI;
    float[] candleI;
    /// <summary>
    /// push goes through SmoothStep, which clamps it to 0..1 for the camera, but the rain volume
    /// uses it as given; nextFlicker and nextNeon start at 0, so the first burst comes on the first
    /// frame.
    /// </summary>
    float push, dark, nextFlicker, flickerUntil, neonOffUntil, nextNeon;
    /// <summary>
    /// carT stays at -1 between passes and runs from 0 to 1 during one; the first car starts after
    /// 6 seconds.
    /// </summary>
    float nextCar = 6f, carT = -1f;
    Material tvMat, bulbMat, phoneMat;
    Color bulbEmis, phoneEmis;
    float phoneI;
    AudioSource rain, buzz, car;

    void Awake() { I = this; }
    /// <summary>
    /// The handle is cleared only while it still points at this object, so destroying an older
    /// instance does not null out a newer one that its own Awake already set.
    /// </summary>
    void OnDestroy() { if (I == this) I = null; }

    void Start()
    {
        if (cam) { camPos0 = cam.position; camRot0 = cam.rotation; }
        if (bulbLight) bulbI = bulbLight.intensity;
        if (neonLight) neonI = neonLight.intensity;
        if (windowLight) winI = windowLight.intensity;
        if (tvLight) tvI = tvLight.intensity;
        if (candleLights != null)
        {
            candleI = new float[candleLights.Length];
            for (int i = 0; i < candleLights.Length; i++)
                candleI[i] = candleLights[i] ? candleLights[i].intensity : 0;
        }
        // Renderer.material returns a per-renderer copy, so the per-frame colour and offset
        // changes do not touch the shared material asset.
        if (tvScreen) tvMat = tvScreen.material;
        if (bulbRenderer) { bulbMat = bulbRenderer.material; bulbEmis = bulbMat.GetColor("_EmissionColor"); }
        if (headlight) headlight.intensity = 0;
        if (phoneRenderer) { phoneMat = phoneRenderer.material; phoneEmis = phoneMat.GetColor("_EmissionColor"); }
        if (phoneLight) phoneI = phoneLight.intensity;

        // If the clip is missing, no music source is created, but the rain, buzz and car sources
        // are still made.
        var music = Resources.Load<AudioClip>("Music/burnrun_menu");
        if (music)
        {
            var a = gameObject.AddComponent<AudioSource>();
            a.clip = music; a.loop = true; a.volume = 0.6f; a.Play();
        }
        rain = gameObject.AddComponent<AudioSource>();
        rain.clip = Synth.Rain(); rain.loop = true; rain.volume = 0.22f; rain.Play();
        buzz = gameObject.AddComponent<AudioSource>();
        buzz.clip = Synth.Buzz(); buzz.loop = true; buzz.volume = 0.04f; buzz.Play();
        car = gameObject.AddComponent<AudioSource>();
        car.clip = Synth.CarPass(); car.playOnAwake = false; car.volume = 0.5f;
    }

    public void PushIn(float k) { push = k; }
    public void LightsOut(float k) { dark = k; }

    void Update()
    {
        float t = Time.unscaledTime, dt = Time.unscaledDeltaTime;
        float live = 1 - dark;

        if (cam)
        {
            Vector3 right = camRot0 * Vector3.right;
            // At k = 1 the sway is gone: the camera sits 62% of the way from its start to
            // pushTarget and looks straight at pushTarget.
            float k = Mathf.SmoothStep(0, 1, push);
            Vector3 pos = camPos0 + right * Mathf.Sin(t * 0.07f) * drift
                          + Vector3.up * Mathf.Sin(t * 0.11f) * 0.035f;
            pos = Vector3.Lerp(pos, Vector3.Lerp(camPos0, pushTarget, 0.62f), k);
            cam.position = pos;
            Vector3 target = Vector3.Lerp(lookAt, pushTarget, k);
            // Noise centred on zero gives about ±0.4° yaw and ±0.3° pitch, plus ±0.5° of sine
            // roll. These are applied after LookRotation, so they act in the camera's local frame.
            float yaw = (Mathf.PerlinNoise(t * 0.35f, 0) - 0.5f) * 0.8f;
            float pitch = (Mathf.PerlinNoise(0, t * 0.3f) - 0.5f) * 0.6f;
            cam.rotation = Quaternion.LookRotation(target - pos)
                           * Quaternion.Euler(pitch, yaw, Mathf.Sin(t * 0.13f) * 0.5f);
        }

        if (bulbPivot)
            bulbPivot.localRotation = Quaternion.Euler(
                Mathf.Sin(t * 0.9f) * 2.6f, 0, Mathf.Sin(t * 0.63f + 1f) * 3.2f);

        // Every 3–8 s a burst lasting 0.08–0.45 s begins. During the burst each frame picks 0.15
        // or 0.75 at random, and otherwise the light holds a soft 0.94–1.0 hum.
        if (t > nextFlicker) { flickerUntil = t + UnityEngine.Random.Range(0.08f, 0.45f); nextFlicker = t + UnityEngine.Random.Range(3f, 8f); }
        float flicker = t < flickerUntil ? (UnityEngine.Random.value < 0.5f ? 0.15f : 0.75f)
                                         : 0.94f + 0.06f * Mathf.PerlinNoise(t * 8, 3);
        if (bulbLight) bulbLight.intensity = bulbI * flicker * live;
        if (bulbMat) bulbMat.SetColor("_EmissionColor", bulbEmis * flicker * live);
        // The hum volume follows the bulb, so it drops out during flicker bursts and with
        // darkness.
        buzz.volume = 0.04f * flicker * live;

        if (t > nextNeon) { neonOffUntil = t + UnityEngine.Random.Range(0.1f, 1.2f); nextNeon = t + UnityEngine.Random.Range(3f, 9f); }
        // During an outage, sin(60t) > 0.3 strobes the neon between 0.25 and off. Full darkness
        // cuts neon only by 60% and the window only by 50%.
        float neon = t < neonOffUntil ? (Mathf.Sin(t * 60f) > 0.3f ? 0.25f : 0f) : 1f;
        if (neonLight) neonLight.intensity = neonI * neon * (1 - dark * 0.6f);
        if (windowLight) windowLight.intensity = winI * (1 - dark * 0.5f);

        if (headlight)
        {
            if (carT < 0 && t > nextCar)
            {
                carT = 0; car.pitch = UnityEngine.Random.Range(0.8f, 1.15f); car.Play();
            }
            if (carT >= 0)
            {
                // One pass takes 3.2 s; the headlight travels along z from -6 to 12 while the
                // beam's z direction swings from +0.55 to -0.55.
                carT += dt / 3.2f;
                float x = Mathf.Lerp(-6f, 12f, carT);
                headlight.transform.position = new Vector3(headX, headY, x);
                headlight.transform.rotation = Quaternion.LookRotation(
                    new Vector3(1f, 0.02f, Mathf.Lerp(0.55f, -0.55f, carT)));
                // sin(carT·π)^1.5 peaks mid-pass; at carT = 0.5 the intensity is 45·(1 - dark).
                headlight.intensity = 45f * Mathf.Pow(Mathf.Sin(Mathf.Clamp01(carT) * Mathf.PI), 1.5f) * (1 - dark);
                if (carT >= 1)
                {
                    carT = -1; headlight.intensity = 0;
                    // The next car is scheduled 10–18 s after this one finishes.
                    nextCar = t + UnityEngine.Random.Range(10f, 18f);
                }
            }
        }

        if (tvMat)
        {
            // New random offsets every frame make the screen look like static.
            tvMat.SetTextureOffset("_BaseMap", new Vector2(UnityEngine.Random.value, UnityEngine.Random.value));
            tvMat.SetTextureOffset("_EmissionMap", new Vector2(UnityEngine.Random.value, UnityEngine.Random.value));
        }
        if (tvLight) tvLight.intensity = tvI * (0.7f + 0.3f * UnityEngine.Random.value) * live;

        if (candleLights != null)
            for (int i = 0; i < candleLights.Length; i++)
            {
                // Each candle samples its own noise row (7 + 3i), so the candles flicker
                // independently with f between 0.82 and 1. Flame size shrinks with live but never
                // drops below 0.01.
                float f = 0.82f + 0.18f * Mathf.PerlinNoise(t * 9, 7 + i * 3);
                if (candleLights[i]) candleLights[i].intensity = candleI[i] * f * live;
                if (candleFlames != null && i < candleFlames.Length && candleFlames[i])
                    candleFlames[i].localScale = new Vector3(1, f, 1) * Mathf.Max(0.01f, live);
            }

        // телефон звонит на полу: 6 секунд вызова, провал, повтор — и так до конца
        float cy = t % 15f;
        // The cycle lasts 15 s. Glow ramps to full in 0.25 s (cy = 0.1 gives 0.4), pulses until 6
        // s, falls from 0.15 to 0 by 6.5 s, then stays dark.
        float glow = cy < 6f ? Mathf.Clamp01(cy * 4f) * (0.85f + 0.15f * Mathf.Sin(t * 6f))
                             : Mathf.Clamp01(1 - (cy - 6f) * 2f) * 0.15f;
        if (phoneMat) phoneMat.SetColor("_EmissionColor", phoneEmis * glow * live);
        if (phoneLight) phoneLight.intensity = phoneI * glow * live;

        // The volume moves toward 0.22·(1 - push) at one volume unit per second, so at push = 1
        // the rain fades out.
        rain.volume = Mathf.MoveTowards(rain.volume, 0.22f * (1 - push), dt);
    }
}

public class ValueSource : MonoBehaviour
{
    /// <summary>
    /// The string is produced only when the delegate is invoked, so each read returns its current
    /// value.
    /// </summary>
    public System.Func<string> get;
}
