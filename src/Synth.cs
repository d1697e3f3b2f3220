/*
 * Builds sound effects and ambient beds as mono 44.1 kHz AudioClips, computed sample by sample
 * when each public method is called. Each method sets up its filters, seeded random tables and
 * state variables, then hands a per-sample lambda to Make. Make calls the lambda once per sample
 * in increasing time order, normalises the result to a peak, clamps it, fades the ends of one-shot
 * clips and uploads the data. The Bq filters and captured variables carry state from one sample to
 * the next, so this strict order is what makes the lambdas correct. System.Random seeds fix
 * structure such as timings, pitches and partials, while the noise itself comes from
 * UnityEngine.Random and so differs on every call.
 */
using System;
using UnityEngine;
public static class Synth
{
    /// <summary>
    /// Sets the clip sample rate, the time step t = i/SR, every filter design and every phase
    /// increment, so changing it moves all of them together.
    /// </summary>
    const int SR = 44100;
    const float TwoPi = Mathf.PI * 2f;

    /// <summary>
    /// Holds its own two-sample state in z1 and z2, so one instance must process exactly one signal
    /// stream; sharing it between streams mixes their histories.
    /// </summary>
    public class Bq // RBJ biquad (transposed direct form II state)
    {
        float b0,b1,b2,a1,a2,z1,z2; int kind;
        public static Bq LP(float f, float q = .7f) { var b = new Bq(); b.Tune(0, f, q); return b; }
        public static Bq HP(float f, float q = .7f) { var b = new Bq(); b.Tune(1, f, q); return b; }
        public static Bq BP(float f, float q = 1f) { var b = new Bq(); b.Tune(2, f, q); return b; }
        public void Tune(int k, float f, float q)
        {
            // The clamp to 20 Hz .. 19845 Hz keeps w below pi, where the cookbook formulas stay
            // valid; q must be positive because it divides sin(w).
            kind = k; f = Mathf.Clamp(f, 20f, SR * .45f);
            // Example: LP(180) gives w = 2π·180/44100 ≈ 0.0256 rad, and with q = .7, al ≈ 0.0183.
            float w = TwoPi * f / SR, co = Mathf.Cos(w), al = Mathf.Sin(w) / (2f * q), a0 = 1f + al;
            // kind 0 is low-pass and 1 is high-pass; any other value gives the band-pass whose
            // peak gain is 1.
            if (k == 0) { b0 = (1 - co) / 2; b1 = 1 - co; b2 = (1 - co) / 2; }
            else if (k == 1) { b0 = (1 + co) / 2; b1 = -(1 + co); b2 = (1 + co) / 2; }
            else { b0 = al; b1 = 0; b2 = -al; }
            // Dividing everything by a0 lets Run work without a leading coefficient; Run subtracts
            // a1 and a2, matching the signs stored here.
            a1 = -2 * co / a0; a2 = (1 - al) / a0; b0 /= a0; b1 /= a0; b2 /= a0;
        }
        /// <summary>
        /// Keeps z1 and z2, so a centre frequency can be swept every sample without resetting the
        /// filter or clicking.
        /// </summary>
        public void Retune(float f, float q) { Tune(kind, f, q); }
        public float Run(float x)
        {
            // One output per input; the order matters because z1 needs the old z2 before z2 is
            // overwritten.
            float y = b0 * x + z1; z1 = b1 * x - a1 * y + z2; z2 = b2 * x - a2 * y; return y;
        }
    }

    /// <summary>
    /// Shorthands so the generators can write LP(…) and skip the Bq prefix.
    /// </summary>
    static Bq LP(float f, float q = .7f) { return Bq.LP(f, q); }
    static Bq HP(float f, float q = .7f) { return Bq.HP(f, q); }
    static Bq BP(float f, float q = 1f) { return Bq.BP(f, q); }

    // ------------------------------------------------------------------ core
    static AudioClip Make(string name, float seconds, Func<float, float> f, float peak = 0f, bool loop = false)
    {
        // Rounds up, so 0.8 s gives 35280 samples and any positive length gives at least one.
        int n = Mathf.CeilToInt(seconds * SR);
        var d = new float[n];
        float mx = 0;
        for (int i = 0; i < n; i++)
        {
            // The lambda gets time in seconds, not the sample index.
            float v = f(i / (float)SR);
            // A NaN or infinite sample becomes 0 so it cannot poison the maximum used for
            // normalisation.
            if (float.IsNaN(v) || float.IsInfinity(v)) v = 0;
            d[i] = v; float a = Mathf.Abs(v); if (a > mx) mx = a;
        }
        // With peak > 0 the loudest sample is scaled to exactly peak, for example mx = 2.5 and
        // peak = .95 give g = .38; peak 0 keeps the raw level, and near-silent clips are not
        // boosted.
        float g = peak > 0 && mx > 1e-5f ? peak / mx : 1f;
        // The clamp only bites on un-normalised clips whose raw level exceeds 1.
        for (int i = 0; i < n; i++) d[i] = Mathf.Clamp(d[i] * g, -1f, 1f);
        if (!loop)
        {
            // One-shots get up to 48 samples of fade-in and 400 of fade-out, capped to a quarter
            // and a third of the clip; for n = 100 that is 25 and 33. Loops skip this so their
            // seam is not dipped.
            int fi = Mathf.Min(48, n / 4), fo = Mathf.Min(400, n / 3);
            for (int i = 0; i < fi; i++) d[i] *= i / (float)fi;
            // i counts back from the end, so the last sample gets factor 0.
            for (int i = 0; i < fo; i++) d[n - 1 - i] *= i / (float)fo;
        }
        // One channel, not streamed, so all the data is supplied at once by SetData.
        var c = AudioClip.Create(name, n, 1, SR, false);
        c.SetData(d, 0);
        return c;
    }

    /// <summary>
    /// Uniform in [-1, 1) from Unity's global generator, so it is not tied to any seed.
    /// </summary>
    static float Noise() { return UnityEngine.Random.value * 2f - 1f; }
    /// <summary>
    /// A linear ramp that reaches 1 after 1/1200 s, about 37 samples, to soften each onset.
    /// </summary>
    static float Atk(float t) { return Mathf.Clamp01(t * 1200f); }
    static float Ex(float t, float rate) { return t < 0 ? 0 : Mathf.Exp(-t * rate); }
    /// <summary>
    /// Uniform float in [a, b), drawn from the given seeded generator.
    /// </summary>
    static float Rnd(System.Random r, float a, float b) { return a + (float)r.NextDouble() * (b - a); }

    // A bank of modes: sin(2π f t) * amp * exp(-decay t), summed.
    static float Modes(float t, float[] f, float[] a, float[] d, float scale = 1f)
    {
        // Returning 0 for negative t lets callers pass a delayed time such as t - .045f.
        if (t < 0) return 0;
        // scale multiplies every frequency; the amplitude and decay arrays must be at least as
        // long as f.
        float s = 0; for (int k = 0; k < f.Length; k++) s += a[k] * Mathf.Sin(TwoPi * f[k] * scale * t) * Mathf.Exp(-t * d[k]);
        return s;
    }

    // Smooth 1-D noise table for "breathing" envelopes.
    static float[] SmoothRandom(System.Random r, int points)
    {
        // Raw values in [0, 1); the smoothness comes only from Sample interpolating between them.
        var a = new float[points]; for (int i = 0; i < points; i++) a[i] = (float)r.NextDouble();
        return a;
    }
    static float Sample(float[] a, float x)
    {
        // Clamping to Length - 1.001 keeps i + 1 in range, so the table needs at least two points;
        // smoothstep eases between them, so x = 2.5 gives f = .5 and the midpoint of a[2] and
        // a[3].
        x = Mathf.Clamp(x, 0, a.Length - 1.001f); int i = (int)x; float f = x - i; f = f * f * (3 - 2 * f);
        return Mathf.Lerp(a[i], a[i + 1], f);
    }

    // --------------------------------------------------------------- heartbeat
    public static AudioClip Heartbeat()
    {
        // One filter per beat, because each Lub call feeds its own filter every sample.
        var lp1 = LP(180, .7f); var lp2 = LP(260, .7f);
        // Second beat starts 0.24 s after the first at 68% of its level.
        return Make("Heartbeat", 0.80f, t => Lub(t, 0f, 1.00f, lp1) + Lub(t, 0.24f, 0.68f, lp2), 0.95f);
    }
    static float Lub(float t, float at, float amp, Bq lp)
    {
        // Before its onset the filter is still fed noise, so its state is already settled when the
        // beat begins.
        float u = t - at; if (u < 0) { lp.Run(Noise()); return 0; }
        // Pitch glides from 62 Hz to 38 Hz over the first 1/7 s under an 11/s decay.
        float body = Mathf.Sin(TwoPi * (62f - 24f * Mathf.Clamp01(u * 7f)) * u) * Mathf.Exp(-u * 11f);
        // The noise thud decays at 30/s, faster than the tonal body.
        float thud = lp.Run(Noise()) * 6f * Mathf.Exp(-u * 30f) * Atk(u);
        return amp * (body + thud);
    }

    // ------------------------------------------------------------------ boom
    public static AudioClip Boom()
    {
        // A 150 Hz low-pass for the rumble noise and an 1800 Hz high-pass for the initial snap.
        var lp = LP(150, .7f); var crack = HP(1800, .7f);
        return Make("Boom", 2.2f, t =>
        {
            float env = Mathf.Exp(-t * 3.4f);
            // Tone glides from 64 Hz to 30 Hz over the first 0.4 s.
            float rum = Mathf.Sin(TwoPi * (64f - 34f * Mathf.Clamp01(t * 2.5f)) * t) * env;
            float noise = lp.Run(Noise()) * 12f * Mathf.Exp(-t * 6f) * Atk(t);
            // Decays at 90/s, so the snap is gone within a few tens of milliseconds.
            float snap = crack.Run(Noise()) * Mathf.Exp(-t * 90f) * 0.6f;
            return rum * 1.1f + noise + snap;
        }, 0.98f);
    }

    // -------------------------------------------------------------- flatline
    public static AudioClip Flatline()
    {
        // No peak is given, so the raw level stays at most .35 × 1.3 ≈ .46; ramps take 20 ms in
        // and 0.25 s out.
        return Make("Flatline", 3.5f, t =>
            0.35f * (Mathf.Sin(TwoPi * 1000f * t) + 0.3f * Mathf.Sin(TwoPi * 3000f * t)) * Mathf.Clamp01(t * 50f) * Mathf.Clamp01((3.5f - t) * 4f));
    }

    // ----------------------------------------------------------------- punch
    public static AudioClip Punch()
    {
        // Three noise layers: low body, mid slap and high crack.
        var body = LP(420, .7f); var slap = BP(1700, .7f); var crack = HP(3000, .7f);
        return Make("Punch", 0.50f, t =>
        {
            // Glides from 115 Hz to 45 Hz within the first 1/14 s.
            float thump = Mathf.Sin(TwoPi * (115f - 70f * Mathf.Clamp01(t * 14f)) * t) * Mathf.Exp(-t * 17f);
            float b = body.Run(Noise()) * 14f * Atk(t) * Mathf.Exp(-t * 30f);
            float s = slap.Run(Noise()) * 6f * Atk(t) * Mathf.Exp(-t * 70f);
            float k = crack.Run(Noise()) * Mathf.Exp(-t * 160f) * 0.3f;
            return thump * 1.1f + b + s + k;
        }, 0.97f);
    }

    // ----------------------------------------------------------------- whoosh
    public static AudioClip Whoosh()
    {
        // The fixed seed 11 fixes where the breath impulses fall; the noise still varies per call.
        var bp = BP(500, .6f); var lp = LP(2500, .7f);
        var r = new System.Random(11);
        return Make("Whoosh", 1.3f, t =>
        {
            // The centre rises 450 → 2600 Hz by about 0.29 s, then from 0.5 s falls toward half;
            // at t = 1.0 it is 2600 × 0.7 = 1820 Hz.
            float f = Mathf.Lerp(450f, 2600f, Mathf.Clamp01(t * 3.5f)) * (1f - 0.5f * Mathf.Clamp01((t - .5f) * 1.2f));
            // Retuned every sample; Retune keeps the state so the sweep stays smooth.
            bp.Retune(f, .6f);
            float env = Mathf.Clamp01(t * 14f) * Mathf.Exp(-t * 3.2f);
            // a passing shout: sparse short breaths inside the sweep
            float voice = (r.NextDouble() < 0.0008 + 0.0045 * Mathf.Exp(-t * 3f)) ? (float)r.NextDouble() * 0.9f : 0f;
            // voice is nonzero only on isolated samples, with chance .0053 per sample at t = 0
            // (about 234 per second) falling toward .0008; an extra draw is taken only on a hit.
            return lp.Run(bp.Run(Noise()) * 9f) * env + voice * Mathf.Exp(-t * 2f) * Noise();
        }, 0.80f);
    }

    // -------------------------------------------------------------- tape stop
    public static AudioClip TapeStop()
    {
        // Phase is integrated sample by sample because the frequency changes continuously;
        // sin(f·t) with a changing f would jump.
        float phase = 0;
        var lp = LP(2500, .7f);
        return Make("TapeStop", 1.0f, t =>
        {
            // u reaches 1 at 0.95 s and holds for the last 50 ms.
            float u = t / .95f; u = Mathf.Clamp01(u);
            // Starts at 438 Hz and falls to an 18 Hz floor; at u = .5 it is 420 × .5^2.2 + 18 ≈
            // 109 Hz.
            float f = 420f * Mathf.Pow(1f - u, 2.2f) + 18f;
            phase += TwoPi * f / SR;
            float s = (Mathf.Sin(phase) + 0.5f * Mathf.Sin(phase * 2f) + 0.25f * Mathf.Sin(phase * 3f)) * 0.35f + lp.Run(Noise()) * 0.05f;
            // Level 1 - u² reaches silence at 0.95 s.
            return s * (1f - u * u);
        }, 0.8f);
    }

    // --------------------------------------------------------------- ear ring
    public static AudioClip EarRing()
    {
        // Raw level, no normalisation; a 1 s fade-in and a 2 s fade-out, with the 5130 Hz
        // partial's phase wobbling slowly.
        return Make("EarRing", 6f, t =>
            0.06f * (Mathf.Sin(TwoPi * 7200f * t) + 0.5f * Mathf.Sin(TwoPi * 5130f * t + Mathf.Sin(t * 1.7f)))
            * Mathf.Clamp01(t) * Mathf.Clamp01((6f - t) * .5f));
    }

    // ---------------------------------------------------------------- breath
    public static AudioClip Breath()
    {
        // Both band-pass filters take the same noise sample; the looped clip skips Make's fades,
        // so the envelopes themselves must start and end silent.
        var bi = BP(1900, .6f); var be = BP(1050, .7f); var lp = LP(4200, .7f);
        return Make("Breath", 2.6f, t =>
        {
            // inhale then exhale, one loop
            float din = Mathf.Sin(Mathf.Clamp01(t / 0.9f) * Mathf.PI);
            // The exhale spans 1.05–2.3 s, and the last 0.3 s is silent, so the loop seam is
            // quiet.
            float dex = Mathf.Sin(Mathf.Clamp01((t - 1.05f) / 1.25f) * Mathf.PI);
            // Amplitude flutter at 31 Hz between .3 and 1.0.
            float flutter = 0.65f + 0.35f * Mathf.Sin(TwoPi * 31f * t);
            float n = Noise();
            // The inhale envelope is squared, making it peak more sharply than the exhale.
            float sig = bi.Run(n) * din * din * 1.0f + be.Run(n) * dex * flutter * 1.15f;
            return lp.Run(sig) * 7f;
        }, 0.6f, true);
    }

    // ------------------------------------------------------------------ wind
    public static AudioClip Wind()
    {
        // Q 9 makes the band-pass narrow, so it whistles rather than hisses.
        var lp = LP(420, .7f); var lp2 = LP(1100, .7f); var wh = BP(700, 9f);
        return Make("Wind", 6f, t =>
        {
            // Factors with 6 s and 3 s periods both finish whole cycles in the 6 s loop, so the
            // gust envelope matches at the seam.
            float gust = 0.62f + 0.38f * Mathf.Sin(TwoPi * t / 6f) * Mathf.Sin(TwoPi * 2f * t / 6f + .6f);
            // Period 2 s, three full cycles per loop.
            float g2 = 0.5f + 0.5f * Mathf.Sin(TwoPi * 3f * t / 6f + 1.9f);
            // Whistle wanders between 400 and 840 Hz with a 3 s period.
            wh.Retune(620f + 220f * Mathf.Sin(TwoPi * t / 6f * 2f), 9f); // distant whistle wanders
            float n = Noise();
            // One noise sample feeds all three filters, so the layers are correlated.
            return (lp.Run(n) * 9f * gust + lp2.Run(n) * 3f * g2 * gust + wh.Run(n) * 1.8f * g2) * 0.5f;
        }, 0.7f, true);
    }

    // ------------------------------------------------------------------ step
    public static AudioClip Step()
    {
        // A fixed concrete footstep, seed 1.
        return Foot(Surf.Concrete, 1);
    }

    public static AudioClip Foot(Surf s, int seed)
    {
        // heavy = 1 is the plain step.
        return FootCore(s, seed, 1f);
    }

    // The same foot, heavier — for landings.
    public static AudioClip Land(Surf s, int seed)
    {
        // heavy = 2.3 lowers pitch, lengthens decays and moves the toe earlier.
        return FootCore(s, seed, 2.3f);
    }

    static AudioClip FootCore(Surf s, int seed, float heavy)
    {
        // Seed mixes seed and surface; concrete seed 1 gives 136. Foot and Land with equal
        // arguments share this sequence.
        var r = new System.Random(seed * 131 + (int)s * 977 + 5);
        // Pitch factor in [.9, 1.12) divided by heavy^.35; heavy 2.3 divides by about 1.34.
        float p = Rnd(r, .9f, 1.12f) / Mathf.Pow(heavy, .35f);
        // Toe lands 45–70 ms after the heel for landings and 85–110 ms for steps.
        float toeAt = (heavy > 1f ? .045f : .085f) + Rnd(r, 0f, .025f);
        var heel = LP(240f * p, .8f);
        // The Rnd calls are consumed in order, so reordering them changes every seeded footstep.
        var toe = BP(1500f * Rnd(r, .85f, 1.2f), .9f);
        var grit = HP(3200f, .7f);
        var tail = BP(2600f, .8f);
        var mid = LP(900f, .7f);
        var splash = BP(1800f, .6f);
        var crunch = BP(3200f, 1.2f);

        // Only metal and wood ring with modes; the one-mode default has zero amplitude.
        float[] mf = null, ma = null, md = null;
        switch (s)
        {
            case Surf.Metal:
                mf = new float[] { 380, 910, 1480, 2210 };
                ma = new float[] { .50f, .30f, .20f, .12f };
                md = new float[] { 24, 32, 42, 56 };
                break;
            case Surf.Wood:
                mf = new float[] { 140, 310, 590 }; ma = new float[] { .60f, .35f, .20f }; md = new float[] { 36, 46, 62 };
                break;
            default:
                mf = new float[] { 90 }; ma = new float[] { 0f }; md = new float[] { 40f }; break;
        }
        // 0.38 s for steps and 0.38 + .18 × 1.3 = 0.614 s for landings.
        float seconds = .38f + .18f * (heavy - 1f);

        // The name carries surface, seed and _L for landings.
        return Make("Foot_" + s + "_" + seed + (heavy > 1f ? "_L" : ""), seconds, t =>
        {
            // Landings play the toe at .55 of its level.
            float qt = heavy > 1f ? .55f : 1f;
            float n = Noise();
            // Decay rate 60/heavy, so a heavier heel rings longer.
            float heel_ = heel.Run(n) * 13f * Atk(t) * Mathf.Exp(-t * 60f / heavy);
            // Glides 88 → 46 Hz over 0.1 s, scaled by the seeded pitch.
            float drop = Mathf.Sin(TwoPi * (88f - 42f * Mathf.Clamp01(t * 10f)) * p * t) * Mathf.Exp(-t * 40f / heavy);
            float v = heel_ * (.9f + .4f * heavy) + drop * .8f * heavy;

            float tt = t - toeAt;
            // The toe, grit, tail and mid filters run every sample on every surface, so their
            // state is settled when a branch or the toe onset uses them.
            float toen = toe.Run(Noise());
            // Decay is slowed by sqrt(heavy).
            if (tt > 0) v += toen * 8f * Atk(tt) * Mathf.Exp(-tt * 62f / Mathf.Sqrt(heavy)) * (heavy > 1 ? 1.1f : .9f) * qt;

            float g = grit.Run(Noise());
            float ta = tail.Run(Noise());
            float m = mid.Run(Noise());

            switch (s)
            {
                case Surf.Concrete:
                    v += g * Atk(t) * Mathf.Exp(-t * 110f) * .75f;
                    // The tail term drops to zero at 0.16 s.
                    v += ta * 3.5f * Mathf.Exp(-t * 22f) * (t < .16f ? 1 : 0) * .55f;
                    break;
                case Surf.Tar:
                    // Tar keeps 80% of the base and adds a darker 900 Hz layer.
                    v = v * .8f + m * 3f * Mathf.Exp(-t * 28f) * .9f;
                    v += g * Mathf.Exp(-t * 130f) * .25f;
                    break;
                case Surf.Metal:
                    v *= .55f;
                    // Modes pitched by the same factor as the heel.
                    v += Modes(t, mf, ma, md, p) * .9f * Atk(t);
                    v += g * Mathf.Exp(-t * 150f) * .6f;
                    // The toe strikes the same modes again at 1.07 × the pitch.
                    if (tt > 0) v += Modes(tt, mf, ma, md, p * 1.07f) * .35f;
                    break;
                case Surf.Wood:
                    v *= .6f;
                    v += Modes(t, mf, ma, md, p) * .9f * Atk(t);
                    v += ta * 2f * Mathf.Exp(-t * 40f) * .5f;
                    break;
                case Surf.Gravel:
                    {
                        // crackle: a shower of grit washing the heel out
                        float dens = 0.05f * Mathf.Exp(-t * 9f) + 0.003f;
                        // Pop chance is .053 per sample at t = 0, falling to .003, drawn from the
                        // same seeded sequence; each pop is an impulse that crunch turns into a
                        // short ping.
                        float pop = r.NextDouble() < dens ? (float)(r.NextDouble() * 2 - 1) * 5f : 0;
                        v = v * .7f + crunch.Run(pop) * 6f;
                        v += g * Mathf.Exp(-t * 60f) * .25f;
                        break;
                    }
                case Surf.Wet:
                    {
                        float sp = splash.Run(Noise());
                        v *= .85f;
                        // The splash starts 30 ms before the toe and is gated off for the first 10
                        // ms.
                        v += sp * 6f * Atk(tt + .03f) * Mathf.Exp(-Mathf.Max(0, tt + .03f) * 26f) * (t > .01f ? 1 : 0);
                        v += g * Mathf.Exp(-t * 18f) * .14f * Atk(t);
                        break;
                    }
            }
            return v;
        }, .92f);
    }

    // -------------------------------------------------------------- rustle
    // Filtered noise under a smooth envelope — clothing on a belt, a sleeve.
    // Different seeds give different cloth.
    public static AudioClip Rustle(float seconds = 0.40f, int seed = 3)
    {
        // About 18 envelope points per second, at least 4; 0.4 s gives 7.
        var r = new System.Random(seed);
        float[] env = SmoothRandom(r, Mathf.Max(4, (int)(seconds * 18)));
        var bp = BP(2900f, .5f); var lp = LP(6500f, .7f); var lo = BP(700f, .6f);
        return Make("Rustle" + seed, seconds, t =>
        {
            // Read at t·18 to match the point density.
            float a = Sample(env, t * 18f);
            // Squaring deepens the dips between swells.
            a = a * a;
            // A 40 ms fade-in and about 83 ms fade-out.
            float tail = Mathf.Clamp01(t * 25f) * Mathf.Clamp01((seconds - t) * 12f);
            float n = Noise();
            return lp.Run(bp.Run(n) * 7f + lo.Run(n) * 3f) * a * tail;
        }, .80f);
    }

    // -------------------------------------------------------------- jump/land
    // A jump: the ball of the foot and the heel on roughly the footstep's own
    // formant, plus a little cloth. Seeded so a run of jumps never sits on
    // one sample.
    public static AudioClip Jump(int seed = 1)
    {
        // The seed sets the toe pitch factor in [.9, 1.1).
        var r = new System.Random(seed * 17);
        float p = Rnd(r, .9f, 1.1f);
        var toe = BP(1300f * p, .8f); var heel = LP(220f, .7f); var cl = BP(2800f, .5f);
        return Make("Jump" + seed, .28f, t =>
        {
            float toe_ = toe.Run(Noise()) * 6f * Atk(t) * Mathf.Exp(-t * 28f);
            float heel_ = heel.Run(Noise()) * 9f * Atk(t) * Mathf.Exp(-t * 36f);
            // Cloth swells in over 33 ms and lasts longer than the foot layers.
            float cloth = cl.Run(Noise()) * 4f * Mathf.Clamp01(t * 30f) * Mathf.Exp(-t * 11f) * .5f;
            return toe_ + heel_ + cloth;
        }, .7f);
    }

    // ------------------------------------------------------------------ slide
    public static AudioClip Slide()
    {
        // bp and lo share one noise sample; hp gets its own.
        var bp = BP(1150, .6f); var hp = HP(2600, .7f); var lo = LP(260, .7f);
        return Make("Slide", 0.8f, t =>
        {
            float env = Mathf.Clamp01(t * 30f) * Mathf.Exp(-t * 3.4f)
                        * (1f + 0.25f * Mathf.Sin(TwoPi * 14f * t));   // grit modulation
            // Sweeps 1250 Hz downward, reaching about 674 Hz at the 0.8 s end.
            bp.Retune(1250f - 600f * Mathf.Clamp01(t * 1.2f), .6f);
            float n = Noise();
            return (bp.Run(n) * 8f + hp.Run(Noise()) * .45f + lo.Run(n) * 6f) * env;
        }, 0.8f);
    }

    // -------------------------------------------------------------- door kick
    public static AudioClip DoorKick()
    {
        // The fixed seed 21 fixes the splinter pop timing.
        var r = new System.Random(21);
        var crack = HP(2400, .7f); var body = LP(300, .7f);
        var splint = BP(1500, .9f);   // splinter burst after the body
        // Low decay rates of 14–30/s let the panel ring under the hit.
        float[] mf = { 160, 340, 620 }, ma = { .70f, .40f, .22f }, md = { 14, 20, 30 };
        return Make("DoorKick", 1.1f, t =>
        {
            float crack_ = crack.Run(Noise()) * Atk(t) * Mathf.Exp(-t * 55f) * 1.1f;
            float sweep = Mathf.Sin(TwoPi * (82f - 30f * Mathf.Clamp01(t * 6f)) * t) * Mathf.Exp(-t * 11f);
            float thud = body.Run(Noise()) * 12f * Atk(t) * Mathf.Exp(-t * 14f);
            // a handful of splinter pops
            float chatter = 0.020f * Mathf.Exp(-t * 6f);
            // Pop chance is .02 per sample at t = 0, decaying at 6/s.
            float pop = r.NextDouble() < chatter ? (float)(r.NextDouble() * 2 - 1) * 4f : 0;
            // Pops ring through the 1500 Hz band-pass and fade at 4/s.
            float s = splint.Run(pop) * 6f * Mathf.Exp(-t * 4f);
            return crack_ + sweep * 1.2f + thud + Modes(t, mf, ma, md) * 0.5f + s;
        }, .98f);
    }

    // --------------------------------------------------------------- glass
    public static AudioClip Glass(int seed = 1)
    {
        // The seed fixes every partial's start, pitch, level and decay.
        var r = new System.Random(seed * 53);
        // Every sample sums all 46 partials, the costliest loop here.
        int mo = 46;                     // glass is dense: many close partials
        var st = new float[mo]; var fr = new float[mo]; var am = new float[mo]; var de = new float[mo];
        for (int i = 0; i < mo; i++)
        {
            // the first few all land in the first 30 ms — that density is what
            // makes a shatter read as a cloud rather than five separate pings
            st[i] = i < 6 ? Rnd(r, 0f, .03f) : Rnd(r, .02f, .7f);
            fr[i] = Rnd(r, 2800, 9500);
            // Later partials are quieter; one starting at .7 s keeps 44% of its level.
            am[i] = Rnd(r, .15f, .55f) * (1f - st[i] * .8f);
            // Decays of 25–90/s.
            de[i] = Rnd(r, 25, 90);
        }
        var burst = HP(3500, .7f); var low = BP(900, .8f);
        return Make("Glass" + seed, 1.0f, t =>
        {
            float v = burst.Run(Noise()) * Atk(t) * Mathf.Exp(-t * 20f) * .8f
                    + low.Run(Noise()) * 3f * Atk(t) * Mathf.Exp(-t * 40f);
            for (int i = 0; i < mo; i++)
            {
                float u = t - st[i];
                // Each partial is cut after 0.5 s of ringing.
                if (u < 0 || u > .5f) continue;
                v += am[i] * Mathf.Sin(TwoPi * fr[i] * u) * Mathf.Exp(-u * de[i]);
            }
            return v;
        }, .9f);
    }

    // --------------------------------------------------------- pipe impact
    public static AudioClip PipeHit()
    {
        var thud = LP(300, .7f); var click = HP(2500, .7f);
        // Slow decays of 5–20/s give a long ring.
        float[] mf = { 232, 641, 1013, 1790, 2730 };   // hollow tube: inharmonic
        float[] ma = { .6f, .4f, .28f, .16f, .10f };
        float[] md = { 5, 7, 10, 14, 20 };
        return Make("PipeHit", 1.2f, t =>
            Modes(t, mf, ma, md) * Atk(t)
            + thud.Run(Noise()) * 8f * AtkExp(t, 45f)
            + click.Run(Noise()) * AtkExp(t, 220f) * .7f, .95f);
    }

    /// <summary>
    /// A short linear attack times an exponential decay at rate k.
    /// </summary>
    static float AtkExp(float t, float k) { return Atk(t) * Mathf.Exp(-t * k); }

    // --------------------------------------------------------- body fall
    public static AudioClip BodyFall()
    {
        var lp = LP(190, .7f); var bp = BP(1600, .7f); var cl = BP(2600, .5f);
        var r = new System.Random(7);
        // Twelve points read at t·14 reach the last point at about 0.79 s.
        float[] env = SmoothRandom(r, 12);

        return Make("BodyFall", 0.95f, t =>
        {
            // Glides 58 → 36 Hz over 1/6 s.
            float body = Mathf.Sin(TwoPi * (58f - 22f * Mathf.Clamp01(t * 6f)) * t) * Mathf.Exp(-t * 13f);
            float thud = lp.Run(Noise()) * 13f * Atk(t) * Mathf.Exp(-t * 11f);
            float settle = bp.Run(Noise()) * 4f * Atk(t) * Mathf.Exp(-t * 14f);
            // straps/fabric sliding over after the landing
            float cloth = cl.Run(Noise()) * 3f * Mathf.Exp(-(t - .08f) * 5f) * (t > .08f ? 1 : 0)
                          * Sample(env, t * 14f);
            // Cloth enters only after 80 ms and is scaled by the smooth random envelope.
            return body * 1.2f + thud + settle + cloth * .4f;
        }, .97f);
    }

    // --------------------------------------------------------- ui: click
    public static AudioClip Click()
    {
        // A second, softer strike 45 ms later at .6 × the pitch.
        var hi = HP(3500, .7f);
        float[] mf = { 2250, 3900, 5600 }, ma = { .5f, .32f, .16f }, md = { 150, 190, 260 };
        return Make("Click", 0.18f, t =>
            Modes(t, mf, ma, md) * Atk(t)
            + hi.Run(Noise()) * AtkExp(t, 400f) * .5f
            + Modes(t - .045f, mf, ma, md, .6f) * .5f, .8f);
    }

    // --------------------------------------------------------- ui: "new message"
    public static AudioClip CapPop()
    {
        // The tone glides 900 → 400 Hz over about 71 ms.
        var bp = BP(2200, 1.2f);
        return Make("CapPop", 0.20f, t =>
            Mathf.Sin(TwoPi * (900f - 500f * Mathf.Clamp01(t * 14f)) * t) * AtkExp(t, 90f) * .8f
            + bp.Run(Noise()) * 6f * AtkExp(t, 150f) * .55f, .75f);
    }

    // --------------------------------------------------------------- syringe
    public static AudioClip Prick()
    {
        // A bright 4.2 kHz tick, low noise and a 150 Hz thump, all short.
        var bp = BP(4200, 1.0f); var lo = LP(260, .7f);
        return Make("Prick", 0.16f, t =>
            bp.Run(Noise()) * 7f * AtkExp(t, 110f) * .5f
            + lo.Run(Noise()) * 10f * AtkExp(t, 60f) * .5f
            + Mathf.Sin(TwoPi * 150f * t) * AtkExp(t, 50f) * 0.4f, .7f);
    }

    // -------------------------------------------------------------- hiss
    public static AudioClip Hiss()
    {
        var hp = HP(3000, .7f); var bp = BP(6500, .7f);
        return Make("Hiss", 1.0f, t =>
        {
            // Raw noise for the first 14 ms only.
            float onset = t < .014f ? Noise() * .9f : 0f;           // gas push
            float air = hp.Run(Noise()) * .5f + bp.Run(Noise()) * 2.5f;
            return onset + air * Mathf.Clamp01(t * 40f) * Mathf.Exp(-t * 4.2f) * .55f;
        }, 0.85f);
    }

    // --------------------------------------------------------- UI set
    public static AudioClip UiMove()
    {
        // No peak given, so the level stays raw.
        return Make("UiMove", 0.09f, t =>
            (Mathf.Sin(TwoPi * 1650f * t) * .5f + Noise() * .5f) * Mathf.Exp(-t * 70f) * 0.35f);
    }
    public static AudioClip UiOk()
    {
        // Reuses the heartbeat Lub at half level for a soft thump.
        var lp = LP(180, .7f);
        return Make("UiOk", 0.45f, t =>
            Lub(t, 0f, .5f, lp) * .7f
            + Mathf.Sin(TwoPi * 2200f * t) * Mathf.Exp(-t * 22f) * .12f + Noise() * Mathf.Exp(-t * 90f) * .25f);
    }
    public static AudioClip UiBack()
    {
        // A 700 Hz tone with noise, decaying at 45/s.
        return Make("UiBack", 0.12f, t =>
            (Mathf.Sin(TwoPi * 700f * t) * .6f + Noise() * .4f) * Mathf.Exp(-t * 45f) * 0.35f);
    }
    public static AudioClip UiPause()
    {
        // Noise drops from .6 to .2 at 60 ms.
        return Make("UiPause", 0.35f, t =>
            Noise() * Mathf.Exp(-t * 18f) * (t < .06f ? .6f : .2f)
            + Mathf.Sin(TwoPi * 3100f * t) * Mathf.Exp(-t * 40f) * .1f);
    }

    // --------------------------------------------------------- world loops
    public static AudioClip VentHum()         // ventilation: 50 Hz + harmonics, breathy
    {
        // One-pole low-pass states; hum at 50, 100 and 150 Hz and the 0.5 Hz swell all finish
        // whole cycles in 4 s, so the tones line up at the loop seam.
        float lp = 0, lp2 = 0;
        return Make("VentHum", 4.0f, t =>
        {
            // Cascaded one-pole smoothing with coefficients .02 and .05 darkens the noise into an
            // airy rush.
            lp += (Noise() - lp) * 0.02f; lp2 += (lp - lp2) * 0.05f;
            float hum = Mathf.Sin(TwoPi * 50f * t) * .060f + Mathf.Sin(TwoPi * 100f * t) * .030f
                      + Mathf.Sin(TwoPi * 150f * t) * .012f;   // mains: exactly 50
            float breath = 0.8f + 0.2f * Mathf.Sin(TwoPi * 0.5f * t);
            return (lp2 * 2.2f + hum) * breath;
        }, 0f, true);
    }

    public static AudioClip Rain()            // street rain on concrete
    {
        float lp = 0, hp = 0, prev = 0;
        var rnd = new System.Random(5);
        float drop = 0; float dropF = 900; float dropT = 0;
        return Make("Rain", 6.0f, t =>
        {
            // crude band-limit: one-pole high-pass, then one-pole low-pass
            float n = Noise();
            // One-pole high-pass: y = .97 · (y + x - x_prev).
            hp = .97f * (hp + n - prev); prev = n;
            lp += (hp - lp) * .35f;
            // About .0006 per sample, roughly 26 drops a second; each new drop replaces the
            // previous ping.
            if (rnd.NextDouble() < 0.0006) { drop = 0.5f + (float)rnd.NextDouble() * 0.5f;
                dropF = 600 + (float)rnd.NextDouble() * 1400; dropT = t; }
            // Before the first drop, drop is 0, so ping is silent.
            float u = t - dropT;
            float ping = drop * Mathf.Sin(TwoPi * dropF * u) * Mathf.Exp(-u * 60f);
            return lp * .32f + ping * .25f;
        }, 0f, true);
    }

    public static AudioClip Buzz()            // office fluorescent ballast
    {
        // Harmonics at 100, 200 and 300 Hz finish whole cycles in 1 s; raw peak is at most .348.
        return Make("Buzz", 1.0f, t =>
            (Mathf.Sin(TwoPi * 100f * t) * .5f + Mathf.Sin(TwoPi * 200f * t) * .25f + Mathf.Sin(TwoPi * 300f * t) * .12f) * .4f, 0f, true);
    }

    public static AudioClip CarPass()
    {
        float lp = 0, lp2 = 0;
        return Make("CarPass", 3.2f, t =>
        {
            // sin^2.2 swells to its peak at 1.6 s and back to zero.
            float env = Mathf.Pow(Mathf.Sin(Mathf.Clamp01(t / 3.2f) * Mathf.PI), 2.2f);
            // Coefficient .25 keeps it bright; .01 for lp2 makes a deep rumble.
            lp += (Noise() - lp) * 0.25f;
            lp2 += (Noise() - lp2) * 0.01f;
            // The factor is 40.88 at t = 0, 38 at 1.6 s and 35.12 at 3.2 s.
            float engine = Mathf.Sin(TwoPi * (38f + 6f * (1.6f - t) * 0.3f) * t) * 0.25f;   // pitch drops as it passes
            return (lp * 0.45f + lp2 * 1.6f + engine * 0.4f) * env;
        });
    }

    public static AudioClip Traffic()             // the street outside, loopable bed
    {
        var r = new System.Random(99);
        var rum = LP(130, .7f); var rum2 = LP(330, .6f);
        var air = BP(420, .5f);                // wind-off buffeting
        var tyre = BP(900, .5f); var tyreLo = LP(260, .7f);
        // Starts are spread 1.8 s apart from 0.6 s, jittered up to 1.2 s; each pass lasts 2.2–4.2
        // s, and cdir picks the sweep direction.
        int cars = 6;
        var cs = new float[cars]; var cd = new float[cars]; var cdir = new float[cars]; var camp = new float[cars];
        for (int i = 0; i < cars; i++) { cs[i] = 0.6f + i * 10.8f / cars + Rnd(r, 0f, 1.2f); cd[i] = Rnd(r, 2.2f, 4.2f);
            cdir[i] = r.NextDouble() < .5 ? 1 : -1; camp[i] = Rnd(r, .4f, 1f); }
        return Make("Traffic", 14f, t =>
        {
            float n = Noise();
            // Modulation periods of 14/3 s and 7 s finish whole cycles in the 14 s loop.
            float bed = rum.Run(n) * 10f * (0.8f + 0.2f * Mathf.Sin(TwoPi * 3f / 14f * t))
                      + rum2.Run(Noise()) * 3.5f
                      + air.Run(Noise()) * 2.2f * (0.5f + 0.5f * Mathf.Sin(TwoPi * 2f / 14f * t + 0.9f));
            bed += Mathf.Sin(TwoPi * 50f * t) * 0.05f + Mathf.Sin(TwoPi * 100f * t) * 0.025f;
            for (int i = 0; i < cars; i++)
            {
                // u runs 0 → 1 across one car's passage.
                float u = (t - cs[i]) / cd[i]; if (u < 0 || u > 1) continue;
                float env = Mathf.Pow(Mathf.Sin(u * Mathf.PI), 2f) * camp[i];
                // Sweeps 900 ± 260 Hz; tyre and tyreLo are shared by all cars, so overlapping
                // passages retune and run the same filter state within one sample.
                tyre.Retune(900f + cdir[i] * (u - 0.5f) * 520f, .5f);   // Doppler
                bed += (tyre.Run(Noise()) * 5.5f + tyreLo.Run(Noise()) * 9f) * env;
            }
            return bed;
        }, 0.50f, true);
    }

    // A two-tone siren passing: 0.8 s on each tone, swelling in and fading out.
    public static AudioClip Siren()
    {
        var lp = LP(2300, .7f);
        float ph = 0;
        return Make("Siren", 9f, t =>
        {
            // Low tone for 0.8 s, high tone for the next 0.8 s, repeating.
            float u = t % 1.6f < 0.8f ? 0f : 1f;
            // A slow ±4% wobble on both tones.
            float f = Mathf.Lerp(650f, 880f, u) * (1f + 0.04f * Mathf.Sin(t * 0.7f));
            // The phase is integrated so tone switches do not jump the waveform.
            ph += TwoPi * f / SR;
            float s = Mathf.Sin(ph) + 0.45f * Mathf.Sin(ph * 2f) + 0.25f * Mathf.Sin(ph * 3f);
            // swell in and fade out along the way, so only a passing one is heard
            float env = Mathf.Pow(Mathf.Sin(Mathf.Clamp01(t / 9f) * Mathf.PI), 1.6f);
            // Silent at 0 s and 9 s.
            return lp.Run(s * 0.4f + Noise() * 0.015f) * env;
        }, 0.50f, false);
    }

    // ---------------------------------------------------------------- birds
    // A morning bed: a few phrases of gliding chirps, spread over 12 s so it
    // is background and not a soundtrack.
    public static AudioClip Birds()
    {
        var r = new System.Random(2026);
        var notes = new System.Collections.Generic.List<float[]>();  // start, len, f0, f1, amp
        // Phrases start from 0.5 s until a start reaches 10.8 s.
        float pos = 0.5f;
        while (pos < 10.8f)
        {
            // Next's upper bound is exclusive, so 3–6 notes per phrase.
            int n = r.Next(3, 7);
            float f0 = Rnd(r, 3000, 5200);
            float at = pos;
            float amp = Rnd(r, .35f, .9f);
            for (int i = 0; i < n; i++)
            {
                float len = Rnd(r, .05f, .11f);
                // b0 is the start frequency and b1 the end frequency of one glide.
                float b0 = f0 * Rnd(r, .85f, 1.2f);
                float b1 = b0 * Rnd(r, .7f, 1.4f);
                notes.Add(new float[] { at, len, b0, b1, amp * Rnd(r, .7f, 1f) });
                // 40–120 ms gap between notes.
                at += len + Rnd(r, .04f, .12f);
            }
            // 0.8–2.8 s silence between phrases.
            pos = at + Rnd(r, .8f, 2.8f);
        }
        return Make("Birds", 12f, t => {
            float s = 0;
            foreach (var n in notes)
            {
                float u = t - n[0]; if (u < 0 || u > n[1]) continue;
                float x = u / n[1];
                // Linear chirp: phase 2π(f0·u + ½(f1 - f0)/len · u²), so the pitch moves from f0
                // to f1; 4000 → 3000 Hz over .08 s is at 3500 Hz at u = .04.
                float ph = TwoPi * (n[2] * u + .5f * (n[3] - n[2]) / n[1] * u * u);
                // sin² window, zero at both ends of each note.
                float env = Mathf.Sin(x * Mathf.PI); env *= env;
                s += (Mathf.Sin(ph) + 0.25f * Mathf.Sin(ph * 2f)) * env * n[4];
            }
            return s * .5f;
        }, 0.6f, true);
    }

    /// <summary>
    /// FootCore multiplies the ordinal by 977 in its seed, so reordering values changes every
    /// footstep.
    /// </summary>
    public enum Surf { Concrete, Metal, Wood, Gravel, Wet, Tar }
}
