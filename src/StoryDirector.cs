using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

// Режиссёр истории: сцены, погоня и финал. Руки и эффекты строятся кодом.
[DefaultExecutionOrder(100)]
public class StoryDirector : MonoBehaviour
{
    /// <summary>
    /// Story phases in the order the coroutines set them: Act1 and Inject are the opening, Act2
    /// sets Trip and then Chase, Finale sets Finale, and End is reached once the last fade to black
    /// completes.
    /// </summary>
    public enum State { Act1, Inject, Trip, Chase, Finale, End }
    public State state = State.Act1;

    [Header("Пост-эффекты")]
    public Volume lomkaVolume;
    /// <summary>
    /// Of the three volumes, lomkaVolume starts at full weight and fades out in Act2, tripVolume is
    /// only ever zeroed right before dawn, and dawnVolume goes from 0 to 1 in the finale's black
    /// frame.
    /// </summary>
    public Volume tripVolume;
    /// <summary>
    /// Zeroed in Start so the dawn grade stays hidden until Finale sets it to 1.
    /// </summary>
    public Volume dawnVolume;

    [Header("Руки от первого лица")]
    public Material skinMat, sleeveMat, glassMat, liquidMat, metalMat, darkMat, emberMat, moneyMat, veinMat, bruiseMat;
    /// <summary>
    /// Ring materials for NeonWave; ring r uses neonMats[r % Length], so one material is enough,
    /// and a null or empty array skips the wave entirely.
    /// </summary>
    public Material[] neonMats;
    [Header("Рассвет")]
    public Material daySky;
    /// <summary>
    /// Repurposed by Dawn as the rising sun: rotated to the sunrise direction, recolored and
    /// assigned to RenderSettings.sun.
    /// </summary>
    public Light moon;
    [Header("Музыка (необязательно)")]
    public AudioClip chaseMusic;
    /// <summary>
    /// Baseline music volume: the walk track plays at 0.75 of it, the chase at 1.0 and the finale
    /// track at 0.9.
    /// </summary>
    [Range(0, 1)] public float musicVolume = 0.8f;

    [Header("Барыга-ориентир")]
    public float dealerSpeed = 13f;
    /// <summary>
    /// How many waypoints ahead of the player's nearest waypoint the dealer aims to stay.
    /// </summary>
    public int dealerLead = 3;
    /// <summary>
    /// Child positions of the "Waypoints" object in hierarchy order, so child order is route order;
    /// Finale reads the last two entries and so needs at least two.
    /// </summary>
    private readonly List<Vector3> wps = new();

    [Header("Финал")]
    public GameObject heroFinal;
    /// <summary>
    /// Jeans and shoes fall back to darkMat and vapor to glassMat when unassigned.
    /// </summary>
    public Material jeansMat, shoeMat, vaporMat;

    /// <summary>
    /// Static multiplier on every shake and head-bob amplitude, loaded from GameSettings.Shake in
    /// Start; the idle Perlin sway in AimCamera is the one motion it does not scale.
    /// </summary>
    static public float ShakeScale = 1f;

    // состояние
    private RavePlayerController pc;
    /// <summary>
    /// Player root and main camera transform, resolved once in Start; most camera work checks cam
    /// for null before use.
    /// </summary>
    private Transform player, cam;
    private Camera camC;
    private ProcCharacter dealer;
    /// <summary>
    /// Waypoint indices: playerIdx is the player's nearest waypoint, dealerIdx the last waypoint
    /// the dealer reached, with -1 meaning he has not reached the first one yet.
    /// </summary>
    private int playerIdx, dealerIdx;
    /// <summary>
    /// While true, Update moves the dealer via DealerRun; Finale clears it to take over the
    /// dealer's movement itself.
    /// </summary>
    private bool dealerFree;
    /// <summary>
    /// Dealer position kept apart from the transform and written back every DealerRun frame, so
    /// animation offsets never drift the route.
    /// </summary>
    private Vector3 dealerPos;
    private AudioSource sfx, music, heart, breath;
    /// <summary>
    /// stepPhase counts strides walked (one unit per 1.35 m), stumble decays from 1 after a slip,
    /// and walkSmooth is the eased 0..1 walking speed driving the bob amplitude.
    /// </summary>
    private float stepPhase, stumble, walkSmooth;
    /// <summary>
    /// Flipped on every footstep; nothing in this class reads it back.
    /// </summary>
    private float lastStepSign = 1f;
    /// <summary>
    /// Player position from the previous HeavySteps frame, used to measure horizontal distance
    /// walked.
    /// </summary>
    private Vector3 lastFeet;
    private AudioLowPassFilter lowpass;
    private AudioClip mWalk, mFinale;
    private AudioClip aBeat, aBoom, aFlat, aPunch, aWhoosh, aTape, aRing, aWind, aHiss, aCap, aPrick, aRustle, aClick, aPipe, aBodyFall;
    /// <summary>
    /// Current subtitle written by Say and read through the Sub* properties; the times are unscaled
    /// so lines keep their length in slow motion.
    /// </summary>
    private string subText; private string subWho; private Color subColor; private float subUntil, subStart; private bool subTop, subShake;
    /// <summary>
    /// shakeUntil is compared with scaled Time.time in LateUpdate; the fade and flash values are
    /// decayed or driven by coroutines and Update.
    /// </summary>
    private string prompt; private float flashWhite, fadeBlack, frameFlash, shakeUntil; private bool showFrame, showCredits;
    /// <summary>
    /// Run statistics for the end screen: runTime is measured from chaseStart when Finale begins,
    /// doors and enemies are counted in OnBroken; nextBeat schedules the low-charge heartbeat.
    /// </summary>
    private float chaseStart, runTime, nextBeat; private int doors, enemies;
    private static readonly Color HeroCol = new(1f, 0.92f, 0.25f), DealerCol = new(0.85f, 0.85f, 0.85f), DevilCol = new(1f, 0.15f, 0.05f);
    /// <summary>
    /// Needle tip in the syringe arm's local space; its x and y equal the syringe offset in
    /// BuildSyringeArm and z equals 0.1 + 2.1 * 0.065, the needle end once BuildSyringe's scale and
    /// rotation apply. Subtracting rotation * SyringeTip from a target point gives the arm position
    /// that puts the tip exactly there.
    /// </summary>
    private static readonly Vector3 SyringeTip = new(-0.045f, -0.004f, 0.2365f);
    /// <summary>
    /// sceneFov keeps the camera's authored FOV; shakeAmp is the current shake strength in degrees
    /// and is reset to shakeDefault after each scripted burst.
    /// </summary>
    private float sceneFov = 90f, shakeAmp = 1.5f;
    /// <summary>
    /// Parent of every first-person part; created lazily by EnsureFP under the camera, moved under
    /// the player in Inject, and destroyed and nulled at scene cuts so the next EnsureFP builds a
    /// new one.
    /// </summary>
    private Transform fpRoot;
    /// <summary>
    /// Door the dealer broke himself, so OnBroken does not credit it to the player.
    /// </summary>
    private Breakable dealerKicked;
    private Foley foley;
    /// <summary>
    /// cine marks an active cutscene; focusOn enables AimCamera's look-at; barsOn holds letterbox
    /// bars outside cutscenes; fovSnap makes LateUpdate jump straight to fovTarget instead of
    /// easing.
    /// </summary>
    private bool cine, focusOn, barsOn, fovSnap;
    /// <summary>
    /// camPush is how far AimCamera moves the camera from the eyes toward focusPoint; beatDark is a
    /// heartbeat darkening pulse that Update decays.
    /// </summary>
    private float camPush, beatDark;
    /// <summary>
    /// Director-owned global volume whose profile holds the depth of field, lens distortion and
    /// exposure overrides.
    /// </summary>
    private Volume cineVol;
    private DepthOfField dof;
    private LensDistortion lens;
    private Light cineKey, cineRim, cineFill;
    private ColorAdjustments cineCol;
    /// <summary>
    /// cineLightW is the fade weight of the key and rim lights; closeK is the eased close-focus
    /// darkening factor from LateUpdate.
    /// </summary>
    private float cineLightW, closeK;
    /// <summary>
    /// devilOn switches the cine lights to a hotter palette; dawnNow turns cine lights and the fill
    /// off once Dawn has run.
    /// </summary>
    private bool devilOn, dawnNow;
    private Vector3 focusPoint;
    private float bars;
    /// <summary>
    /// Once set in Finale, LateUpdate places the camera in world space from mcPos and mcRot and
    /// skips all other camera logic.
    /// </summary>
    private bool manualCam;
    private Vector3 mcPos;
    private Quaternion mcRot = Quaternion.identity;
    /// <summary>
    /// Keys already fired; Fire adds to this set, and HashSet.Add returns false for a repeat key,
    /// which makes each zone line and the finale one-shot.
    /// </summary>
    private readonly HashSet<string> firedZones = new();
    /// <summary>
    /// Trigger bounds widened by 1.5 on x and z; they are tested by point containment every chase
    /// frame rather than by trigger callbacks.
    /// </summary>
    private readonly List<(string name, Bounds b)> zones = new();
    /// <summary>
    /// Unscaled time of death, or -1 while the player is alive; HudVisible and the heartbeat check
    /// for negative.
    /// </summary>
    private float deadAt = -1f;
    public State Phase { get { return state; } }
    public bool CineActive { get { return cine; } }
    /// <summary>
    /// The HUD shows only after Act2 sets showFrame, and hides on death, at End, or when the player
    /// controller is missing.
    /// </summary>
    public bool HudVisible { get { return showFrame && pc && deadAt < 0f && state != State.End; } }
    public float FrameFlash { get { return frameFlash; } }
    public float FlashWhite { get { return flashWhite; } }
    public float FadeBlack { get { return fadeBlack; } }
    public float BeatDark { get { return beatDark; } }
    public float Bars { get { return bars; } }
    /// <summary>
    /// Compared with unscaled time because Say stamps subUntil with unscaled time.
    /// </summary>
    public bool SubVisible { get { return subText != null && Time.unscaledTime < subUntil; } }
    public string SubText { get { return subText; } }
    public string SubWho { get { return subWho; } }
    public float SubStart { get { return subStart; } }
    public float SubUntil { get { return subUntil; } }
    public Color SubColor { get { return subColor; } }
    public bool SubTop { get { return subTop; } }
    public bool SubShake { get { return subShake; } }
    public string Prompt { get { return prompt; } }
    public float DeadAt { get { return deadAt; } }
    public bool ShowCredits { get { return showCredits; } }
    public float RunTime { get { return runTime; } }
    public int Doors { get { return doors; } }
    public int Enemies { get { return enemies; } }
    public float SceneFov { get { return sceneFov; } }
    /// <summary>
    /// Outside a cutscene the new value becomes the FOV target at once; during one, CineOff applies
    /// it when the cutscene ends.
    /// </summary>
    public float BaseFov { get { return baseFov; } set { baseFov = value; if (!cine) fovTarget = value; } }

    /// <summary>
    /// Resolves scene references, creates audio sources, synthesized clips and the cinematic volume
    /// and lights, resets global effect state, subscribes to death and break events, then starts
    /// the Act1 coroutine chain.
    /// </summary>
    void Start()
    {
        pc = FindAnyObjectByType<RavePlayerController>();
        player = pc ? pc.transform : null;
        camC = Camera.main;
        cam = camC ? camC.transform : null;
        // Reads the authored FOV first; the saved setting overrides baseFov only when it is
        // positive, while sceneFov keeps the authored value.
        if (camC) sceneFov = baseFov = camC.fieldOfView;
        GameSettings.Load();
        if (GameSettings.Fov > 0f) baseFov = GameSettings.Fov;
        ShakeScale = GameSettings.Shake;
        // The dealer is looked up by object name; later code reads his head, spine, neck and
        // elbowR bones from ProcCharacter.
        var d = GameObject.Find("Dealer");
        dealer = d ? d.GetComponent<ProcCharacter>() : null;
        var wp = GameObject.Find("Waypoints");
        if (wp)
            foreach (Transform t in wp.transform) wps.Add(t.position);
        // Only trigger colliders with the ZoneTrigger_ prefix count. Bounds.Expand grows the size,
        // so 1.5 adds 0.75 on each side in x and z, letting a player who skirts a thin trigger
        // still hit it.
        foreach (var c in Object.FindObjectsByType<Collider>())
            if (c.isTrigger && c.name.StartsWith("ZoneTrigger_"))
            { var b = c.bounds; b.Expand(new Vector3(1.5f, 0f, 1.5f)); zones.Add((c.name, b)); }

        // One-shot effects go through sfx, heartbeats through heart, so a heartbeat can change
        // pitch without affecting other sounds.
        sfx = gameObject.AddComponent<AudioSource>();
        sfx.playOnAwake = false;
        heart = gameObject.AddComponent<AudioSource>();
        heart.playOnAwake = false;
        // Music sits on its own child object because an AudioLowPassFilter filters only the
        // AudioSource on its GameObject; the chase muffling and slow motion therefore touch music
        // alone.
        var mo = new GameObject("Music"); mo.transform.SetParent(transform, false);
        music = mo.AddComponent<AudioSource>();
        music.loop = true; music.playOnAwake = false; music.volume = musicVolume;
        lowpass = mo.AddComponent<AudioLowPassFilter>();
        // 22000 Hz leaves music effectively unfiltered; Update lowers the cutoff as the fire
        // charge drops.
        lowpass.cutoffFrequency = 22000f;
        // All effect clips are generated in code by Synth once, at startup, and reused through
        // PlayOneShot.
        aBeat = Synth.Heartbeat(); aBoom = Synth.Boom(); aFlat = Synth.Flatline(); aPunch = Synth.Punch();
        aWhoosh = Synth.Whoosh(); aTape = Synth.TapeStop(); aRing = Synth.EarRing(); aWind = Synth.Wind(); aHiss = Synth.Hiss();
        aCap = Synth.CapPop(); aPrick = Synth.Prick(); aRustle = Synth.Rustle(0.45f, 3); aClick = Synth.Click(); aPipe = Synth.PipeHit(); aBodyFall = Synth.BodyFall();
        // Foley gets a back-reference to the director before any footsteps are requested.
        foley = gameObject.AddComponent<Foley>();
        foley.Init(this);
        mWalk = Resources.Load<AudioClip>("Music/burnrun_walk");
        mFinale = Resources.Load<AudioClip>("Music/burnrun_finale");
        if (!chaseMusic) chaseMusic = Resources.Load<AudioClip>("Music/burnrun_chase");
        // Looping breath starts immediately; HeavySteps drives its volume in Act1 and Inject sets
        // it directly.
        breath = gameObject.AddComponent<AudioSource>();
        breath.playOnAwake = false; breath.loop = true;
        breath.clip = Synth.Breath(); breath.volume = 0.55f;
        breath.Play();
        if (player) lastFeet = player.position;

        // Both static events are unsubscribed in OnDestroy, so the director is never called after
        // destruction.
        RavePlayerController.OnPlayerDeath += OnDeath;
        Breakable.Broken += OnBroken;
        // Global shader and trip values are static state that can carry over from a previous run,
        // so they are reset here and again in OnDestroy.
        Shader.SetGlobalFloat("_BR_Invert", 0f);
        DrugTripFX.tripScale = 1f;
        if (lomkaVolume) lomkaVolume.weight = 1f;
        if (dawnVolume) dawnVolume.weight = 0f;
        // режиссёрский пост-профиль: катсцены и эмоции героя
        var go = new GameObject("PostFX_Cine"); go.transform.SetParent(transform, false);
        // Priority 60 lets this profile win over lower-priority scene volumes for the same
        // overrides; weight starts at 0 and LateUpdate fades it toward 1 only while cine is true.
        cineVol = go.AddComponent<Volume>();
        cineVol.isGlobal = true; cineVol.priority = 60f; cineVol.weight = 0f;
        var prof = ScriptableObject.CreateInstance<VolumeProfile>();
        // The final mode Override leaves the mode at Bokeh; the Gaussian range is also set and
        // rewritten every frame by LateUpdate.
        dof = prof.Add<DepthOfField>(true);
        dof.mode.Override(DepthOfFieldMode.Gaussian);
        dof.gaussianStart.Override(1f); dof.gaussianEnd.Override(5f); dof.gaussianMaxRadius.Override(1.5f);
        dof.highQualitySampling.Override(true);
        dof.mode.Override(DepthOfFieldMode.Bokeh);
        dof.focusDistance.Override(3f); dof.aperture.Override(2.4f); dof.focalLength.Override(50f);
        dof.bladeCount.Override(6); dof.bladeCurvature.Override(0.8f); dof.bladeRotation.Override(15f);
        // Added with overrides active, then LensOverride(false) switches intensity and scale off
        // until Act2's push-in turns them on.
        lens = prof.Add<LensDistortion>(true);
        lens.intensity.Override(0f); lens.scale.Override(1f);
        // Added with all overrides off; LateUpdate enables only postExposure, and only while
        // close-focus darkening is above 0.01.
        cineCol = prof.Add<ColorAdjustments>(false);
        LensOverride(false);
        cineVol.profile = prof;
        BuildCineLights();
        // The whole story runs from this one coroutine: Act1 yields into Inject and Inject into
        // Act2.
        StartCoroutine(Act1());
    }

    /// <summary>
    /// Finale changes timeScale and fixedDeltaTime and the invert shader flag, so destroying
    /// mid-finale restores the engine defaults here.
    /// </summary>
    void OnDestroy()
    {
        RavePlayerController.OnPlayerDeath -= OnDeath;
        Breakable.Broken -= OnBroken;
        Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
        Shader.SetGlobalFloat("_BR_Invert", 0f);
        DrugTripFX.tripScale = 1f;
    }

    /// <summary>
    /// Stops the music and hides the frame; deadAt &gt;= 0 also suppresses the HUD and the
    /// low-charge heartbeat.
    /// </summary>
    void OnDeath()
    {
        deadAt = Time.unscaledTime;
        sfx.PlayOneShot(aFlat, 0.8f);
        if (music.isPlaying) music.Stop();
        showFrame = false;
    }

    /// <summary>
    /// Counts player-broken doors and enemies for the end screen and flashes the frame; the door
    /// the dealer kicked is skipped.
    /// </summary>
    void OnBroken(Breakable b)
    {
        if (b == dealerKicked) return;
        if (b.isDoor) { doors++; frameFlash = 1f; }
        if (b.isEnemy) { enemies++; frameFlash = 1f; sfx.PlayOneShot(aPunch, 0.7f); }
        // Fire returns true only the first time the "bouncer" key is added, so the shout plays
        // once however many bouncers fall.
        if (b.isEnemy && b.name.Contains("Bouncer") && Fire("bouncer"))
            Say("ГЕРОЙ", "С дороги!!", HeroCol, 2.5f, true);
    }

    // ---------- помощки кадра ----------

    bool Fire(string key) { return firedZones.Add(key); }
    /// <summary>
    /// Desired FOV; LateUpdate eases toward it only during cutscenes (baseFov otherwise), except
    /// that fovSnap applies it directly at any time.
    /// </summary>
    float fovTarget = 90f;
    /// <summary>
    /// Player FOV outside cutscenes, taken from the camera and then from GameSettings when that
    /// value is positive.
    /// </summary>
    float baseFov = 90f;
    /// <summary>
    /// Sets where AimCamera looks and how fast it turns; scripts call it every frame because the
    /// dealer's head moves with his animation.
    /// </summary>
    void Focus(Vector3 p, float speed) { focusPoint = p; focusSpeed = speed; focusOn = true; }

    /// <summary>
    /// Resting shake strength restored after scripted bursts.
    /// </summary>
    float shakeDefault => 1.5f;
    /// <summary>
    /// Camera local rotation without shake; AimCamera eases this toward the focus pitch and
    /// multiplies noise on top, and CineOff restores it so no shake offset remains.
    /// </summary>
    Quaternion camClean = Quaternion.identity;

    /// <summary>
    /// Toggling overrideState rather than values means the volume falls back to its defaults while
    /// off, so the distortion sits idle outside the Act2 push-in.
    /// </summary>
    void LensOverride(bool on)
    {
        lens.intensity.overrideState = on;
        lens.scale.overrideState = on;
    }

    /// <summary>
    /// Hands the player over to script: input and the CharacterController are disabled so
    /// coroutines can set player.position and rotation directly, and the current camera rotation
    /// becomes the starting aim.
    /// </summary>
    void CineOn()
    {
        cine = true;
        if (pc) pc.enabled = false;
        var cc = player ? player.GetComponent<CharacterController>() : null;
        if (cc) cc.enabled = false;
        if (cam) camClean = cam.localRotation;
    }
    /// <summary>
    /// Returns control in the reverse order: collider back on, shake-free camera rotation restored,
    /// SyncLook called on the controller before it is enabled again.
    /// </summary>
    void CineOff()
    {
        cine = false; focusOn = false; fovTarget = baseFov;
        var cc = player ? player.GetComponent<CharacterController>() : null;
        if (cc) cc.enabled = true;
        if (cam) cam.localRotation = camClean;
        if (pc) { pc.SyncLook(); pc.enabled = true; }
    }

    /// <summary>
    /// Creates a shadowed spot key and an unshadowed point rim, both disabled at zero intensity,
    /// plus a small warm fill parented to the camera when a camera exists; UpdateCineLights places
    /// and fades them.
    /// </summary>
    void BuildCineLights()
    {
        var go = new GameObject("CineKey"); go.transform.SetParent(transform, false);
        cineKey = go.AddComponent<Light>();
        cineKey.type = LightType.Spot;
        cineKey.spotAngle = 50f; cineKey.innerSpotAngle = 18f; cineKey.range = 10f;
        cineKey.intensity = 0f;
        cineKey.shadows = LightShadows.Soft; cineKey.shadowStrength = 0.85f;
        cineKey.enabled = false;
        var o2 = new GameObject("CineRim"); o2.transform.SetParent(transform, false);
        cineRim = o2.AddComponent<Light>();
        cineRim.type = LightType.Point;
        cineRim.range = 4.5f;
        cineRim.intensity = 0f;
        cineRim.shadows = LightShadows.None;
        cineRim.enabled = false;
        if (cam)
        {
            var o3 = new GameObject("CineFill"); o3.transform.SetParent(cam, false);
            o3.transform.localPosition = new Vector3(0.15f, 0.25f, 0.05f);
            cineFill = o3.AddComponent<Light>();
            cineFill.type = LightType.Point;
            cineFill.range = 1.6f;
            cineFill.intensity = 0f;
            cineFill.color = new Color(1f, 0.82f, 0.68f);
            cineFill.shadows = LightShadows.None;
            cineFill.enabled = false;
        }
    }

    /// <summary>
    /// Fades a key and rim light onto the dealer's head during cutscenes before dawn while the
    /// camera is within 10 m of the head. Weight moves at 2.5 per unscaled second, so a full fade
    /// takes 0.4 s.
    /// </summary>
    void UpdateCineLights()
    {
        if (!cineKey || !cam) return;
        var head = DealerHead();
        bool want = cine && !dawnNow && dealer && Vector3.Distance(cam.position, head) < 10f;
        cineLightW = Mathf.MoveTowards(cineLightW, want ? 1f : 0f, Time.unscaledDeltaTime * 2.5f);
        bool show = cineLightW > 0.001f;
        cineKey.enabled = show;
        cineRim.enabled = show;
        // The fill lights the first-person hands, so it is on only in a cutscene before dawn while
        // first-person parts exist.
        if (cineFill)
        { cineFill.enabled = cine && !dawnNow && fpRoot != null; cineFill.intensity = 0.3f; }
        if (!show) return;
        // Horizontal head-to-camera direction; both lights are positioned relative to it so they
        // follow the camera around the dealer.
        Vector3 toCam = cam.position - head; toCam.y = 0;
        // If the camera is almost directly above the head the direction degenerates, so it falls
        // back to behind the dealer, or world forward.
        if (toCam.sqrMagnitude < 0.01f) toCam = dealer ? -dealer.transform.forward : Vector3.forward;
        toCam.Normalize();
        // Horizontal vector perpendicular to the head-to-camera direction, used to set the key off
        // to one side.
        Vector3 side = Vector3.Cross(Vector3.up, toCam);
        // Key sits 1.7 toward the camera, 1.2 sideways and 0.9 up from the head, pulled in if a
        // wall is in between, and aims 0.3 below the head.
        Vector3 pos = Unblocked(head, head + toCam * 1.7f + side * 1.2f + Vector3.up * 0.9f);
        cineKey.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(head + Vector3.down * 0.3f - pos));
        cineKey.color = devilOn ? new Color(1f, 0.55f, 0.35f) : new Color(1f, 0.8f, 0.6f);
        // The devil look swaps in a dimmer, redder key and a red rim in place of the blue one.
        cineKey.intensity = (devilOn ? 9f : 22f) * cineLightW;
        cineRim.transform.position = Unblocked(head, head - toCam * 1f - side * 0.7f + Vector3.up * 0.5f);
        cineRim.color = devilOn ? new Color(1f, 0.15f, 0.05f) : new Color(0.45f, 0.75f, 1f);
        cineRim.intensity = (devilOn ? 14f : 16f) * cineLightW;
    }

    // свет не должен стоять в стене: укорачиваем луч до ближайшей геометрии
    Vector3 Unblocked(Vector3 from, Vector3 to)
    {
        // Shortens the segment from→to at the first blocking hit so a light is never placed inside
        // geometry.
        var dir = to - from; float full = dir.magnitude;
        // Segments shorter than 1 cm are returned unchanged, avoiding a divide by a near-zero
        // length.
        if (full < 0.01f) return to;
        dir /= full;
        float len = full;
        // RaycastAll returns hits in no set order, so the loop keeps the minimum distance itself.
        foreach (var h in Physics.RaycastAll(from, dir, full, ~0, QueryTriggerInteraction.Ignore))
        {
            // The dealer's and player's own colliders are ignored; only level geometry shortens
            // the segment.
            if (dealer && h.transform.IsChildOf(dealer.transform)) continue;
            if (player && h.transform.IsChildOf(player)) continue;
            if (h.distance < len) len = h.distance;
        }
        // Stops 0.25 before the hit but never closer than 0.3 to the origin: a 2.0 segment hit at
        // 1.0 gives 0.75, hit at 0.4 gives 0.3.
        return len < full ? from + dir * Mathf.Max(0.3f, len - 0.25f) : to;
    }

    /// <summary>
    /// Explicit depth-of-field distance; -1 means LateUpdate derives it from the focus point, or
    /// uses 3 when no focus is set.
    /// </summary>
    float focusDist = -1f;
    float focusSpeed = 5f;

    /// <summary>
    /// Cutscene camera: turns the player body toward focusPoint for yaw and eases the camera pitch,
    /// then adds slow noise sway and an optional push toward the target.
    /// </summary>
    void AimCamera()
    {
        float dt = Time.deltaTime;
        bool look = focusOn && player;
        if (look)
        {
            // Frame-rate independent easing factor: with speed 5 at 60 fps, k = 1 - e^-0.083,
            // about 0.08 of the remaining angle per frame.
            float k = 1f - Mathf.Exp(-focusSpeed * dt);
            var d = focusPoint - cam.position;
            var flat = Flat(d);
            // Yaw is only updated when the target is more than 2 cm away horizontally, which
            // avoids LookRotation on a zero vector.
            if (flat.sqrMagnitude > 0.0004f)
                player.rotation = Quaternion.Slerp(player.rotation, Quaternion.LookRotation(flat), k);
            // Pitch is minus atan2(height, horizontal distance), clamped to ±80°: a point 1 m
            // below at 1.5 m gives about +33.7°, looking down.
            camClean = Quaternion.Slerp(camClean,
                Quaternion.Euler(Mathf.Clamp(-Mathf.Atan2(d.y, Mathf.Max(0.05f, flat.magnitude)) * Mathf.Rad2Deg, -80f, 80f), 0, 0), k);
        }
        float t2 = Time.time;
        // Handheld sway from Perlin noise, roughly ±1.1°, ±1.3° and ±1.25° on the three axes; it
        // is not multiplied by ShakeScale.
        var shake = Quaternion.Euler(
            (Mathf.PerlinNoise(t2 * 0.6f, 1f) - 0.5f) * 2.2f,
            (Mathf.PerlinNoise(2f, t2 * 0.5f) - 0.5f) * 2.6f,
            (Mathf.PerlinNoise(t2 * 0.4f, 7f) - 0.5f) * 2.5f);
        cam.localRotation = camClean * shake;
        // Pushes the camera from the eye point toward focusPoint by camPush but stops 0.35 short:
        // with the target 3 m away and camPush 5, the camera moves 2.65.
        if (camPush > 0.001f && player)
        {
            var head = player.TransformPoint(0f, pc ? pc.eyeHeight : 0.7f, 0f);
            var d = focusPoint - head;
            cam.position = head + d.normalized * Mathf.Min(camPush, Mathf.Max(0f, d.magnitude - 0.35f));
        }
    }

    /// <summary>
    /// The dealer's right hand is found as child "Hand_R" of his elbowR bone; null if either is
    /// missing.
    /// </summary>
    Transform DealerHand()
    {
        if (!dealer || !dealer.elbowR) return null;
        return dealer.elbowR.Find("Hand_R");
    }
    /// <summary>
    /// Depth-first search that includes inactive children, since hidden props such as the dealer's
    /// syringe must be found to be shown.
    /// </summary>
    Transform FindIn(Transform root, string name)
    {
        if (!root) return null;
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
            if (t.name == name) return t;
        return null;
    }

    // высота пола под точкой
    float FloorY(Vector3 p)
    {
        // Casts from 0.5 above the point down 5 units, so it finds floors up to 4.5 below; with no
        // hit it assumes the floor is 1 below.
        if (Physics.Raycast(p + Vector3.up * 0.5f, Vector3.down, out var h, 5f, ~0, QueryTriggerInteraction.Ignore))
            return h.point.y;
        return p.y - 1f;
    }

    // ---------- кат-сцены ----------

    IEnumerator Act1()
    {
        // Opening scene: walk music and slow walking until the player comes within 7 m of the
        // dealer, then a cutscene that walks the hero in, plays the deal with a money hand, shows
        // the dealer's syringe and waits for the player's input before Inject.
        state = State.Act1;
        if (mWalk) { music.clip = mWalk; music.loop = true; music.pitch = 1f; music.volume = musicVolume * 0.75f; music.Play(); }
        if (pc) pc.currentAct = 1;
        yield return new WaitForSeconds(1.2f);
        Say("ГЕРОЙ", "Ох-х-х... Как же крутит... Кости щас наизнанку вывернет... Где этот чёрт...", HeroCol, 5.5f);
        // барыга ждёт в переулке — герой подходит сам
        while (dealer && player && Flat(player.position - dealer.transform.position).magnitude > 7f)
            yield return null;
        // Reached once the player is within 7 m horizontally; the wait loop also ends if the
        // dealer or player is missing.
        CineOn();
        fovTarget = 68f;
        Focus(DealerHead(), 2.5f);
        // Faster turning and a 30-unit face range keep the dealer squared to the hero during the
        // talk.
        dealer.facePlayer = true; dealer.faceRange = 30f; dealer.turnSpeed = 90f;
        dealer.mode = ProcCharacter.Mode.Idle;
        // герой подходит ближе
        var from = player.position;
        // Stop point 2.2 m from the dealer on the player's side, at the player's own height so the
        // player stays on the ground.
        var to = dealer.transform.position + Flat(player.position - dealer.transform.position).normalized * 2.2f;
        to.y = from.y;
        // The 2.6 s approach eases with SmoothStep, which starts and stops at zero speed.
        float t0 = 0f;
        while (t0 < 2.6f) { float k = Mathf.SmoothStep(0, 1, t0 / 2.6f); player.position = Vector3.Lerp(from, to, k);
            Focus(DealerHead(), 2.5f); yield return null; t0 += Time.deltaTime; }
        // Set exactly at the end because the last loop step ends slightly short of k = 1.
        player.position = to;
        dealer.mode = ProcCharacter.Mode.Talk;
        Say("БАРЫГА", "Чё припёрся? Я ж сказал — товар новый, не обкатанный. «Жгучая кобыла». Мотор посадишь — я не при делах.", DealerCol, 6.2f);
        // Holds the shot for the 6.2 s the line stays on screen, refocusing each frame as the head
        // moves.
        t0 = 0f; while (t0 < 6.2f) { Focus(DealerHead(), 3f); yield return null; t0 += Time.deltaTime; }
        dealer.mode = ProcCharacter.Mode.Smoke;
        Say("ГЕРОЙ", "Да мне без разницы, братан, хоть крысиный яд... На, держи, тут всё... Давай быстрее...", HeroCol, 4.6f);
        var money = BuildMoneyHand();
        // Aim 0.45 below the head, about where the hand-off happens.
        Focus(DealerHead() + Vector3.down * 0.45f, 2.5f);
        yield return Move(money, new Vector3(0.3f, -0.65f, 0.35f), new Vector3(0.1f, -0.22f, 0.62f),
            Quaternion.Euler(10, -10, 0), Quaternion.Euler(-12, -4, 0), 1.0f, true);
        yield return new WaitForSeconds(1.6f);
        // The banknotes vanish as if taken, then the dealer switches to offering and his hidden
        // syringe prop is shown.
        var moneyNote = money.Find("Money"); if (moneyNote) moneyNote.gameObject.SetActive(false);
        dealer.mode = ProcCharacter.Mode.Offer;
        var ds = FindIn(dealer.transform, "Dealer_Syringe");
        if (ds) ds.gameObject.SetActive(true);
        yield return Move(money, money.localPosition, new Vector3(0.3f, -0.7f, 0.3f),
            money.localRotation, Quaternion.Euler(20, -10, 0), 0.5f, true);
        // Only the money hand is destroyed; fpRoot stays and is reused by the syringe arm in
        // Inject.
        Destroy(money.gameObject);
        // камера снова на дилера: забрать шприц — контекстное действие
        var dh0 = DealerHand();
        // 1.2 s pan to the dealer's hand before the prompt appears.
        for (float t = 0; t < 1.2f; t += Time.deltaTime) { if (dh0) Focus(dh0.position, 3f); yield return null; }
        prompt = "[E] / ЛКМ — ЗАБРАТЬ И УКОЛОТЬСЯ";
        // GameUI.InputBlocked keeps a key press that belongs to an open menu from starting the
        // scene.
        while (GameUI.InputBlocked || !(Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0)))
        { if (dh0) Focus(dh0.position, 3f); yield return null; }
        prompt = null;
        // Yielding the IEnumerator runs Inject to completion inside this coroutine, which is how
        // the acts chain together.
        yield return Inject(ds);
    }

    /// <summary>
    /// Injection cutscene: the syringe arm takes the dealer's syringe, pulls the cap off at the
    /// mouth, the forearm comes in, three fist pumps, a needle placed at the vein point by
    /// SyringeTip, the plunger push with a rising heartbeat, then a white flash and fade into Act2.
    /// </summary>
    IEnumerator Inject(Transform dealerSyringe)
    {
        state = State.Inject;
        // Started, not yielded, so the 2 s music fade runs under the scene.
        if (music.isPlaying) StartCoroutine(FadeMusic(0f, 2f));
        float eye = pc ? pc.eyeHeight : 0.7f;
        // Resets the camera to eye height, since HeavySteps left a bob offset on it.
        if (cam) cam.localPosition = new Vector3(0, eye, 0);
        var arm = BuildSyringeArm();
        // руки крепятся к герою на высоте глаз
        fpRoot.SetParent(player, false);
        fpRoot.localPosition = new Vector3(0, eye, 0);
        fpRoot.localRotation = Quaternion.identity;
        var syr = arm.Find("Syringe");
        // Hidden until the hand reaches the dealer, where the dealer's copy is hidden and this one
        // shown, reading as a hand-off.
        if (syr) syr.gameObject.SetActive(false);
        yield return Move(arm, new Vector3(0.3f, -0.65f, 0.35f), new Vector3(0.08f, -0.2f, 0.66f),
            Quaternion.Euler(10, -15, 0), Quaternion.Euler(-15, -5, 0), 0.45f, true);
        if (dealerSyringe) dealerSyringe.gameObject.SetActive(false);
        if (syr) syr.gameObject.SetActive(true);
        dealer.mode = ProcCharacter.Mode.Smoke;
        yield return Move(arm, arm.localPosition, new Vector3(0.2f, -0.3f, 0.42f),
            arm.localRotation, Quaternion.Euler(-20, -15, 0), 0.45f, true);
        // колпачок снимаем зубами
        var mouth = new Vector3(0f, -0.1f, 0.1f); // точка касания впереди
        // Direction in fpRoot space that the needle points while at the mouth; rMouth is a
        // rotation whose forward is that direction.
        var toMouth = new Vector3(-0.45f, 0.5f, -0.4f).normalized; // иглой вперёд-вверх
        var rMouth = Quaternion.LookRotation(toMouth, Vector3.up);
        // Arm position that puts the needle tip exactly on the mouth point: tip = armPos + rMouth
        // * SyringeTip, solved for armPos.
        var pMouth = mouth - rMouth * SyringeTip;
        Focus(cam.position + player.forward * 1.5f + Vector3.down * 0.35f, 4f); fovTarget = 62f;
        // Approaches 6 cm back along the needle line, then closes in 0.18 s, so the final motion
        // is straight along the needle.
        yield return Move(arm, arm.localPosition, pMouth - toMouth * 0.06f,
            arm.localRotation, rMouth, 0.5f, true);
        yield return Move(arm, arm.localPosition, pMouth, arm.localRotation, rMouth, 0.18f, true);
        yield return new WaitForSeconds(0.15f);
        // колпачок отдельно — и слышно
        var cap = syr ? syr.Find("Cap") : null;
        // The cap's world pose is stored before the pull-back so that, once unparented, it is put
        // back where it was and appears held in the teeth while the arm withdraws 14 cm.
        var capWorld = cap ? cap.position : Vector3.zero;
        var capRot = cap ? cap.rotation : Quaternion.identity;
        yield return Move(arm, arm.localPosition, pMouth - toMouth * 0.14f + new Vector3(0.04f, -0.03f, 0f),
            arm.localRotation, rMouth * Quaternion.Euler(8, 0, 0), 0.09f, false);
        // A short 2° shake marks the pull.
        shakeUntil = Time.time + 0.15f; shakeAmp = 2f;
        sfx.PlayOneShot(aCap, 0.85f);
        if (cap)
        {
            cap.SetParent(null, true);
            cap.position = capWorld; cap.rotation = capRot;
        }

        dealer.mode = ProcCharacter.Mode.Recoil;
        Say("БАРЫГА", "Э, ты чё, прямо здесь?! Вали отсюда, придурок!", DealerCol, 3.2f);
        yield return new WaitForSeconds(0.45f);
        // After 0.45 s the cap gets a collider and a light rigidbody and is flung forward, up and
        // slightly right with random spin; it is destroyed after 5 s.
        if (cap)
        {
            // Box size is in the cap's local units, which still carry the syringe's scale after
            // SetParent(null, true).
            var col = cap.gameObject.AddComponent<BoxCollider>(); col.size = Vector3.one * 0.6f;
            var rb = cap.gameObject.AddComponent<Rigidbody>(); rb.mass = 0.02f;
            rb.linearVelocity = player.forward * 2.2f + Vector3.up * 0.6f + player.right * 0.4f;
            rb.angularVelocity = Random.insideUnitSphere * 20f;
            Destroy(cap.gameObject, 5f);
        }
        Focus(DealerHead(), 5f); fovTarget = 66f;
        // Syringe arm lowers out of the way while the dealer shouts.
        yield return Move(arm, arm.localPosition, new Vector3(0.22f, -0.3f, 0.4f),
            arm.localRotation, Quaternion.Euler(-30, -20, 0), 0.4f, true);
        yield return new WaitForSeconds(1.6f);
        Say("ГЕРОЙ", "Стой-стой-стой, сорян, братанчик, ломает страшно, дай уколюсь прямо щас...", HeroCol, 4.0f);
        // левое предплечье с веной — в кадр
        var forearm = BuildForearm();
        // Forearm pose in fpRoot space; its rotation is set before the move so the slide in only
        // translates from 30 cm below.
        var forePos = new Vector3(-0.03f, -0.31f, 0.44f);
        var foreTo = Quaternion.Euler(0f, -25f, 8f);
        forearm.localRotation = foreTo;
        // A focusDist below 1 also darkens exposure in LateUpdate: 0.55 gives closeK target (1 -
        // 0.55) / 0.55, about 0.82.
        Focus(fpRoot.TransformPoint(forePos) + Vector3.down * 0.05f, 3.2f); fovTarget = 54f; focusDist = 0.55f;
        yield return Move(forearm, forePos + new Vector3(-0.05f, -0.3f, 0f), forePos, foreTo
            , foreTo, 0.7f, true);
        // три быстрых сжатия кулака: вены наружу
        var fist = forearm.Find("FP_LeftFist");
        // Breath gets louder for the pumps; LateUpdate does not fade breath during Inject, so this
        // value holds.
        breath.volume = 0.9f;
        // Three pumps of 0.32 s each plus 0.08 s pauses, about 1.2 s in all; each pump moves the
        // fist a few millimetres and shrinks it to 92% at mid-cycle.
        for (int i = 0; i < 3; i++)
        {
            var fp0 = fist.localPosition;
            for (float t = 0; t < 0.32f; t += Time.deltaTime) // один цикл: сжал и отпустил
            {
                float s = Mathf.Sin(t / 0.32f * Mathf.PI);
                fist.localPosition = fp0 + new Vector3(0.008f, -0.006f, 0f) * s;
                fist.localScale = Vector3.one * (1f - 0.08f * s);
                // Sub-millimetre random jitter on the forearm each frame, a strained tremble.
                forearm.localPosition = forePos + Random.insideUnitSphere * 0.0012f;
                yield return null;
            }
            // Fist pose restored exactly after each pump so rounding never accumulates.
            fist.localPosition = fp0; fist.localScale = Vector3.one;
            yield return new WaitForSeconds(0.08f);
        }
        // игла входит в вену под углом 24°
        var vein = forePos + foreTo * new Vector3(0f, 0.037f, 0.008f);
        // vd is the forearm's local x axis, the direction along the arm; the vein point above
        // shares its y and z with the main vein strip built in BuildForearm.
        var vd = foreTo * Vector3.right;
        // Needle heading: back along the arm, tipped 24° downward; cos 24° ≈ 0.914 and sin 24° ≈
        // 0.407.
        var nd = (-vd * Mathf.Cos(24 * Mathf.Deg2Rad) + Vector3.down * Mathf.Sin(24 * Mathf.Deg2Rad)).normalized;
        var rIn = Quaternion.LookRotation(nd, Vector3.up);
        // Same tip-solving as the mouth: arm position that places SyringeTip exactly on the vein
        // point with rotation rIn.
        var pTouch = vein - rIn * SyringeTip;
        Focus(fpRoot.TransformPoint(vein), 3f); fovTarget = 48f; focusDist = 0.45f;
        // Stages the tip 12 cm back along the needle and 4 cm higher, so insertion follows the
        // needle line.
        yield return Move(arm, arm.localPosition, pTouch - nd * 0.12f + new Vector3(0f, 0.04f, 0f),
            arm.localRotation, rIn, 0.9f, true);
        // 1.1 s insertion with Perlin tremble of up to about ±6 mm that fades to 30% as the tip
        // arrives.
        for (float t = 0; t < 1.1f; t += Time.deltaTime)
        {
            float k = t / 1.1f;
            arm.localPosition = Vector3.Lerp(pTouch - nd * 0.12f + new Vector3(0f, 0.04f, 0f), pTouch, Mathf.SmoothStep(0, 1, k))
                + new Vector3(Mathf.PerlinNoise(t * 9f, 0) - 0.5f, Mathf.PerlinNoise(0, t * 9f) - 0.5f, 0f) * 0.012f * (1f - k * 0.7f);
            yield return null;
        }
        // The final 0.12 s push moves 1.8 cm past the touch point, under the skin.
        yield return Move(arm, arm.localPosition, pTouch + nd * 0.018f, arm.localRotation, rIn, 0.12f, false);
        sfx.PlayOneShot(aPrick, 0.7f);
        shakeUntil = Time.time + 0.12f; shakeAmp = 0.8f;
        // Renderer.material creates a per-renderer copy, so tinting the liquid 70% toward dark red
        // for 0.35 s does not alter liquidMat.
        var liqR = syr ? syr.Find("Liquid")?.GetComponent<Renderer>() : null;
        var liqCol = liqR ? liqR.material.color : Color.white;
        if (liqR) liqR.material.color = Color.Lerp(liqCol, new Color(0.6f, 0.02f, 0.02f), 0.7f);
        yield return new WaitForSeconds(0.35f);
        if (liqR) liqR.material.color = liqCol;
        var plunger = syr ? syr.Find("Plunger") : null;
        var liq = syr ? syr.Find("Liquid") : null;
        // Plunger travel and liquid drain run over dur seconds; nextB is the time of the next
        // heartbeat within this loop.
        float dur = 2.4f, nextB = 0f;
        // Position after the push; the loop jitters around it.
        var holdPos = pTouch + nd * 0.018f;
        for (float t = 0; t < dur; t += Time.deltaTime)
        {
            float k = t / dur, e = Mathf.SmoothStep(0, 1, k);
            // Plunger slides from 0.95 to 0.2 and the liquid shrinks from 0.8 to 0.04 in the
            // syringe's local units, on the same eased curve.
            if (plunger) plunger.localPosition = new Vector3(0, 0.95f - 0.75f * e, 0);
            if (liq) liq.localScale = new Vector3(0.82f, Mathf.Lerp(0.8f, 0.04f, e), 0.82f);
            arm.localPosition = holdPos + Random.insideUnitSphere * 0.0018f * (1f + k);
            // Zooms from 48° to 38° and pulls focus in from 0.45 to 0.35, which deepens the
            // close-focus darkening.
            fovTarget = Mathf.Lerp(48f, 38f, k); focusDist = Mathf.Lerp(0.45f, 0.35f, k);
            if (t >= nextB)
            {
                heart.PlayOneShot(aBeat, 0.6f + 0.4f * k);
                beatDark = 0.25f + 0.35f * k;
                // Beat interval shrinks from 0.8 s to 0.32 s while volume rises 0.6→1.0 and the
                // darkening pulse 0.25→0.6.
                nextB = t + Mathf.Lerp(0.8f, 0.32f, k); // пульс учащается
            }
            yield return null;
        }
        breath.volume = 0f;
        yield return new WaitForSeconds(0.35f);
        sfx.PlayOneShot(aBoom, 1f);
        flashWhite = 0.7f; shakeUntil = Time.time + 0.35f; shakeAmp = 3f;
        // The 0.22 s fade to black is yielded so the hands are destroyed only while the screen is
        // black.
        yield return Fade(0f, 1f, 0.22f);
        Destroy(fpRoot.gameObject);
        // Clears fpRoot after destroying it so the next EnsureFP builds a new root under the
        // camera.
        fpRoot = null; focusDist = -1f; shakeAmp = shakeDefault;
        yield return new WaitForSeconds(1.2f);
        yield return Act2();
    }

    IEnumerator Act2()
    {
        // Trip reveal: fade in from black looking down at a neon ripple, withdrawal grade fades
        // out, the HUD frame appears, the dealer unhoods and turns into a burning devil, the
        // camera flies into his face and back, the hero punches, the dealer runs and kicks a door,
        // and control returns for the chase.
        state = State.Trip;
        dealer.mode = ProcCharacter.Mode.Idle;
        fovTarget = 80f;
        // Looks 1.1 ahead of the feet and 1 down at speed 14, a near-instant turn toward the floor
        // ripple.
        Focus(player.position + player.forward * 1.1f + Vector3.down * 1f, 14f);
        // The fade-in runs in parallel while this coroutine waits the same 0.4 s.
        StartCoroutine(Fade(1f, 0f, 0.4f));
        yield return new WaitForSeconds(0.4f);
        Say("ГЕРОЙ", "Ой-ой-ой-ой, чувачелло... ох ты ж, жгучая кобыла...", HeroCol, 4.2f);
        StartCoroutine(NeonWave(new Vector3(player.position.x, FloorY(player.position), player.position.z))); // рябь неона на полу
        AtmosphereFX.Burst("embers", new Vector3(player.position.x, FloorY(player.position) + 0.2f, player.position.z), 90, 1.8f);
        // Withdrawal grade fades out over 2.4 s of unscaled time.
        StartCoroutine(FadeVolume(lomkaVolume, 1f, 0f, 2.4f));
        yield return new WaitForSeconds(1.6f);
        // showFrame makes HudVisible true from here on, with a stronger-than-usual frame flash.
        showFrame = true; frameFlash = 1.6f;
        sfx.PlayOneShot(aWhoosh, 1f);
        yield return new WaitForSeconds(2.2f);
        // капюшон долой
        StartCoroutine(HoodOff());
        // КАТ: дилер разворачивается к герою, в капюшоне ярко вспыхивает пылающий череп
        dealer.facePlayer = true; dealer.faceRange = 30f; dealer.turnSpeed = 600f; dealer.mode = ProcCharacter.Mode.Idle;
        // Also means LateUpdate writes fovTarget every frame through the whole push-in loop.
        fovSnap = true;   // FOV меняется рывком, не плавно
        fovTarget = 32f;
        Focus(DealerHead(), 30f);
        sfx.PlayOneShot(aWhoosh, 0.6f);
        yield return new WaitForSeconds(0.2f);
        // Turning the devil face on also flips the hood parts to their lowered state and makes the
        // cine lights redder.
        SetDevil(true);
        StartCoroutine(FireBurst(DealerHead()));
        dealer.mode = ProcCharacter.Mode.Roar;
        sfx.PlayOneShot(aBoom, 0.9f);
        frameFlash = 1.2f;
        Say("БАРЫГА-ДЬЯВОЛ", "БЕГИ ИЛИ УМРЁШЬ, СУЧКАААА! АХАХАХАХА!", DevilCol, 3.6f, false, true);
        // камера летит вперёд прямо в лицо демона
        var camStart = player.TransformPoint(0f, pc ? pc.eyeHeight : 0.7f, 0f);
        // Distance from the eye point to the dealer's head; pushMax leaves 0.55 of it.
        float dist0 = Vector3.Distance(camStart, DealerHead());
        float pushMax = Mathf.Max(0f, dist0 - 0.55f);
        LensOverride(true);
        // Keeps shake active through the whole push; it is cleared to 0 after the pull-back.
        shakeUntil = Time.time + 10f;
        float tp = 0f;
        while (tp < 1.5f)
        {
            float t = tp / 1.5f;
            // Smootherstep 6t⁵ - 15t⁴ + 10t³: zero speed and acceleration at both ends, and 0.5 at
            // t = 0.5.
            float e = t * t * t * (t * (6f * t - 15f) + 10f); // мягкий вход, мягкий стоп
            camPush = pushMax * e;
            // FOV widens to 104 while barrel distortion grows to -0.5 as the camera pushes in;
            // halfway, e = 0.5 gives FOV 68 and distortion -0.25.
            fovTarget = Mathf.Lerp(32f, 104f, e);
            lens.intensity.value = Mathf.Lerp(0f, -0.5f, e);
            shakeAmp = Mathf.Lerp(0.3f, 1.6f, e);
            // Focus tracks the shrinking distance to the face, never below 0.3.
            focusDist = Mathf.Max(0.3f, dist0 - camPush);
            Focus(DealerHead(), 30f);
            yield return null; tp += Time.deltaTime;
        }
        tp = 0f;
        // 1.6 s hold at the face with distortion and shake pulsing.
        while (tp < 1.6f)
        {
            lens.intensity.value = -0.5f + Mathf.Sin(tp * 14f) * 0.06f;
            shakeAmp = 1.6f + Mathf.Sin(tp * 30f) * 0.5f;
            Focus(DealerHead(), 30f);
            yield return null; tp += Time.deltaTime;
        }
        // The pull-back starts from wherever the push ended.
        float push0 = camPush;
        tp = 0f;
        while (tp < 0.3f)
        {
            float e = Mathf.SmoothStep(0f, 1f, tp / 0.3f);
            camPush = Mathf.Lerp(push0, 0f, e);
            fovTarget = Mathf.Lerp(104f, 72f, e);
            lens.intensity.value = Mathf.Lerp(-0.5f, 0f, e);
            Focus(DealerHead(), 30f);
            yield return null; tp += Time.deltaTime;
        }
        // Distortion off, snapping off and shake cleared together, so nothing from the push
        // carries into the chase.
        camPush = 0f; LensOverride(false); fovSnap = false;
        shakeUntil = 0f; shakeAmp = shakeDefault;
        // AimCamera moved the camera in world space during the push, so its local position is
        // restored to the eye.
        if (cam) cam.localPosition = new Vector3(0, pc ? pc.eyeHeight : 0.7f, 0);
        dealer.turnSpeed = 120f; focusDist = -1f; fovTarget = 72f;
        Say("ГЕРОЙ", "АХ ТЫ ГАД!!", HeroCol, 1.8f);
        // Punch invokes the callback at impact, so the dealer's dodge lines up with the hit.
        yield return Punch(() => dealer.mode = ProcCharacter.Mode.Dodge);
        yield return new WaitForSeconds(0.25f);
        dealer.facePlayer = false;
        dealer.mode = ProcCharacter.Mode.Run;
        // выбивает дверь
        var door = NearestDoor(dealer.transform.position, 8f);
        // If no door lies within 8 m, the dealer skips the run-up and kick.
        var dp = dealer.transform.position;
        if (door)
        {
            // разбег: к двери, а не скачком — и лицом к ней
            var dir = Flat(door.transform.position - dp).normalized;
            // Stops 1.05 m short of the door on the line from the dealer, at his own height, then
            // turns to face it at 7 m/s.
            var stop = door.transform.position - dir * 1.05f; stop.y = dp.y;
            while (Flat(stop - dp).magnitude > 0.05f)
            {
                dp = Vector3.MoveTowards(dp, stop, 7f * Time.deltaTime);
                dealer.transform.position = dp;
                dealer.transform.rotation = Quaternion.Slerp(dealer.transform.rotation,
                    Quaternion.LookRotation(dir), Time.deltaTime * 14f);
                Focus(DealerHead(), 6f);
                yield return null;
            }
            dealer.mode = ProcCharacter.Mode.Kick;
            yield return new WaitForSeconds(0.18f);
            // Marked before Break so that OnBroken does not count this door for the player.
            dealerKicked = door;
            door.Break(dir);
            sfx.PlayOneShot(aPunch, 1f);
            sfx.PlayOneShot(aBoom, 0.5f);
            shakeUntil = Time.time + 0.35f;
            yield return new WaitForSeconds(0.15f);
        }
        // Puts the dealer on his waypoint route from his current position; DealerRun moves him
        // from the next frame.
        StartChase();
        // вернуть обычный обзор, камера снова управляется игроком
        fovTarget = baseFov;
        // A 0.9 s shot following the runner while FOV eases back, then control returns.
        for (float t = 0f; t < 0.9f; t += Time.deltaTime) { Focus(DealerHead(), 6f); yield return null; }
        CineOff();
        // Act 2 on the controller, with fire charge at 5, the value Update treats as full.
        if (pc) { pc.currentAct = 2; pc.fireCharge = 5f; }
        state = State.Chase;
        // Start of the timed run; Finale subtracts it to get runTime.
        chaseStart = Time.time;
        // Only starts if a chase track was assigned or found in Resources.
        if (chaseMusic) { music.clip = chaseMusic; music.loop = true; music.pitch = 1f; music.volume = musicVolume; music.Play(); }
    }

    /// <summary>
    /// Floor ripple: four rings of 40 thin cubes expand from c, each ring starting 0.35 s after the
    /// previous; everything is destroyed after 3.2 s.
    /// </summary>
    IEnumerator NeonWave(Vector3 c)
    {
        if (neonMats == null || neonMats.Length == 0) yield break;
        var rings = new List<Transform[]>();
        var root = new GameObject("NeonWave").transform;
        for (int r = 0; r < 4; r++)
        {
            var ring = new Transform[40];
            for (int i = 0; i < 40; i++)
                ring[i] = Part(root, PrimitiveType.Cube, Vector3.zero, Vector3.one, neonMats[r % neonMats.Length]).transform;
            rings.Add(ring);
        }
        float t = 0f;
        while (t < 3.2f)
        {
            for (int r = 0; r < rings.Count; r++)
            {
                // A ring's own age; before it starts it is kept at a tiny radius and zero width.
                float age = t - r * 0.35f;
                // Radius grows 6.5 per second from 0.4: at age 1 it is 6.9.
                float rad = age <= 0 ? 0.01f : 0.4f + age * 6.5f;
                // Width narrows from 0.5 to 0.12 over 2.5 s; Lerp clamps, so it stays at 0.12
                // after that.
                float a = age <= 0 ? 0f : Mathf.Lerp(0.5f, 0.12f, age / 2.5f);
                for (int i = 0; i < 40; i++)
                {
                    float ang = i * Mathf.PI * 2f / 40f;
                    var tr = rings[r][i];
                    // Segments sit 3 cm above the floor with a 1 cm wave per segment.
                    tr.position = c + new Vector3(Mathf.Cos(ang) * rad, 0.03f + Mathf.Sin(t * 6f + i) * 0.01f, Mathf.Sin(ang) * rad);
                    // Yawing by -ang turns the segment's local z onto the circle's tangent (-sin
                    // ang, cos ang).
                    tr.rotation = Quaternion.Euler(0, -ang * Mathf.Rad2Deg, 0);
                    // Length is the circumference split 40 ways plus 2 cm overlap, so the ring
                    // looks closed: at radius 6.9, about 1.10.
                    tr.localScale = new Vector3(a, 0.02f, Mathf.PI * 2f * rad / 40f + 0.02f);
                }
            }
            yield return null; t += Time.deltaTime;
        }
        Destroy(root.gameObject);
    }

    /// <summary>
    /// Flips the hood back over 0.22 s (up 4 cm, back 18 cm, tilted to -110°), hides the face
    /// piece, then swaps in the lowered hood model.
    /// </summary>
    IEnumerator HoodOff()
    {
        var h = FindIn(dealer.head, "Hood");
        var hf = FindIn(dealer.head, "Hood_Face");
        var p1 = h ? h.localPosition : Vector3.zero;
        for (float t = 0; t < 0.22f; t += Time.deltaTime)
        {
            float k = t / 0.22f;
            if (h) { h.localPosition = p1 + new Vector3(0f, 0.04f * k, -0.18f * k); h.localRotation = Quaternion.Euler(-110f * k, 0, 0); }
            if (hf) hf.gameObject.SetActive(false);
            yield return null;
        }
        if (h) h.gameObject.SetActive(false);
        var hd = FindIn(dealer.transform, "Hood_Down");
        if (hd) hd.gameObject.SetActive(true);
    }

    /// <summary>
    /// Burst of fire and embers at a point: the AtmosphereFX particle system when it exists,
    /// otherwise 26 primitive cubes flung upward.
    /// </summary>
    IEnumerator FireBurst(Vector3 at)
    {
        if (AtmosphereFX.I)
        {
            AtmosphereFX.Burst("fire", at + Vector3.up * 0.35f, 12, 0.18f);
            AtmosphereFX.Burst("embers", at + Vector3.up * 0.2f, 60, 0.35f);
            AtmosphereFX.Flash(at + Vector3.up * 0.6f, new Color(1f, 0.4f, 0.1f), 5f, 6f, 0.3f);
            yield break;
        }
        var mats = new[] { emberMat, liquidMat };
        var parts = new List<(Transform t, Vector3 v)>();
        for (int i = 0; i < 26; i++)
        {
            var pObj = Part(null, PrimitiveType.Cube, Vector3.zero, Vector3.one * Random.Range(0.04f, 0.1f), mats[Random.value < 0.5f ? 0 : 1], Random.insideUnitSphere * 180f);
            pObj.transform.position = at + Random.insideUnitSphere * 0.15f;
            parts.Add((pObj.transform, Random.insideUnitSphere * 1.6f + Vector3.up * Random.Range(1.5f, 3.5f)));
        }
        for (float t = 0; t < 1.1f; t += Time.deltaTime)
        {
            foreach (var p in parts)
            {
                p.t.position += p.v * Time.deltaTime;
                // Scaling by 1 - 1.6·dt each frame shrinks the cubes to roughly e^-1.76, about
                // 17%, by the end of the 1.1 s.
                p.t.localScale *= 1f - 1.6f * Time.deltaTime;
                p.t.Rotate(200f * Time.deltaTime, 90f * Time.deltaTime, 0);
            }
            yield return null;
        }
        foreach (var p in parts) Destroy(p.t.gameObject);
    }

    /// <summary>
    /// Hands the dealer to DealerRun: his current position becomes dealerPos and index -1 means
    /// heading for the first waypoint.
    /// </summary>
    void StartChase()
    {
        if (!dealer) return;
        dealer.facePlayer = false;
        dealer.mode = ProcCharacter.Mode.Run;
        dealerPos = dealer.transform.position;
        dealerIdx = -1; dealerFree = true;
    }

    /// <summary>
    /// Every frame: waypoint tracking and dealer movement, and during the chase zone checks, music
    /// muffling and a warning heartbeat; then decays the screen pulses.
    /// </summary>
    void Update()
    {
        // Tracking runs in every state so playerIdx is current whenever the dealer starts running.
        if (player && wps.Count > 0) TrackPlayer();
        if (dealerFree && dealer) DealerRun();
        if (state == State.Chase)
        {
            // Zones are tested each frame while the player is inside; the Fire keys in OnZone make
            // each line play once.
            foreach (var z in zones)
                if (player && z.b.Contains(player.position)) OnZone(z.name);
            // чем меньше заряд — тем глуше музыка
            float charge = pc ? Mathf.Clamp01(pc.fireCharge / 5f) : 1f;
            // Cutoff follows the square of the normalized charge: charge 2.5 of 5 gives 0.25, so
            // 700 + 0.25 · 21300 = 6025 Hz.
            lowpass.cutoffFrequency = Mathf.Lerp(700f, 22000f, charge * charge);
            if (pc && pc.fireCharge < 2.5f && deadAt < 0f && Time.time > nextBeat)
            {
                heart.PlayOneShot(aBeat, 0.9f);
                // Below half charge the beat speeds up as charge drops: 0.75 s apart near 2.5,
                // 0.38 s at 0.
                nextBeat = Time.time + Mathf.Lerp(0.38f, 0.75f, pc.fireCharge / 2.5f);
            }
        }
        // Decays use unscaled time so pulses still fade during slow motion; bars take 0.4 s to
        // close or open.
        frameFlash = Mathf.MoveTowards(frameFlash, 0f, Time.unscaledDeltaTime * 1.5f);
        bars = Mathf.MoveTowards(bars, (cine || barsOn) ? 1f : 0f, Time.unscaledDeltaTime * 2.5f);
        beatDark = Mathf.MoveTowards(beatDark, 0f, Time.unscaledDeltaTime * 1.4f);
        flashWhite = Mathf.MoveTowards(flashWhite, 0f, Time.unscaledDeltaTime * 1.2f);
    }

    /// <summary>
    /// Camera pass: cine lights, FOV, depth of field and exposure first, then either the manual
    /// finale camera or the cutscene aim or Act1 sway, then footsteps and breath, and random shake
    /// last so it sits on top of everything.
    /// </summary>
    void LateUpdate()
    {
        if (!cam) return;
        UpdateCineLights();
        // Eases FOV by 1 - e^(-4·dt) per frame, about 6.5% at 60 fps, on unscaled time; fovSnap
        // writes fovTarget at once, even outside cutscenes.
        if (camC) camC.fieldOfView = fovSnap ? fovTarget : Mathf.Lerp(camC.fieldOfView, cine ? fovTarget : baseFov, 1f - Mathf.Exp(-4f * Time.unscaledDeltaTime));
        if (cineVol)
        {
            // Focus distance: the explicit value when set, else the distance to the focus point,
            // else 3.
            float fd = focusDist > 0f ? focusDist : (focusOn ? Vector3.Distance(cam.position, focusPoint) : 3f);
            // With fd = 3, the Gaussian range runs from 4.15 to 11.65.
            dof.gaussianStart.value = fd + 0.25f + fd * 0.3f;
            dof.gaussianEnd.value = dof.gaussianStart.value + Mathf.Max(1.5f, fd * 2.5f);
            dof.focusDistance.value = Mathf.Max(0.1f, fd);
            // Aperture opens as focus nears: 1.6 at 0.4 or closer, 5.6 at 8 or farther; fd = 3
            // gives about 2.97.
            dof.aperture.value = Mathf.Lerp(1.6f, 5.6f, Mathf.InverseLerp(0.4f, 8f, fd));
            cineVol.weight = Mathf.MoveTowards(cineVol.weight, cine ? 1f : 0f, Time.unscaledDeltaTime * 3f);
            // чем ближе фокус — тем темнее кадр
            float closeTarget = focusDist > 0f ? Mathf.InverseLerp(1f, 0.45f, focusDist) : 0f;
            // Darkening reaches full strength at focusDist 0.45 and none at 1 or beyond; auto
            // focus (-1) never darkens.
            closeK = Mathf.MoveTowards(closeK, closeTarget, Time.unscaledDeltaTime * 2f);
            // Exposure override is active only while darkening is noticeable, so baseExp applies
            // only together with it.
            cineCol.postExposure.overrideState = closeK > 0.01f;
            float baseExp = dawnNow ? 0.35f : (state == State.Act1 || state == State.Inject) ? 0.55f : 0.5f;
            // With closeK 0.82 during Inject, exposure is 0.55 - 0.74 = -0.19.
            cineCol.postExposure.value = baseExp - 0.9f * closeK;
        }
        if (manualCam)
        {
            // Manual shake fades over its last third of a second and ignores timeScale.
            float s = (Time.unscaledTime < mcShakeUntil ? mcShake * Mathf.Clamp01((mcShakeUntil - Time.unscaledTime) * 3f) : 0f) * ShakeScale;
            cam.position = mcPos;
            // Roll jitter is half the pitch and yaw jitter.
            cam.rotation = mcRot * Quaternion.Euler(Random.Range(-s, s), Random.Range(-s, s), Random.Range(-s, s) * 0.5f);
            return;
        }
        if (cine)
        {
            AimCamera();
        }
        else if (state == State.Act1)
        {
            // голову покачивает
            cam.localRotation *= Quaternion.Euler(0f, Mathf.Sin(Time.time * 0.7f) * 0.8f * ShakeScale,
                Mathf.Sin(Time.time * 0.45f) * 2.2f * ShakeScale);
        }
        // в первом акте — тяжёлые шаги, дальше одышка стихает
        if (state == State.Act1) HeavySteps();
        else if (breath && breath.isPlaying && state != State.Inject)
            breath.volume = Mathf.MoveTowards(breath.volume, 0f, Time.deltaTime * 0.5f);
        // Random per-frame jitter up to ±shakeAmp·ShakeScale degrees, applied after all other
        // camera rotation.
        if (Time.time < shakeUntil)
        {
            float s = shakeAmp * ShakeScale;
            cam.localRotation *= Quaternion.Euler(Random.Range(-s, s), Random.Range(-s, s), Random.Range(-s, s) * 0.5f);
        }
    }

    /// <summary>
    /// Act1 walk: turns horizontal distance walked into stride phase, plays a footstep at each
    /// whole stride, and bobs, sways and tilts the camera with a hard heel strike and occasional
    /// stumbles.
    /// </summary>
    void HeavySteps()
    {
        if (!player || !cam) return;
        // Vertical movement is ignored so only walking, not slopes or falls, drives the steps.
        var d = player.position - lastFeet; d.y = 0; lastFeet = player.position;
        // Capping at 0.5 per frame keeps a teleport or hitch from counting as many strides.
        float distStep = Mathf.Min(d.magnitude, 0.5f); // резкий рывок не в счёт
        float speed = Time.deltaTime > 0 ? distStep / Time.deltaTime : 0f;
        // сглаженный темп: без него рваная скорость дёргает камеру
        walkSmooth = Mathf.Lerp(walkSmooth, Mathf.Clamp01(speed / 1.2f), 1f - Mathf.Exp(-3f * Time.deltaTime));
        // Eases speed normalized at 1.2 m/s into walkSmooth with 1 - e^(-3·dt) per frame, so the
        // bob scales in and out gently.
        float prev = stepPhase;
        // One stride per 1.35 m walked; a footstep fires when the integer part of stepPhase
        // changes.
        stepPhase += distStep / 1.35f;
        if (Mathf.Floor(prev) != Mathf.Floor(stepPhase))
        {
            lastStepSign = -lastStepSign;
            // 5% of steps slip, restarting the stumble at 1 and playing a louder step.
            bool slip = Random.value < 0.05f;
            if (slip) stumble = 1f;
            foley.HeavyStep(slip ? 1f : 0.8f);
        }
        // споткнулся — выровнялся
        stumble = Mathf.MoveTowards(stumble, 0f, Time.deltaTime * 1.1f);
        // Fraction through the current stride, 0 at heel strike.
        float ph = stepPhase - Mathf.Floor(stepPhase);
        // асимметричная кривая: пятка бьёт жёстко, подошва катится
        float up = Mathf.Pow(1f - ph, 3f);
        // up, (1 - phase)³, spikes at heel strike and dies off quickly; bump is a sine over the
        // stride.
        float bump = Mathf.Sin(ph * Mathf.PI);
        float jb = walkSmooth;
        float f = ShakeScale;
        // At heel strike at full pace the head sits 5.5 cm low; mid-stride it is 0.8 cm high. The
        // stumble term dips up to 3.5 cm as stumble decays through 0.5.
        float head = ((-0.055f * up + 0.015f * bump) * jb - 0.07f * stumble * Mathf.Sin(stumble * Mathf.PI)) * f;
        // Sideways sway is a sine over two strides, one side per step, up to 3.5 cm.
        float side = Mathf.Sin(stepPhase * Mathf.PI) * 0.035f * jb * f;
        float eye = pc ? pc.eyeHeight : 0.7f;
        cam.localPosition = new Vector3(side, eye + head, 0);
        // Pitch adds 2.2° at heel strike plus a stumble nod; roll follows the same two-stride
        // sway.
        cam.localRotation *= Quaternion.Euler(
            ((2.2f * up + 5f * stumble * Mathf.Sin(stumble * Mathf.PI)) * jb + 3f * stumble) * f,
            0,
            Mathf.Sin(stepPhase * Mathf.PI) * 2.2f * jb * f);
        // Breath ranges from 0.4 standing to 0.75 at full pace.
        if (breath) breath.volume = Mathf.Lerp(0.4f, 0.75f, jb);
    }

    /// <summary>
    /// Maps zone names to one-shot dialogue; the final zone starts the Finale coroutine.
    /// </summary>
    void OnZone(string zone)
    {
        // Names must match exactly, including the ZoneTrigger_ prefix, because they come from the
        // collider names.
        if (zone == "ZoneTrigger_alley" && Fire("z1"))
            StartCoroutine(Lines(("БАРЫГА", "Быстрее, тормоз! Пульс падает — мотор встаёт! АХАХА!", DealerCol, 3.5f),
                                 ("ГЕРОЙ", "Стоять!! Я тебя всё равно достану!!", HeroCol, 3.5f)));
        else if (zone == "ZoneTrigger_club" && Fire("z2"))
            Say("БАРЫГА", "Танцуй, танцуй! Остановишься — сдохнешь на танцполе!", DealerCol, 4f, true);
        else if (zone == "ZoneTrigger_metro" && Fire("z3"))
            StartCoroutine(Lines(("БАРЫГА", "Ещё чуть-чуть, братанчик! Сердечко уже стучит в пятках, да?!", DealerCol, 3.5f),
                                 ("ГЕРОЙ", "Не сдохну!! Не дождёшься!!", HeroCol, 3f)));
        else if (zone == "ZoneTrigger_final" && Fire("final"))
            StartCoroutine(Finale());
    }

    /// <summary>
    /// Shows each line for its duration before the next, always in the top subtitle slot.
    /// </summary>
    IEnumerator Lines(params (string who, string text, Color col, float dur)[] lines)
    {
        foreach (var l in lines) { Say(l.who, l.text, l.col, l.dur, true); yield return new WaitForSeconds(l.dur); }
    }

    /// <summary>
    /// Nearest waypoint search in a window from two behind to seven ahead of the current index, so
    /// the index moves forward along the route and never jumps to a distant part that passes close
    /// by.
    /// </summary>
    void TrackPlayer()
    {
        int best = playerIdx; float bd = float.MaxValue;
        // With playerIdx 10 the loop checks waypoints 8 to 17, clipped to the list.
        for (int i = Mathf.Max(0, playerIdx - 2); i < Mathf.Min(wps.Count, playerIdx + 8); i++)
        {
            float d = (wps[i] - player.position).sqrMagnitude;
            if (d < bd) { bd = d; best = i; }
        }
        playerIdx = best;
    }

    /// <summary>
    /// Moves the dealer one step along the waypoints toward a target index ahead of the player,
    /// kicking a nearby door on his first leg, and has him taunt once he is far enough ahead.
    /// </summary>
    void DealerRun()
    {
        // During the chase he never reaches the last waypoint; only the finale lets him use it.
        int max = state == State.Finale ? wps.Count - 1 : wps.Count - 2;
        // Example: 20 waypoints, player at 5, lead 3: target 8; within 4 m it becomes 10; the cap
        // is 18.
        int target = Mathf.Min(playerIdx + dealerLead, max);
        // герой наступает на пятки — барыга уходит дальше
        if (player && Flat(player.position - dealerPos).magnitude < 4f) target = Mathf.Min(target + 2, max);
        // Only moves while short of the target; otherwise he stands and taunts.
        if (dealerIdx < target)
        {
            // Heads one unit below the next waypoint; past the end of the list he holds position.
            var p = dealerIdx + 1 < wps.Count ? wps[dealerIdx + 1] + Vector3.down : dealerPos;
            // дверь на пути — барыга её вышибает
            if (dealerIdx == -1)
            {
                // On the first leg only, a door within 1.4 m horizontally is broken in the
                // direction of travel.
                var dh = NearestDoor(dealerPos, 5f);
                if (dh && Flat(dh.transform.position - dealerPos).magnitude < 1.4f)
                {
                    dealerKicked = dh;
                    dh.Break(Flat(p - dealerPos));
                }
            }
            var dir = p - dealerPos;
            float step = dealerSpeed * Time.deltaTime;
            // Steps of dealerSpeed·dt; when the waypoint is within one step he snaps onto it and
            // counts it reached.
            if (dir.magnitude <= step) { dealerPos = p; dealerIdx++; }
            else dealerPos += dir.normalized * step;
            dealer.mode = ProcCharacter.Mode.Run;
            dealer.facePlayer = false;
            var face = Flat(dir);
            if (face.sqrMagnitude > 0.001f)
                dealer.transform.rotation = Quaternion.Slerp(dealer.transform.rotation,
                    Quaternion.LookRotation(face), Time.deltaTime * 12f);
        }
        else if (state != State.Finale)
        {
            // Taunting is skipped in the finale, where Finale drives his pose.
            dealer.mode = ProcCharacter.Mode.Taunt;
            dealer.facePlayer = true; dealer.faceRange = 60f;
        }
        // The transform always follows dealerPos, even while he stands.
        dealer.transform.position = dealerPos;
        if (foley) foley.DealerStep(dealerPos, dealer.mode == ProcCharacter.Mode.Run);
    }

    /// <summary>
    /// Closest door within radius r, or null; scans every Breakable in the scene on each call.
    /// </summary>
    Breakable NearestDoor(Vector3 p, float r)
    {
        Breakable best = null; float bd = r;
        foreach (var b in Object.FindObjectsByType<Breakable>())
        {
            if (!b.isDoor) continue;
            float d = Vector3.Distance(b.transform.position, p);
            if (d < bd) { bd = d; best = b; }
        }
        return best;
    }

    // ---------- финал ----------

    // ручная камера финала
    float mcShake, mcShakeUntil;
    /// <summary>
    /// Starts a manual-camera shake, replacing any running one.
    /// </summary>
    void McShake(float amp, float dur) { mcShake = amp; mcShakeUntil = Time.unscaledTime + dur; }
    /// <summary>
    /// Moves the manual camera to toPos over dur unscaled seconds while easing from the start
    /// rotation to a look at look(), plus a roll; look is re-evaluated each frame so a moving
    /// target stays framed.
    /// </summary>
    IEnumerator McMove(Vector3 toPos, System.Func<Vector3> look, float dur, float roll = 0f)
    {
        var p0 = mcPos; var r0 = mcRot;
        for (float t = 0; t < dur; t += Time.unscaledDeltaTime)
        {
            float k = Mathf.SmoothStep(0, 1, t / dur);
            mcPos = Vector3.Lerp(p0, toPos, k);
            var r1 = Quaternion.LookRotation(look() - mcPos) * Quaternion.Euler(0f, 0f, roll);
            mcRot = Quaternion.Slerp(r0, r1, k);
            yield return null;
        }
        mcPos = toPos;
        // The end pose is set exactly because the loop stops just short of k = 1.
        mcRot = Quaternion.LookRotation(look() - mcPos) * Quaternion.Euler(0f, 0f, roll);
    }
    /// <summary>
    /// Point just above the dealer's spine bone; without a spine, the head point.
    /// </summary>
    Vector3 DealerChest()
    {
        if (!dealer || !dealer.spine) return DealerHead();
        return dealer.spine.position + Vector3.up * 0.08f;
    }

    IEnumerator Finale()
    {
        // Finale: the dealer runs to a pipe, trips and falls, the camera leaves the player and
        // cuts through slow-motion, a punch, a hit-stop, the search for an injector and the shot,
        // then a black cut to dawn on a bench and a pull-back to credits.
        state = State.Finale;
        runTime = Time.time - chaseStart;
        // Uses the last two waypoints, so the route needs at least two; dir is the direction of
        // the final segment.
        int last = wps.Count - 1;
        var dir = Flat(wps[last] - wps[last - 1]).normalized;
        var fallPt = GameObject.Find("Finale_DealerFallPoint");
        var pipe = GameObject.Find("Finale_TripPipe");
        // Named markers are optional; without them the fall lands 10 m back from the last waypoint
        // and the trip point 1.6 m before the fall.
        var fallAt = fallPt ? fallPt.transform.position : wps[last] + Vector3.down - dir * 10f;
        // Floor is found from 0.5 above so the dealer lies on the ground.
        fallAt.y = FloorY(fallAt + Vector3.up * 0.5f); // на пол
        // Trip point sits 0.7 before the pipe, at floor height.
        var tripAt = pipe ? pipe.transform.position - dir * 0.7f : fallAt - dir * 1.6f; // перед трубой
        tripAt.y = fallAt.y;
        // разбег: дилер набирает ход — и спотыкается о трубу
        if (dealer)
        {
            // Stops the regular waypoint movement so this loop alone moves him.
            dealerFree = false;
            dealerPos = dealer.transform.position;
            dealer.mode = ProcCharacter.Mode.Run;
            dealer.facePlayer = false;
            // Horizontal run at dealerSpeed and vertical settling at 6 per second; the player's
            // charge is held at 5 throughout.
            while (Flat(tripAt - dealerPos).magnitude > 0.15f)
            {
                var to = Flat(tripAt - dealerPos);
                dealerPos = Vector3.MoveTowards(dealerPos, new Vector3(tripAt.x, dealerPos.y, tripAt.z), dealerSpeed * Time.deltaTime);
                dealerPos.y = Mathf.MoveTowards(dealerPos.y, tripAt.y, 6f * Time.deltaTime);
                dealer.transform.position = dealerPos;
                if (to.sqrMagnitude > 0.001f)
                    dealer.transform.rotation = Quaternion.Slerp(dealer.transform.rotation,
                        Quaternion.LookRotation(to), Time.deltaTime * 12f);
                if (pc) pc.fireCharge = 5f;
                yield return null;
            }
            // Yielded, so the wait for the player begins only after he lands.
            yield return DealerTrip(fallAt, dir);
        }
        // ждём, пока герой добежит до упавшего
        float tw = Time.time;
        // Waits until the player is within 9 m of the fallen dealer, or 25 s pass.
        while (dealer && player && Flat(player.position - dealer.transform.position).magnitude > 9f
            && Time.time - tw < 25f)
        {
            if (pc) pc.fireCharge = 5f;
            yield return null;
        }
        CineOn();
        if (pc) pc.enabled = false;
        // From here on LateUpdate places the camera from mcPos and mcRot in world space.
        manualCam = true;
        // The manual camera starts from the camera's current pose, so there is no visible cut.
        mcPos = cam.position;
        mcRot = cam.rotation;
        // камера уходит в мир: дальше — ручные монтажные планы
        cam.SetParent(null, true);
        // Any first-person parts left over are removed before the new shots.
        if (fpRoot) { Destroy(fpRoot.gameObject); fpRoot = null; }
        focusDist = -1f;
        Vector3 start = mcPos;
        // Horizontal axis across the dealer's fall line, flipped toward the camera's side so all
        // shots stay on the side the player came from.
        var side = Vector3.Cross(Vector3.up, dir).normalized;
        if (Vector3.Dot(start - DealerChest(), side) < 0f) side = -side;
        // над лежачим дилером
        var stand = DealerChest() + side * 1f - dir * 0.15f; stand.y = DealerChest().y + 1f;
        // Aim a few centimetres below the head point.
        System.Func<Vector3> lookFace = () => DealerHead() + Vector3.down * 0.05f;
        fovTarget = 100f;
        sfx.PlayOneShot(aWhoosh, 0.8f);
        // короткий шаг навстречу
        for (float t = 0; t < 0.35f; t += Time.unscaledDeltaTime)
        {
            // The first 0.35 s covers 40% of the way to the stand point with a quick bob.
            float k = 0.4f * (t / 0.35f);
            mcPos = Vector3.Lerp(start, stand, k) + Vector3.up * Mathf.Sin(t * 26f) * 0.04f;
            mcRot = Quaternion.Slerp(mcRot, Quaternion.LookRotation(lookFace() - mcPos), 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime));
            yield return null;
        }
        // мир и звук замедляются, сердце в замедлении низкое и тяжёлое
        Time.timeScale = 0.12f; Time.fixedDeltaTime = 0.0024f;
        // fixedDeltaTime 0.02 · 0.12 = 0.0024 keeps the number of physics steps per real second
        // the same as at full speed.
        Shader.SetGlobalFloat("_BR_Invert", 1f);
        // Music drops to 0.45 pitch and is filtered at 900 Hz while time is slowed.
        if (music.isPlaying) { music.pitch = 0.45f; lowpass.cutoffFrequency = 900f; }
        dealer.mode = ProcCharacter.Mode.Fallen;
        Say("БАРЫГА", "НЕ НАДО, БРАТАН, Я НЕ ЗНАЛ, ОНА САМА ТАКАЯ—", DealerCol, 1.7f, false, true);
        float nb = 0f;
        bool said = false;
        // Loops on unscaled time, so the 1.9 s beat lasts 1.9 real seconds despite time scale
        // 0.12; the camera covers 40%→90% of the approach.
        for (float t = 0f; t < 1.9f; t += Time.unscaledDeltaTime)
        {
            float k = t / 1.9f;
            mcPos = Vector3.Lerp(start, stand, 0.4f + 0.5f * k) + Vector3.up * Mathf.Sin(t * 3f) * 0.02f;
            mcRot = Quaternion.Slerp(mcRot, Quaternion.LookRotation(lookFace() - mcPos) * Quaternion.Euler(0, 0, Mathf.Sin(t * 1.3f) * 4f),
                1f - Mathf.Exp(-6f * Time.unscaledDeltaTime));
            // FOV narrows from 95 to 58 and focus locks on the face.
            fovTarget = Mathf.Lerp(95f, 58f, Mathf.SmoothStep(0f, 1f, k));
            focusDist = Vector3.Distance(mcPos, lookFace());
            if (t >= nb)
            {
                // Low-pitched heartbeat every 0.75 real seconds with a stronger darkening pulse.
                heart.pitch = 0.55f; heart.PlayOneShot(aBeat, 1f);
                beatDark = 0.45f;
                nb = t + 0.75f;
            }
            // The shout comes after 1 s, once, with a hand-held shake.
            if (!said && t > 1f) { said = true; Say("ГЕРОЙ", "ПОЛУЧАЙ!!", HeroCol, 1.3f, false, true); McShake(1.2f, 0.9f); }
            yield return null;
        }
        heart.pitch = 1f;
        // Normal time and audio are restored before the lunge.
        Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
        Shader.SetGlobalFloat("_BR_Invert", 0f);
        if (music.isPlaying) { music.pitch = 1f; lowpass.cutoffFrequency = 22000f; }
        // один стремительный выпад: тот же план, ближе
        fovSnap = true;
        fovTarget = 108f;
        Vector3 lungeFrom = mcPos;
        Vector3 lungeTo = DealerHead() + side * 0.5f + Vector3.up * 0.5f;
        bool hit = false;
        // Punch runs in parallel at full time scale and sets hit at impact, about 0.27 s in.
        StartCoroutine(Punch(() => hit = true));
        // The lunge lasts 0.3 s or ends early on impact; the line after it waits for impact if the
        // lunge finishes first.
        for (float t = 0; t < 0.3f && !hit; t += Time.unscaledDeltaTime)
        {
            mcPos = Vector3.Lerp(lungeFrom, lungeTo, Mathf.SmoothStep(0f, 1f, t / 0.3f));
            mcRot = Quaternion.Slerp(mcRot, Quaternion.LookRotation(lookFace() - mcPos) * Quaternion.Euler(0, 0, -8),
                1f - Mathf.Exp(-14f * Time.unscaledDeltaTime));
            fovTarget = Mathf.Lerp(108f, 75f, t / 0.3f);
            yield return null;
        }
        while (!hit) yield return null;
        // БАХ-кадр: стоп-кадр, встряска, летят искры
        Time.timeScale = 0.02f;
        // Hit-stop at time scale 0.02; the 0.11 s wait below is realtime, since a scaled wait
        // would last 50 times longer, 5.5 s.
        flashWhite = 1f; sfx.PlayOneShot(aBoom, 1f); sfx.PlayOneShot(aPunch, 1f);
        McShake(4f, 0.45f);
        Vector3 imp = DealerHead();
        AtmosphereFX.Burst("sparks", imp, 60, 0.15f);
        AtmosphereFX.Burst("embers", imp, 50, 0.3f);
        AtmosphereFX.Burst("dust", imp + Vector3.down * 0.3f, 14, 0.5f);
        AtmosphereFX.Flash(imp + Vector3.up * 0.3f, new Color(1f, 0.7f, 0.45f), 18f, 6f, 0.4f);
        yield return new WaitForSecondsRealtime(0.11f);
        Time.timeScale = 1f;
        fovSnap = false;
        fovTarget = 72f;
        if (dealer)
        {
            dealer.mode = ProcCharacter.Mode.KO;
            // Knocked 0.25 further along the fall direction.
            dealer.transform.position += dir * 0.25f;
        }
        yield return new WaitForSecondsRealtime(0.8f);
        // Heavy breathing returns; restarted if an earlier fade stopped it.
        breath.volume = 0.85f; if (!breath.isPlaying) breath.Play();
        // герой на коленях рядом с дилером
        Vector3 kneel = DealerChest() + side * 0.45f + Vector3.up * 0.62f;
        // The kneeling pose sits 0.45 to the side and 0.62 above the chest, reached in 1 s with a
        // 6° roll.
        fovTarget = 64f;
        yield return McMove(kneel, () => DealerChest() - side * 0.05f, 1f, 6f);
        focusDist = Vector3.Distance(mcPos, DealerChest());
        // Built under a new first-person root on the camera; the injector stays hidden until the
        // search ends.
        var arm = BuildInjector();
        var inj = arm.Find("Injector");
        if (inj) inj.gameObject.SetActive(false);
        // рука тянется к груди дилера и шарит по карманам
        var chest = DealerChest() + Vector3.up * 0.1f;
        // The arm's parent is fpRoot with identity local pose under the camera, so camera-local
        // coordinates are the arm's coordinates.
        var cp = cam.InverseTransformPoint(chest);
        // Nest point 12 cm nearer the camera than the chest point.
        var nest = cp - new Vector3(0, 0, 0.12f);
        yield return Move(arm, new Vector3(0.28f, -0.55f, 0.15f), nest + new Vector3(0.04f, 0.02f, -0.1f),
            Quaternion.Euler(30, -20, 0), Quaternion.Euler(50, -10, 15), 0.55f, true);
        // Five 0.13 s random rummaging moves around the nest, each with a rustle.
        for (int k = 0; k < 5; k++)
        {
            sfx.PlayOneShot(aRustle, Random.Range(0.4f, 0.6f));
            var prp = nest + new Vector3(Random.Range(-0.04f, 0.04f), Random.Range(-0.03f, 0.01f), Random.Range(-0.02f, 0.03f));
            yield return Move(arm, arm.localPosition, prp, arm.localRotation,
                Quaternion.Euler(Random.Range(40, 60), Random.Range(-20, 0), Random.Range(5, 25)), 0.13f, true);
        }
        yield return new WaitForSeconds(0.35f);
        if (inj) inj.gameObject.SetActive(true);
        sfx.PlayOneShot(aClick, 0.8f);
        // нашёл инъектор — разглядывает
        var inspectLook = kneel + Vector3.up * 0.15f - side * 1.2f + Vector3.down * 0.45f;
        // The camera tilt runs in parallel while the arm lifts the injector to the face.
        StartCoroutine(McMove(kneel + Vector3.up * 0.15f, () => inspectLook, 0.6f));
        yield return Move(arm, arm.localPosition, new Vector3(0.1f, -0.16f, 0.36f),
            arm.localRotation, Quaternion.Euler(-10, -55, -10), 0.6f, true);
        focusDist = 0.4f; fovTarget = 58f;
        // 0.9 s turning the injector at 25° per second with a slight nod and tremble.
        for (float t = 0; t < 0.9f; t += Time.deltaTime)
        {
            arm.localRotation = Quaternion.Euler(-10 + Mathf.Sin(t * 4f) * 4f, -55 + t * 25f, -10);
            arm.localPosition = new Vector3(0.1f, -0.16f, 0.36f) + Random.insideUnitSphere * 0.003f;
            yield return null;
        }
        yield return Move(arm, arm.localPosition, new Vector3(0.24f, -0.06f, 0.3f),
            arm.localRotation, Quaternion.Euler(-30, -120, -20), 0.22f, true);
        // Final 0.08 s snap, untrembled, to the left side of the view, timed with click, prick and
        // hiss.
        var noz = new Vector3(-0.14f, -0.2f, 0.02f);
        yield return Move(arm, arm.localPosition, noz,
            arm.localRotation, Quaternion.Euler(-60, -150, -30), 0.08f, false);
        sfx.PlayOneShot(aClick, 0.9f);
        sfx.PlayOneShot(aPrick, 0.9f);
        sfx.PlayOneShot(aHiss, 1f);
        AtmosphereFX.Burst("steam", cam.position + cam.forward * 0.25f - cam.right * 0.15f + Vector3.down * 0.15f, 12, 0.05f);
        flashWhite = 0.45f;
        McShake(3f, 0.5f);
        // Jolt added to the manual rotation; the next McMove or script write replaces it.
        mcRot *= Quaternion.Euler(-6f, 8f, 14f); // укол — голову ведёт вбок
        heart.PlayOneShot(aBoom, 1f);
        focusDist = -1f;
        fovTarget = 90f;
        yield return new WaitForSeconds(0.55f);
        // руку — вниз из кадра
        yield return Move(arm, arm.localPosition, new Vector3(0.1f, -0.7f, 0.1f),
            arm.localRotation, Quaternion.Euler(40, -100, 0), 0.4f, false);
        // A playing track winds down with a pitch drop; otherwise the tape sound stands in. The
        // finale track starts 1.3 s later either way.
        if (music.isPlaying) StartCoroutine(TapeStopMusic()); else sfx.PlayOneShot(aTape, 1f);
        StartCoroutine(FinaleMusic());
        sfx.PlayOneShot(aTape, 0.6f);
        showFrame = false; frameFlash = 0f;
        barsOn = false;
        // Trip effects, the HUD frame and the letterbox hold are switched off together.
        DrugTripFX.tripScale = 0f;
        GameUI.CrtOff();
        yield return new WaitForSecondsRealtime(0.55f);
        // The screen goes black instantly, and everything from here to the fade-in happens unseen.
        fadeBlack = 1f;
        // руку убираем только в темноте
        if (fpRoot) { Destroy(fpRoot.gameObject); fpRoot = null; }
        // Volumes switch to the dawn grade while the screen is black.
        breath.volume = 0f;
        if (tripVolume) tripVolume.weight = 0f;
        if (lomkaVolume) lomkaVolume.weight = 0f;
        if (dawnVolume) dawnVolume.weight = 1f;
        Dawn();
        foley.Dawn();
        sfx.PlayOneShot(aRing, 0.8f);
        // Wind loop fades in to 0.8 over 1.8 real seconds.
        var wind = gameObject.AddComponent<AudioSource>();
        wind.clip = aWind; wind.loop = true; wind.volume = 0f; wind.Play();
        for (float t = 0; t < 1.8f; t += Time.unscaledDeltaTime) { wind.volume = 0.8f * t / 1.8f; yield return null; }
        // на скамье: герой с вейпом смотрит на утреннее солнце
        var seatPt = GameObject.Find("Finale_HeroSeat");
        // Without the seat marker the bench point is derived from the last waypoint and the route
        // direction.
        var seat = seatPt ? seatPt.transform.position : wps[last] + Vector3.down * 1f + dir * 1.2f + Vector3.up * 1.1f;
        var body = BuildSitBody(seat, dir);
        // Eye point 0.8 above the seat and 8 cm back along the route direction.
        var eye = seat + Vector3.up * 0.8f - dir * 0.08f;
        mcPos = eye;
        var lookOut = Quaternion.LookRotation(dir);
        // Starts looking 42° down at the seated body.
        mcRot = lookOut * Quaternion.Euler(42f, 0f, 0f);
        // cine is set directly here; CineOff is not called again.
        cine = true;
        fovSnap = true;
        fovTarget = 72f;
        // Bars start fully closed this time, not easing in.
        bars = 1f; barsOn = true; // чёрные полосы — киношный финал
        StartCoroutine(Fade(1f, 0f, 2.2f));
        StartCoroutine(Vapor(body, eye, dir));
        focusDist = 0.9f;
        bool spoke = false, flock = false;
        for (float t = 0f; t < 9f; t += Time.deltaTime)
        {
            // Gaze rises from 42° down to 3° up between 1.2 s and 6.7 s.
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 1.2f) / 5.5f)); // взгляд поднимается к горизонту
            float bre = Mathf.Sin(t * 1.85f);
            mcPos = eye + Vector3.up * bre * 0.008f;
            mcRot = lookOut * Quaternion.Euler(Mathf.Lerp(42f, -3f, k) + bre * 0.4f,
                Mathf.Sin(t * 0.21f) * 2f, Mathf.Sin(t * 0.17f) * 0.8f);
            // Focus goes from 0.9 to 60 with k², so it stays near longer before shifting to the
            // horizon.
            focusDist = Mathf.Lerp(0.9f, 60f, k * k);
            // The seated hands tremble slightly; the sign of their x position picks the same yaw
            // BuildSitBody gave them.
            foreach (Transform sa in body) if (sa.name == "SitArm")
                sa.localRotation = Quaternion.Euler(24f + Mathf.Sin(t * 37f + sa.localPosition.x * 40f) * 0.6f,
                    sa.localPosition.x < 0f ? 14f : -14f, Mathf.Sin(t * 29f) * 0.5f);
            if (!spoke && t > 5.2f) { spoke = true; Say("ГЕРОЙ", "Фух... Отпустило...", HeroCol, 4.2f); }
            // At 2.6 s a flock crosses 28 ahead and 4 up, flying along the axis across the route.
            if (!flock && t > 2.6f)
            {
                flock = true;
                var cl = seat + dir * 28f + Vector3.up * 4f;
                var ac = Vector3.Cross(Vector3.up, dir).normalized;
                StartCoroutine(Birds(cl, ac, 8f));
            }
            yield return null;
        }
        // последний план: камера отъезжает от скамьи, затемнение и титры
        yield return Fade(0f, 1f, 0.5f);
        // The seated body is swapped for the scene hero while the screen is black.
        Destroy(body.gameObject);
        if (heroFinal) heroFinal.SetActive(true);
        // Horizontal direction from the bench to the last waypoint with its component along the
        // route removed, which leaves the axis across the route; near zero it falls back to side.
        var toRoad = Vector3.ProjectOnPlane(wps[last] - seat, Vector3.up);
        toRoad -= Vector3.Project(toRoad, dir);
        var across = toRoad.sqrMagnitude > 0.01f ? toRoad.normalized : side;
        // Camera slides from 3.6 to 6.8 away from the road side and rises from 0.35 to 1.9 over
        // 7.5 s, framing a point beside the bench.
        var w0 = seat - across * 3.6f - dir * 0.35f + Vector3.up * 0.35f;
        var w1 = seat - across * 6.8f - dir * 0.6f + Vector3.up * 1.9f;
        var aim = seat + across * 1.6f + dir * 0.9f + Vector3.up * 0.25f;
        fovTarget = 50f;
        focusDist = -1f;
        // AimCamera is not run under the manual camera, but auto depth of field measures to
        // focusPoint while focusDist is -1.
        focusOn = true;
        focusPoint = seat;
        StartCoroutine(Fade(1f, 0f, 1.2f));
        StartCoroutine(Birds(seat + dir * 22f + Vector3.up * 6f, across, 7f));
        bool outFade = false;
        for (float t = 0f; t < 7.5f; t += Time.deltaTime)
        {
            float w = Mathf.SmoothStep(0f, 1f, t / 7.5f);
            mcPos = Vector3.Lerp(w0, w1, w);
            mcRot = Quaternion.LookRotation(aim - mcPos);
            // The closing fade starts at 4.6 s and lasts 2.5 s, reaching black near 7.1 s.
            if (t > 4.6f && !outFade) { outFade = true; StartCoroutine(Fade(0f, 1f, 2.5f)); }
            yield return null;
        }
        while (fadeBlack < 0.99f) yield return null;
        state = State.End;
        showCredits = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Dealer's fall: a 0.5 s arc with a 0.5 peak onto the landing point while turning to face back
    /// along the route, then dust, a fire burst and the devil face flying away.
    /// </summary>
    IEnumerator DealerTrip(Vector3 land, Vector3 dir)
    {
        var p0 = dealer.transform.position;
        var r0 = dealer.transform.rotation;
        var r1 = Quaternion.LookRotation(-dir);
        dealer.mode = ProcCharacter.Mode.Recoil;
        sfx.PlayOneShot(aPipe, 0.9f);
        // спотыкается и летит вперёд, падая на спину
        for (float t = 0; t < 0.5f; t += Time.deltaTime)
        {
            float k = t / 0.5f;
            dealer.transform.position = Vector3.Lerp(p0, land, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.5f;
            dealer.transform.rotation = Quaternion.Slerp(r0, r1, Mathf.SmoothStep(0, 1, k));
            // Fallen pose takes over past 55% of the arc.
            if (k > 0.55f) dealer.mode = ProcCharacter.Mode.Fallen;
            yield return null;
        }
        dealer.transform.position = land;
        dealer.transform.rotation = r1;
        dealer.mode = ProcCharacter.Mode.Fallen;
        sfx.PlayOneShot(aBodyFall, 1f);
        AtmosphereFX.Burst("dust", land + Vector3.up * 0.3f, 24, 0.7f);
        shakeUntil = Time.time + 0.2f;
        var devilFace = dealer.head ? dealer.head.Find("DevilFace") : null;
        StartCoroutine(FireBurst(DealerHead()));
        // FlyOff unparents the face before SetDevil runs, so SetDevil no longer finds it among the
        // head's children and it stays visible while flying.
        if (devilFace && devilFace.gameObject.activeSelf) StartCoroutine(FlyOff(devilFace, -dir));
        SetDevil(false);
        sfx.PlayOneShot(aWhoosh, 0.8f);
    }

    /// <summary>
    /// Throws a detached object up and away under 9.8 gravity with random spin and destroys it
    /// after 1.4 s.
    /// </summary>
    IEnumerator FlyOff(Transform t, Vector3 away)
    {
        t.SetParent(null, true);
        Vector3 v = Vector3.up * 4.5f + away * 1.6f + Random.insideUnitSphere * 0.8f;
        Vector3 spin = new(Random.Range(-500f, 500f), Random.Range(-300f, 300f), Random.Range(-500f, 500f));
        var s0 = t.localScale;
        for (float k = 0; k < 1.4f; k += Time.deltaTime)
        {
            v += Vector3.down * 9.8f * Time.deltaTime;
            t.position += v * Time.deltaTime;
            t.Rotate(spin * Time.deltaTime, Space.World);
            // Full size until 0.4 s, then shrinks linearly to zero at 1.4 s.
            t.localScale = s0 * Mathf.Clamp01((1.4f - k));
            yield return null;
        }
        Destroy(t.gameObject);
    }

    IEnumerator Birds(Vector3 center, Vector3 across, float dur)
    {
        // стая птиц пролетает вдоль across
        var root = new GameObject("FX_Birds").transform;
        // Per bird: body, wing pivots, formation offset, flap phase and flap frequency.
        var flock = new List<(Transform self, Transform wl, Transform wr, Vector3 offset, float ph, float fq)>();
        var mat = darkMat;
        // Nine birds, each a body and head cube with two wings on their own pivots.
        int n = 9;
        for (int i = 0; i < n; i++)
        {
            var b = new GameObject("Bird").transform;
            b.SetParent(root, false);
            b.localScale = Vector3.one * 1.7f;
            Part(b, PrimitiveType.Cube, Vector3.zero, new Vector3(0.1f, 0.08f, 0.3f), mat);
            Part(b, PrimitiveType.Cube, new Vector3(0f, 0.02f, 0.18f), new Vector3(0.06f, 0.06f, 0.08f), mat);
            var wl = new GameObject("WingL").transform; wl.SetParent(b, false);
            Part(wl, PrimitiveType.Cube, new Vector3(-0.22f, 0, 0f), new Vector3(0.44f, 0.015f, 0.16f), mat);
            var wr = new GameObject("WingR").transform; wr.SetParent(b, false);
            Part(wr, PrimitiveType.Cube, new Vector3(0.22f, 0, 0f), new Vector3(0.44f, 0.015f, 0.16f), mat);
            var off = new Vector3(Random.Range(-3f, 3f), Random.Range(-1.5f, 1.5f), Random.Range(-4f, 4f));
            flock.Add((b, wl, wr, off, Random.value * 10f, Random.Range(9f, 13f)));
        }
        // The flock center travels 76 units along across, from 38 before center to 38 past it,
        // over dur.
        var a = center - across * 38f;
        var z = center + across * 38f;
        var face = Quaternion.LookRotation(across);
        for (float t = 0f; t < dur; t += Time.deltaTime)
        {
            var c = Vector3.Lerp(a, z, t / dur);
            foreach (var bd in flock)
            {
                if (!bd.self) continue;
                // Offsets rotate into the flight direction so the formation keeps its shape.
                var o = face * bd.offset;
                bd.self.position = c + o + Vector3.up * Mathf.Sin(t * 1.3f + bd.ph) * 0.4f;
                bd.self.rotation = face * Quaternion.Euler(Mathf.Sin(t * 2f + bd.ph) * 4f, 0f, Mathf.Sin(t * 1.1f + bd.ph) * 8f);
                float f = Mathf.Sin(t * bd.fq + bd.ph);
                // When the slow sine passes 0.6 the wings hold at 6° in a glide; otherwise they
                // flap ±38°.
                float fold = Mathf.Sin(t * 0.7f + bd.ph) > 0.6f ? 6f : f * 38f; // то парит, то машет
                bd.wl.localRotation = Quaternion.Euler(0f, 0f, fold);
                bd.wr.localRotation = Quaternion.Euler(0f, 0f, -fold);
            }
            yield return null;
        }
        Destroy(root.gameObject);
    }

    /// <summary>
    /// Builds the seated hero's legs, boots and two resting hands at the bench, facing dir; the
    /// hands are named SitArm for the finale loop.
    /// </summary>
    Transform BuildSitBody(Vector3 seat, Vector3 dir)
    {
        var body = new GameObject("FP_SitBody").transform;
        body.SetPositionAndRotation(seat, Quaternion.LookRotation(dir));
        var pants = jeansMat ? jeansMat : darkMat;
        var boot = shoeMat ? shoeMat : darkMat;
        for (int s = -1; s <= 1; s += 2)
        {
            float lat = s * 0.11f;
            // бедро вперёд, колено, голень вниз
            Part(body, PrimitiveType.Cube, new Vector3(lat, 0.08f, 0.2f), new Vector3(0.15f, 0.15f, 0.5f), pants);
            Part(body, PrimitiveType.Cube, new Vector3(lat, 0.09f, 0.45f), new Vector3(0.155f, 0.16f, 0.12f), pants);
            var sh = new GameObject("Shin").transform; sh.SetParent(body, false);
            sh.localPosition = new Vector3(lat, 0.08f, 0.46f);
            sh.localRotation = Quaternion.Euler(s < 0 ? 10f : -6f, s * 3f, 0);
            Part(sh, PrimitiveType.Cube, new Vector3(0, -0.26f, 0), new Vector3(0.135f, 0.52f, 0.135f), pants);
            // ботинок, подошва, шнуровка
            Part(sh, PrimitiveType.Cube, new Vector3(0, -0.55f, 0.06f), new Vector3(0.12f, 0.11f, 0.29f), boot);
            Part(sh, PrimitiveType.Cube, new Vector3(0, -0.61f, 0.06f), new Vector3(0.125f, 0.03f, 0.3f), darkMat);
            Part(sh, PrimitiveType.Cube, new Vector3(0, -0.5f, 0.13f), new Vector3(0.07f, 0.012f, 0.1f), darkMat);
        }
        // руки
        for (int s = -1; s <= 1; s += 2)
        {
            var arm = new GameObject("SitArm").transform;
            arm.SetParent(body, false);
            arm.localPosition = new Vector3(s * 0.14f, 0.24f, 0.27f);
            arm.localRotation = Quaternion.Euler(24f, s < 0 ? 14f : -14f, 0);
            // BuildHand makes a right hand; mirroring x turns this copy into the left one.
            if (s < 0) arm.localScale = new Vector3(-1, 1, 1);
            BuildHand(arm, "rest");
        }
        return body;
    }

    /// <summary>
    /// Every 3.4 s while the seated body exists in the finale, a small vapor puff appears in front
    /// of the mouth: AtmosphereFX steam if present, otherwise nine cubes drifting outward.
    /// </summary>
    IEnumerator Vapor(Transform body, Vector3 mouth, Vector3 dir)
    {
        var mat = vaporMat ? vaporMat : glassMat;
        while (body && state == State.Finale)
        {
            yield return new WaitForSeconds(3.4f);
            // The body may be destroyed during the wait, so it is checked again.
            if (!body) yield break;
            if (AtmosphereFX.I) // облачко пара
            { AtmosphereFX.Burst("steam", mouth + dir * 0.18f + Vector3.down * 0.07f, 8, 0.03f); continue; }
            var puffs = new List<(Transform t, Vector3 v, float sc)>();
            for (int i = 0; i < 9; i++)
            {
                var p = Part(null, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.02f, mat, Random.insideUnitSphere * 90f).transform;
                p.position = mouth + dir * 0.16f + Vector3.down * 0.07f + Random.insideUnitSphere * 0.02f;
                puffs.Add((p, dir * Random.Range(0.25f, 0.45f) + Vector3.up * Random.Range(0.05f, 0.15f) + Random.insideUnitSphere * 0.06f,
                    Random.Range(0.012f, 0.026f)));
            }
            for (float t = 0; t < 1.8f; t += Time.deltaTime)
            {
                float k = t / 1.8f;
                foreach (var p in puffs)
                {
                    if (!p.t) continue;
                    p.t.position += p.v * Time.deltaTime;
                    // Size follows sin(min(1, 1.6k)·π)·(1 + k): it peaks at k = 0.3125 and is zero
                    // from k = 0.625, about 1.1 s into the 1.8 s loop.
                    p.t.localScale = Vector3.one * p.sc * Mathf.Sin(Mathf.Min(1f, k * 1.6f) * Mathf.PI) * (1f + k);
                }
                yield return null;
            }
            foreach (var p in puffs) if (p.t) Destroy(p.t.gameObject);
        }
    }

    /// <summary>
    /// Turns the night into dawn: sun direction from two markers, fog, ambient light and sky, the
    /// moon light repurposed as a low sun, and city emissives switched off.
    /// </summary>
    void Dawn()
    {
        dawnNow = true;
        AtmosphereFX.Dawn = true;
        var sunPt = GameObject.Find("Finale_SunriseDirection");
        var seatPt = GameObject.Find("Finale_HeroSeat");
        // Horizontal direction from the seat marker to the sunrise marker, or world forward when
        // either is missing or they coincide.
        var dir = sunPt && seatPt ? Flat(sunPt.transform.position - seatPt.transform.position) : Vector3.forward;
        dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.forward;
        // утренний туман и небо, солнце со стороны рассвета
        RenderSettings.fogColor = new Color(0.58f, 0.62f, 0.67f);
        RenderSettings.fogDensity = 0.0065f;
        RenderSettings.ambientLight = new Color(0.55f, 0.58f, 0.64f);
        float elev = 12f;
        // A sky with _SrcAzimuth is rotated so its own sun azimuth lines up with dir, and supplies
        // the elevation, clamped to 6–25°, plus a fog tint.
        if (daySky && daySky.HasProperty("_SrcAzimuth"))
        {
            var sky = new Material(daySky);
            sky.SetFloat("_Rotation", sky.GetFloat("_SrcAzimuth") - Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
            elev = Mathf.Clamp(sky.GetFloat("_SunElev"), 6f, 25f);
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, sky.GetColor("_FogColor"), 0.75f);
            RenderSettings.skybox = sky;
        }
        else if (daySky)
        {
            // Otherwise the copied sky gets sun-disk and atmosphere settings where those
            // properties exist.
            var sky = new Material(daySky);
            if (sky.HasProperty("_SunDisk")) sky.SetFloat("_SunDisk", 2f); // SunDisk.High
            if (sky.HasProperty("_SunSize")) sky.SetFloat("_SunSize", 0.06f);
            if (sky.HasProperty("_SunSizeConvergence")) sky.SetFloat("_SunSizeConvergence", 4f);
            if (sky.HasProperty("_AtmosphereThickness")) sky.SetFloat("_AtmosphereThickness", 1.3f);
            if (sky.HasProperty("_SkyTint")) sky.SetColor("_SkyTint", new Color(0.46f, 0.5f, 0.6f));
            if (sky.HasProperty("_Exposure")) sky.SetFloat("_Exposure", 1.05f);
            RenderSettings.skybox = sky;
        }
        // Background matches fog so any uncovered areas blend in.
        if (camC) camC.backgroundColor = RenderSettings.fogColor;
        if (moon)
        {
            float rad = elev * Mathf.Deg2Rad;
            // Light forward points opposite the sun: at elevation 12°, the up part is sin 12° ≈
            // 0.21 and the along-dir part cos 12° ≈ 0.98.
            moon.transform.rotation = Quaternion.LookRotation(-(dir * Mathf.Cos(rad) + Vector3.up * Mathf.Sin(rad)));
            moon.color = new Color(1f, 0.8f, 0.62f);
            moon.intensity = 1.15f;
            moon.shadows = LightShadows.Soft;
            moon.shadowStrength = 0.85f;
            RenderSettings.sun = moon;
        }
        // Every renderer whose materials are named Windows, start with Neon_ or are LED_Wall gets
        // emission off.
        foreach (var r in Object.FindObjectsByType<Renderer>())
        {
            var ms = r.sharedMaterials;
            for (int i = 0; i < ms.Length; i++)
                if (ms[i] && (ms[i].name == "Windows" || ms[i].name.StartsWith("Neon_") || ms[i].name == "LED_Wall"))
                {
                    // Renderer.materials returns per-renderer copies, so shared material assets
                    // stay unchanged.
                    var m = r.materials[i];
                    m.DisableKeyword("_EMISSION");
                    m.SetColor("_EmissionColor", Color.black);
                }
        }
    }

    /// <summary>
    /// After 1.3 s, replaces any music with the finale track, played once with the filter open.
    /// </summary>
    IEnumerator FinaleMusic()
    {
        yield return new WaitForSeconds(1.3f);
        if (!mFinale) yield break;
        music.Stop();
        music.clip = mFinale;
        music.loop = false;
        music.pitch = 1f; music.volume = musicVolume * 0.9f;
        lowpass.cutoffFrequency = 22000f;
        music.Play();
    }

    /// <summary>
    /// Fades music volume to the target on unscaled time and stops playback when the target is
    /// silence.
    /// </summary>
    IEnumerator FadeMusic(float to, float dur)
    {
        float v0 = music.volume;
        for (float t = 0; t < dur; t += Time.unscaledDeltaTime) { music.volume = Mathf.Lerp(v0, to, t / dur); yield return null; }
        music.volume = to;
        if (to <= 0.001f) music.Stop();
    }

    /// <summary>
    /// Pitch slides to 0.05 over 0.8 s, then playback stops.
    /// </summary>
    IEnumerator TapeStopMusic()
    {
        float p = music.pitch;
        for (float t = 0; t < 0.8f; t += Time.unscaledDeltaTime) { music.pitch = Mathf.Lerp(p, 0.05f, t / 0.8f); yield return null; }
        music.Stop();
    }

    /// <summary>
    /// Shows one subtitle; a new call replaces the current one, and start and end use unscaled
    /// time.
    /// </summary>
    void Say(string who, string text, Color col, float dur, bool top = false, bool shake = false)
    {
        subWho = who; subText = text; subColor = col;
        subUntil = Time.unscaledTime + dur; subTop = top; subShake = shake; subStart = Time.unscaledTime;
    }

    // ---------- помощки ----------

    static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

    // чуть выше головы дилера
    Vector3 DealerHead()
    {
        // Without a dealer head the fallback is 5 m ahead of the player, so focus and light code
        // never gets an invalid target.
        if (!dealer || !dealer.head) return player ? player.position + player.forward * 5f : Vector3.zero;
        return dealer.head.position + Vector3.up * 0.12f;
    }

    /// <summary>
    /// Snaps the player's yaw toward the dealer on the horizontal plane.
    /// </summary>
    void FaceDealer()
    {
        if (!player || !dealer) return;
        var to = Flat(dealer.transform.position - player.position);
        if (to.sqrMagnitude > 0.01f) player.rotation = Quaternion.LookRotation(to);
    }

    /// <summary>
    /// Eases camera pitch with SmoothStep and zero yaw and roll, ending exactly on the target.
    /// </summary>
    IEnumerator CamPitch(float from, float to, float dur)
    {
        if (!cam) yield break;
        for (float t = 0; t < dur; t += Time.deltaTime)
        {
            float k = Mathf.SmoothStep(0, 1, t / dur);
            cam.localRotation = Quaternion.Euler(Mathf.Lerp(from, to, k), 0, 0);
            yield return null;
        }
        cam.localRotation = Quaternion.Euler(to, 0, 0);
    }

    /// <summary>
    /// Turns the body toward the target, then slerps the camera's local rotation to the target
    /// direction expressed in the player's space.
    /// </summary>
    IEnumerator CamLookAt(Vector3 target, float dur)
    {
        if (!cam || !player) yield break;
        // корпус к цели, камера доводит взгляд
        var to = Flat(target - player.position);
        if (to.sqrMagnitude > 0.01f) player.rotation = Quaternion.LookRotation(to);
        var start = cam.localRotation;
        var dirLocal = player.InverseTransformDirection(target - cam.position);
        var end = Quaternion.LookRotation(dirLocal);
        for (float t = 0; t < dur; t += Time.deltaTime)
        {
            cam.localRotation = Quaternion.Slerp(start, end, t / dur);
            yield return null;
        }
        cam.localRotation = end;
    }

    /// <summary>
    /// Drives a volume's weight over unscaled time; a missing volume is skipped.
    /// </summary>
    IEnumerator FadeVolume(Volume v, float from, float to, float dur)
    {
        if (!v) yield break;
        for (float t = 0; t < dur; t += Time.unscaledDeltaTime)
        {
            v.weight = Mathf.Lerp(from, to, t / dur);
            yield return null;
        }
        v.weight = to;
    }

    /// <summary>
    /// Drives fadeBlack over unscaled time and sets the end value exactly; several can run at once,
    /// in which case the last writer each frame wins.
    /// </summary>
    IEnumerator Fade(float from, float to, float dur)
    {
        for (float t = 0; t < dur; t += Time.unscaledDeltaTime)
        {
            fadeBlack = Mathf.Lerp(from, to, t / dur);
            yield return null;
        }
        fadeBlack = to;
    }

    /// <summary>
    /// Turns the devil face on or off; in both cases the hood pieces are hidden and the lowered
    /// hood shown, on the head and on the neck.
    /// </summary>
    void SetDevil(bool on)
    {
        devilOn = on;
        if (!dealer || !dealer.head) return;
        foreach (Transform t in dealer.head)
        {
            if (t.name == "DevilFace") t.gameObject.SetActive(on);
            if (t.name == "Hood" || t.name == "Hood_Face") t.gameObject.SetActive(false);
            if (t.name == "Hood_Down") t.gameObject.SetActive(true);
        }
        var neck = dealer.neck;
        if (neck)
            foreach (Transform t in neck) if (t.name == "Hood_Down") t.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the current first-person root or creates one under the camera; after it is destroyed
    /// and nulled, the next call builds a new one.
    /// </summary>
    Transform EnsureFP()
    {
        if (fpRoot) return fpRoot;
        fpRoot = new GameObject("FP_View").transform;
        fpRoot.SetParent(cam, false);
        return fpRoot;
    }

    /// <summary>
    /// Creates a primitive with its collider removed and shadows off, so props never block
    /// raycasts, physics or lighting; size is its local scale.
    /// </summary>
    GameObject Part(Transform parent, PrimitiveType pt, Vector3 lp, Vector3 size, Material m, Vector3 euler = default)
    {
        var g = GameObject.CreatePrimitive(pt);
        Destroy(g.GetComponent<Collider>());
        if (parent) g.transform.SetParent(parent, false);
        g.transform.localPosition = lp;
        g.transform.localRotation = Quaternion.Euler(euler);
        g.transform.localScale = size;
        var r = g.GetComponent<Renderer>();
        if (m) r.sharedMaterial = m;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return g;
    }

    // кисть из кубов с пальцами; позы: fist/grip/rest/pinch
    Transform BuildHand(Transform arm, string pose)
    {
        // Nails fall back to skin when no glass material is set.
        var gl = glassMat ? glassMat : skinMat;
        // рукав, манжета, шов, запястье
        Part(arm, PrimitiveType.Cube, new Vector3(0, -0.004f, -0.22f), new Vector3(0.1f, 0.095f, 0.3f), sleeveMat);
        // Cuff, seam, wrist and knuckle pieces sit directly on the arm; the palm and fingers go
        // under a separate Hand child, which BuildForearm relies on.
        Part(arm, PrimitiveType.Cube, new Vector3(0, -0.004f, -0.075f), new Vector3(0.106f, 0.1f, 0.03f), darkMat);
        Part(arm, PrimitiveType.Cube, new Vector3(0.02f, 0.045f, -0.2f), new Vector3(0.03f, 0.01f, 0.2f), darkMat, new Vector3(0, 4, 0));
        Part(arm, PrimitiveType.Cube, new Vector3(0, 0, -0.035f), new Vector3(0.066f, 0.05f, 0.06f), skinMat);
        Part(arm, PrimitiveType.Cube, new Vector3(0.03f, 0.008f, -0.03f), new Vector3(0.016f, 0.016f, 0.016f), skinMat);
        var h = new GameObject("Hand").transform; h.SetParent(arm, false);
        // ладонь с венами
        Part(h, PrimitiveType.Cube, new Vector3(0, 0, 0.035f), new Vector3(0.082f, 0.03f, 0.085f), skinMat);
        // Two thin vein strips on the back of the hand, falling back to darkMat.
        Part(h, PrimitiveType.Cube, new Vector3(0.006f, 0.0155f, 0.03f), new Vector3(0.004f, 0.003f, 0.07f), veinMat ? veinMat : darkMat,
            new Vector3(0, -6, 0));
        Part(h, PrimitiveType.Cube, new Vector3(-0.016f, 0.0155f, 0.032f), new Vector3(0.003f, 0.003f, 0.06f), veinMat ? veinMat : darkMat,
            new Vector3(0, 10, 0));
        // указательный—средний—безымянный—мизинец
        float[] lx = { -0.030f, -0.0105f, 0.0095f, 0.029f };
        // Finger lengths, index to little; each finger splits 55% base and 45% tip.
        float[] len = { 0.046f, 0.052f, 0.048f, 0.037f };
        // Curl per pose: fist 95/100 on all fingers, grip 55/45 on the index and 88/95 on the
        // others, pinch a base rising 6° per finger, and rest from 15° upward with 12° tips.
        for (int i = 0; i < 4; i++)
        {
            float root, tip;
            switch (pose)
            {
                case "fist": root = 95; tip = 100; break;
                case "grip": root = i == 0 ? 55 : 88; tip = i == 0 ? 45 : 95; break;
                case "pinch": root = 40 + i * 6; tip = 35; break;
                default: root = 15 + i * 4; tip = 12; break;
            }
            // костяшка, фаланга, кончик с ногтем
            Part(h, PrimitiveType.Cube, new Vector3(lx[i], 0.008f, 0.078f), new Vector3(0.019f, 0.016f, 0.012f), skinMat);
            var f = new GameObject("Finger" + i).transform; f.SetParent(h, false);
            f.localPosition = new Vector3(lx[i], -0.002f, 0.078f);
            // Small yaw spread of -3.75° to +3.75° fans the fingers.
            f.localRotation = Quaternion.Euler(root, (i - 1.5f) * 2.5f, 0);
            float hl = len[i] * 0.55f, tl = len[i] * 0.45f;
            Part(f, PrimitiveType.Cube, new Vector3(0, 0, hl * 0.5f), new Vector3(0.0175f, 0.0175f, hl), skinMat);
            var tp = new GameObject("Tip").transform; tp.SetParent(f, false);
            // Tip pivot at the end of the base segment so the tip bends at the joint.
            tp.localPosition = new Vector3(0, 0, hl);
            tp.localRotation = Quaternion.Euler(tip, 0, 0);
            Part(tp, PrimitiveType.Cube, new Vector3(0, -0.0005f, tl * 0.5f), new Vector3(0.016f, 0.016f, tl), skinMat);
            Part(tp, PrimitiveType.Cube, new Vector3(0, 0.0085f, tl * 0.62f), new Vector3(0.012f, 0.002f, tl * 0.55f), gl);
        }
        var t = new GameObject("Thumb").transform; t.SetParent(h, false);
        t.localPosition = new Vector3(-0.042f, -0.008f, 0.015f);
        // Thumb angle chosen per pose; any unknown pose string uses the rest angles, like the
        // fingers.
        t.localRotation = pose == "fist" ? Quaternion.Euler(55, 55, 30)
            : pose == "grip" ? Quaternion.Euler(25, -30, 25)
            : pose == "pinch" ? Quaternion.Euler(20, -15, 35)
            : Quaternion.Euler(10, -40, 20);
        Part(t, PrimitiveType.Cube, new Vector3(0, 0, 0.018f), new Vector3(0.022f, 0.02f, 0.036f), skinMat);
        var tt = new GameObject("ThumbTip").transform; tt.SetParent(t, false);
        tt.localPosition = new Vector3(0, 0, 0.036f);
        tt.localRotation = Quaternion.Euler(pose == "fist" ? 40 : 15, 0, 0);
        Part(tt, PrimitiveType.Cube, new Vector3(0, 0, 0.014f), new Vector3(0.019f, 0.018f, 0.03f), skinMat);
        Part(tt, PrimitiveType.Cube, new Vector3(0, 0.0095f, 0.018f), new Vector3(0.014f, 0.002f, 0.016f), gl);
        return h;
    }

    /// <summary>
    /// New empty arm node under the first-person root.
    /// </summary>
    Transform NewArm(string name)
    {
        var root = EnsureFP();
        var a = new GameObject(name).transform;
        a.SetParent(root, false);
        return a;
    }

    // шприц: колба, жидкость, шкала, поршень, игла и колпачок
    Transform BuildSyringe(Transform parent, Vector3 lp)
    {
        // Rotation -90° on x points the local y axis backward, so the plunger end is toward the
        // hand and the needle end forward; scale makes the barrel 3 cm wide.
        var s = new GameObject("Syringe").transform; s.SetParent(parent, false);
        s.localPosition = lp;
        s.localRotation = Quaternion.Euler(-90, 0, 0);
        s.localScale = new Vector3(0.03f, 0.065f, 0.03f);
        Part(s, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, glassMat);
        // The liquid is named so Inject can find it to tint and drain.
        Part(s, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.82f, 0.8f, 0.82f), liquidMat).name = "Liquid";
        // Five scale marks along the barrel.
        for (int i = -2; i <= 2; i++)
            Part(s, PrimitiveType.Cube, new Vector3(0.52f, i * 0.3f, 0), new Vector3(0.06f, 0.02f, 0.4f), darkMat);
        // Plunger starts at 0.95 local; Inject drives it down to 0.2.
        var plunger = Part(s, PrimitiveType.Cylinder, new Vector3(0, 0.95f, 0), new Vector3(0.35f, 0.6f, 0.35f), metalMat);
        plunger.name = "Plunger";
        Part(plunger.transform, PrimitiveType.Cylinder, new Vector3(0, 1.05f, 0), new Vector3(2.8f, 0.08f, 2.8f), metalMat);
        Part(s, PrimitiveType.Cube, new Vector3(0, 1f, 0), new Vector3(2.2f, 0.05f, 0.7f), glassMat); // крестовина
        Part(s, PrimitiveType.Cylinder, new Vector3(0, -1.08f, 0), new Vector3(0.3f, 0.1f, 0.3f), metalMat);
        // Needle centered at -1.6 with half-length 0.5 ends at -2.1, which is 0.1365 forward after
        // scaling.
        Part(s, PrimitiveType.Cylinder, new Vector3(0, -1.6f, 0), new Vector3(0.07f, 0.5f, 0.07f), metalMat); // иголка
        // The cap is named so Inject can pull it off and throw it.
        var cap = Part(s, PrimitiveType.Cylinder, new Vector3(0, -1.72f, 0), new Vector3(0.2f, 0.6f, 0.2f), bruiseMat ? bruiseMat : darkMat);
        cap.name = "Cap";
        return s;
    }

    /// <summary>
    /// Grip hand holding the syringe, with the syringe offset that SyringeTip's x and y match.
    /// </summary>
    Transform BuildSyringeArm()
    {
        var arm = NewArm("FP_ArmR");
        BuildHand(arm, "grip");
        BuildSyringe(arm, new Vector3(-0.045f, -0.004f, 0.1f));
        return arm;
    }

    /// <summary>
    /// Pinching hand holding a small bundle named Money, which Act1 hides at the hand-off.
    /// </summary>
    Transform BuildMoneyHand()
    {
        var arm = NewArm("FP_MoneyHand");
        BuildHand(arm, "pinch");
        var m = new GameObject("Money").transform; m.SetParent(arm, false);
        m.localPosition = new Vector3(0, -0.03f, 0.12f);
        m.localRotation = Quaternion.Euler(0, 8, 0);
        Part(m, PrimitiveType.Cube, Vector3.zero, new Vector3(0.07f, 0.022f, 0.14f), moneyMat ? moneyMat : darkMat);
        for (int i = 0; i < 3; i++)
        {
            Part(m, PrimitiveType.Cube, new Vector3((i - 1) * 0.008f, 0.012f + i * 0.002f, 0 + 0.004f * i),
                new Vector3(0.066f, 0.002f, 0.135f), moneyMat ? moneyMat : darkMat, new Vector3(0, (i - 1) * 6, (i - 1) * 3));
        }
        // край пачки — чуть темнее, чтобы не сливалась с ладонью
        Part(m, PrimitiveType.Cube, new Vector3(0, 0, -0.025f), new Vector3(0.073f, 0.025f, 0.012f), darkMat);
        return arm;
    }

    // рука с инъектором: тёмный корпус, светящаяся полоска, металлическая кнопка
    Transform BuildInjector()
    {
        // Grip hand holding the dark injector with a glowing strip, glowing tip and metal button;
        // Finale finds the Injector child by name.
        var arm = NewArm("FP_Injector");
        BuildHand(arm, "grip");
        var inj = new GameObject("Injector").transform;
        inj.SetParent(arm, false);
        inj.localPosition = new Vector3(-0.045f, -0.004f, 0.11f);
        Part(inj, PrimitiveType.Cube, Vector3.zero, new Vector3(0.032f, 0.032f, 0.17f), darkMat);
        Part(inj, PrimitiveType.Cube, new Vector3(0, 0.017f, 0.02f), new Vector3(0.02f, 0.003f, 0.06f), emberMat);
        Part(inj, PrimitiveType.Cube, new Vector3(0, 0, 0.09f), new Vector3(0.026f, 0.026f, 0.015f), emberMat);
        // кнопка
        Part(inj, PrimitiveType.Cube, new Vector3(0, 0, -0.092f), new Vector3(0.036f, 0.036f, 0.02f), metalMat);
        return arm;
    }

    // левое предплечье с венами, синяками и жгутом
    Transform BuildForearm()
    {
        // Left forearm with veins, bruises, tourniquet and a fist; built directly under the
        // first-person root.
        var root = EnsureFP();
        var f = new GameObject("FP_Forearm").transform; f.SetParent(root, false);
        Part(f, PrimitiveType.Cube, Vector3.zero, new Vector3(0.36f, 0.072f, 0.085f), skinMat);
        Part(f, PrimitiveType.Cube, new Vector3(-0.2f, 0f, 0.0f), new Vector3(0.1f, 0.1f, 0.11f), sleeveMat);
        Part(f, PrimitiveType.Cube, new Vector3(-0.15f, 0f, 0f), new Vector3(0.02f, 0.105f, 0.115f), darkMat);
        var vein = veinMat ? veinMat : darkMat;
        var bruise = bruiseMat ? bruiseMat : darkMat;
        // Main vein strip; Inject's needle target shares its y and z.
        Part(f, PrimitiveType.Cube, new Vector3(-0.02f, 0.037f, 0.008f), new Vector3(0.26f, 0.004f, 0.007f), vein, new Vector3(0, 4, 0));
        Part(f, PrimitiveType.Cube, new Vector3(0.04f, 0.037f, -0.015f), new Vector3(0.14f, 0.004f, 0.005f), vein, new Vector3(0, -9, 0));
        // Bruise dots at fixed x and random z, so each build differs slightly.
        foreach (var x in new[] { -0.07f, -0.045f, -0.02f, 0.01f, 0.035f })
            Part(f, PrimitiveType.Cube, new Vector3(x, 0.0375f, Random.Range(-0.012f, 0.012f)), new Vector3(0.009f, 0.003f, 0.009f), bruise);
        Part(f, PrimitiveType.Cube, new Vector3(-0.03f, 0.0372f, 0.004f), new Vector3(0.05f, 0.002f, 0.035f), bruise);
        // жгут с пряжкой
        Part(f, PrimitiveType.Cube, new Vector3(-0.125f, 0f, 0f), new Vector3(0.035f, 0.084f, 0.097f), darkMat);
        Part(f, PrimitiveType.Cube, new Vector3(-0.125f, 0.044f, 0.01f), new Vector3(0.042f, 0.012f, 0.03f), metalMat);
        Part(f, PrimitiveType.Cube, new Vector3(-0.11f, 0.02f, 0.07f), new Vector3(0.03f, 0.008f, 0.1f), darkMat, new Vector3(30, 20, 0));
        // Fist at the forearm's end, turned 90° so the hand points along the arm.
        var fist = new GameObject("FP_LeftFist").transform; fist.SetParent(f, false);
        fist.localPosition = new Vector3(0.21f, 0, 0);
        fist.localRotation = Quaternion.Euler(0, 90, 0);
        var ph = BuildHand(fist, "fist");
        ph.localPosition = new Vector3(0, 0, -0.01f);
        // Hides the sleeve and wrist pieces BuildHand added, since the forearm has its own sleeve;
        // only the Hand child stays.
        foreach (Transform c in fist) if (c.name != "Hand") c.gameObject.SetActive(false);
        return f;
    }

    // удар кулаком от первого лица
    IEnumerator Punch(System.Action onHit = null)
    {
        // First-person punch: a 0.18 s wind-up, a 0.09 s strike, impact sound, shake and the onHit
        // callback, a 0.15 s hold, then a 0.2 s retreat and destroy; runs on scaled time.
        var root = EnsureFP();
        var fist = new GameObject("FP_Fist").transform;
        fist.SetParent(root, false);
        BuildHand(fist, "fist");
        yield return Move(fist, new Vector3(0.35f, -0.45f, 0.1f), new Vector3(0.3f, -0.2f, 0.05f),
            Quaternion.Euler(10, -30, 0), Quaternion.Euler(0, -20, 0), 0.18f, false);
        yield return Move(fist, fist.localPosition, new Vector3(0.05f, -0.1f, 0.5f),
            fist.localRotation, Quaternion.Euler(-5, -5, 0), 0.09f, false);
        sfx.PlayOneShot(aPunch, 1f);
        shakeUntil = Time.time + 0.25f;
        onHit?.Invoke();
        yield return new WaitForSeconds(0.15f);
        yield return Move(fist, fist.localPosition, new Vector3(0.3f, -0.6f, 0.2f),
            fist.localRotation, Quaternion.Euler(20, -20, 0), 0.2f, false);
        Destroy(fist.gameObject);
    }

    /// <summary>
    /// Eased local move and turn between two poses; with tremble each frame gets up to 2 mm of
    /// random offset. The end pose is set exactly, and a zero duration only sets the end.
    /// </summary>
    IEnumerator Move(Transform t, Vector3 p0, Vector3 p1, Quaternion r0, Quaternion r1, float dur, bool tremble)
    {
        for (float k = 0; k < dur; k += Time.deltaTime)
        {
            float u = Mathf.SmoothStep(0, 1, k / dur);
            t.localPosition = Vector3.Lerp(p0, p1, u) + (tremble ? Random.insideUnitSphere * 0.002f : Vector3.zero);
            t.localRotation = Quaternion.Slerp(r0, r1, u);
            yield return null;
        }
        t.localPosition = p1;
        t.localRotation = r1;
    }
    /// <summary>
    /// Eased local move of position only, ending exactly at b.
    /// </summary>
    IEnumerator MoveLocal(Transform t, Vector3 a, Vector3 b, float dur)
    {
        for (float k = 0; k < dur; k += Time.deltaTime)
        {
            t.localPosition = Vector3.Lerp(a, b, Mathf.SmoothStep(0, 1, k / dur));
            yield return null;
        }
        t.localPosition = b;
    }
}
