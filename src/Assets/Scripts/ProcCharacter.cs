/*
 * Builds a blocky hooded figure from collider-less cube primitives when the component wakes, using
 * empty pivot objects as joints: hips carry the legs and the spine, the spine carries the arms and
 * the neck, and the neck carries the head with its hood. A devil face, a lowered-hood piece and a
 * syringe are built hidden, while the cigarette and the face shadow stay visible. Each frame,
 * Update builds target local angles and a hip position for the current mode, then eases every
 * joint toward them with one shared, frame-rate-independent factor, so a mode change blends
 * instead of snapping. When enabled, Face first turns the whole object about Y toward the player
 * found in Start.
 */
using UnityEngine;

// Процедурный персонаж из кубов (барыга, вышибалы): кости, позы по режимам, поворот к игроку.
public class ProcCharacter : MonoBehaviour
{
    /// <summary>
    /// Every value has its own case in Update's switch; the targets are rebuilt each frame, so a
    /// switch starts easing from whatever pose the body is in.
    /// </summary>
    public enum Mode { Idle, Talk, Smoke, Offer, Recoil, Roar, Dodge, Run, Kick, Taunt, Fallen, KO }
    public Mode mode = Mode.Idle;
    public bool facePlayer;
    /// <summary>
    /// Horizontal distance to the player, in metres, beyond which Face stops turning.
    /// </summary>
    public float faceRange = 10f;
    /// <summary>
    /// Cap in degrees per second for Face; at 180 and 60 fps that is 3 degrees per frame.
    /// </summary>
    public float turnSpeed = 180f;
    /// <summary>
    /// Awake assigns these four, so any values set beforehand are replaced.
    /// </summary>
    public Transform head, neck, spine, elbowR;
    /// <summary>
    /// Part applies a material only when it is non-null; otherwise the cube keeps the primitive's
    /// default material, as the cigarette body does.
    /// </summary>
    public Material skinMat, clothMat, darkMat, emberMat, devilMat;

    /// <summary>
    /// Filled in Awake, except player, which Start sets and which stays null when no
    /// RavePlayerController exists.
    /// </summary>
    Transform hips, hipL, hipR, kneeL, kneeR, shL, shR, elbowL, player;
    /// <summary>
    /// Fraction of the remaining gap that each joint closes this frame; Update sets it before any
    /// Pose call.
    /// </summary>
    float blend;

    /// <summary>
    /// Order matters: Leg needs hips, Arm needs spine, and the hand props need the elbows and the
    /// "Hand" pivots that Arm creates.
    /// </summary>
    void Awake()
    {
        // таз — корень тела; ступни на y = 0, лицом к +Z
        hips = Pivot(transform, "Hips", new Vector3(0, 0.93f, 0));
        // The 0.93 hip height puts the soles at about y = 0: 0.93 − 0.02 (hip) − 0.45 (knee) −
        // 0.43 (foot centre) − 0.035 (half the foot height) ≈ −0.005.
        Part(hips, new Vector3(0, 0.02f, 0), new Vector3(0.36f, 0.16f, 0.2f), darkMat);
        hipL = Leg(-0.1f, "_L", out kneeL);
        hipR = Leg(0.1f, "_R", out kneeR);
        spine = Pivot(hips, "Spine", new Vector3(0, 0.05f, 0));
        // The torso box spans 0 to 0.52 above the spine pivot, so the neck pivot at 0.52 sits on
        // its top.
        Part(spine, new Vector3(0, 0.26f, 0), new Vector3(0.4f, 0.52f, 0.22f), clothMat);
        Part(spine, new Vector3(0, 0.12f, 0.115f), new Vector3(0.24f, 0.12f, 0.02f), darkMat); // карман худи
        // At x ±0.26 the 0.12-wide upper arm starts at ±0.20, right at the torso's half-width.
        shL = Arm(-0.26f, "_L", out elbowL);
        shR = Arm(0.26f, "_R", out elbowR);
        neck = Pivot(spine, "Neck", new Vector3(0, 0.52f, 0));
        Part(neck, new Vector3(0, 0.04f, 0), Vector3.one * 0.1f, skinMat);
        // Lowered-hood piece behind the neck, hidden from the start; the raised hood built below
        // stays visible.
        var hd = Part(neck, new Vector3(0, 0.03f, -0.1f), new Vector3(0.32f, 0.12f, 0.14f), clothMat);
        hd.name = "Hood_Down"; hd.SetActive(false);
        head = Pivot(neck, "Head", new Vector3(0, 0.08f, 0));
        Part(head, new Vector3(0, 0.11f, 0), new Vector3(0.2f, 0.24f, 0.22f), skinMat);
        // капюшон: верх, спина, бока; лицо в тени
        var hood = Pivot(head, "Hood", new Vector3(0, 0.12f, -0.01f));
        Part(hood, new Vector3(0, 0.13f, 0), new Vector3(0.27f, 0.04f, 0.27f), clothMat);
        Part(hood, new Vector3(0, 0, -0.125f), new Vector3(0.27f, 0.3f, 0.04f), clothMat);
        Part(hood, new Vector3(-0.125f, 0, 0), new Vector3(0.03f, 0.3f, 0.27f), clothMat);
        Part(hood, new Vector3(0.125f, 0, 0), new Vector3(0.03f, 0.3f, 0.27f), clothMat);
        // Dark plate at z 0.112, just in front of the face box's 0.11 half-depth, so it covers the
        // face.
        Part(head, new Vector3(0, 0.1f, 0.112f), new Vector3(0.17f, 0.2f, 0.01f), darkMat).name = "Hood_Face";
        // морда дьявола: череп, глаза, пасть, рога
        var dv = Pivot(head, "DevilFace", new Vector3(0, 0.11f, 0));
        Part(dv, new Vector3(0, 0, 0.01f), new Vector3(0.23f, 0.26f, 0.23f), devilMat);
        Part(dv, new Vector3(-0.05f, 0.03f, 0.125f), new Vector3(0.05f, 0.025f, 0.01f), emberMat);
        Part(dv, new Vector3(0.05f, 0.03f, 0.125f), new Vector3(0.05f, 0.025f, 0.01f), emberMat);
        Part(dv, new Vector3(0, -0.07f, 0.125f), new Vector3(0.12f, 0.03f, 0.01f), darkMat);
        Part(dv, new Vector3(-0.09f, 0.17f, 0), new Vector3(0.04f, 0.12f, 0.04f), darkMat, new Vector3(0, 0, 20));
        Part(dv, new Vector3(0.09f, 0.17f, 0), new Vector3(0.04f, 0.12f, 0.04f), darkMat, new Vector3(0, 0, -20));
        dv.gameObject.SetActive(false);
        // сигарета в левой руке, шприц в правой
        var hl = elbowL.Find("Hand_L");
        Part(hl, new Vector3(0, -0.08f, 0.04f), new Vector3(0.012f, 0.012f, 0.07f), null);
        Part(hl, new Vector3(0, -0.08f, 0.078f), Vector3.one * 0.014f, emberMat).name = "Cigarette_Ember";
        // Props sit on the hand pivots, so they follow the elbow and shoulder poses.
        var sy = Pivot(elbowR.Find("Hand_R"), "Dealer_Syringe", new Vector3(0, -0.08f, 0.03f));
        Part(sy, Vector3.zero, new Vector3(0.024f, 0.024f, 0.12f), emberMat);
        Part(sy, new Vector3(0, 0, 0.085f), new Vector3(0.005f, 0.005f, 0.05f), darkMat);
        Part(sy, new Vector3(0, 0, -0.07f), new Vector3(0.04f, 0.04f, 0.01f), darkMat);
        sy.gameObject.SetActive(false);
    }

    void Start()
    {
        var pc = FindAnyObjectByType<RavePlayerController>();
        // The ternary uses Unity's object truth test, so a missing controller leaves player null.
        player = pc ? pc.transform : null;
    }

    void Update()
    {
        // Face runs before the pose, so turning and posing happen in the same frame.
        Face();
        float t = Time.time;
        // Exponential smoothing: with k = 10 and dt = 1/60, blend = 1 − e^(−0.167) ≈ 0.15; with k
        // = 25 for Run and Kick it is ≈ 0.34. Any frame rate leaves e^(−k) of the gap after one
        // second.
        blend = 1f - Mathf.Exp(-(mode == Mode.Run || mode == Mode.Kick ? 25f : 10f) * Time.deltaTime);
        // цели поз (градусы): по умолчанию стоит, руки вдоль тела
        var hp = new Vector3(0, 0.93f, 0);
        Vector3 hr = Vector3.zero, sp = Vector3.zero, nk = Vector3.zero, hd = Vector3.zero;
        // The shoulders roll ±6° about Z so the arms hang slightly outward; er copies the value of
        // el because Vector3 is a struct.
        Vector3 sl = new Vector3(0, 0, -6), sr = new Vector3(0, 0, 6), el = new Vector3(-10, 0, 0), er = el;
        Vector3 lgL = Vector3.zero, lgR = Vector3.zero, knL = Vector3.zero, knR = Vector3.zero;
        // Shared breathing sine with a period of about 3.7 s; several cases overwrite s with their
        // own rhythm.
        float s = Mathf.Sin(t * 1.7f);
        switch (mode)
        {
            case Mode.Idle: // дыхание
                sp = new Vector3(2 + s * 1.5f, 0, 0); hd = new Vector3(3 - s, Mathf.Sin(t * 0.4f) * 6, 0);
                sl.x = sr.x = s * 2; break;
            case Mode.Talk: // жесты
                // The two sines at 3.1 and 2.3 rad/s keep the shoulder and elbow gestures out of
                // step.
                s = Mathf.Sin(t * 3.1f); var g = Mathf.Sin(t * 2.3f + 1f);
                sr = new Vector3(-35 + s * 15, 0, 10); er = new Vector3(-60 + g * 25, 0, 0);
                sl = new Vector3(-15 + g * 10, 0, -8); el = new Vector3(-40 + s * 15, 0, 0);
                sp = new Vector3(3, 0, 0); hd = new Vector3(Mathf.Sin(t * 4f) * 5, Mathf.Sin(t * 1.3f) * 10, 0); break;
            case Mode.Smoke: // затяжка: рука ко рту и обратно
                // sin×2 clamped to 0..1: the hand stays at the mouth (k = 1) while sin ≥ 0.5,
                // which is the middle two thirds of each positive half of a ~7 s cycle, and rests
                // at k = 0 for the whole negative half.
                var k = Mathf.Clamp01(Mathf.Sin(t * 0.9f) * 2f);
                sl = Vector3.Lerp(new Vector3(-15, 10, -4), new Vector3(-50, 35, 0), k);
                el = Vector3.Lerp(new Vector3(-80, 0, 0), new Vector3(-120, 0, 0), k);
                hd = new Vector3(-6 * k, 0, 0); sp = new Vector3(2 + s, 0, 0); break;
            case Mode.Offer: // протягивает правую руку
                sr = new Vector3(-80, 0, 5); er = new Vector3(-10, 0, 0); sp = new Vector3(5, 0, 0); hd = new Vector3(8, 0, 0); break;
            case Mode.Recoil: // шаг назад, откинулся
                // The hips move 0.15 back and 0.02 down, so the whole body steps away.
                hp = new Vector3(0, 0.91f, -0.15f); sp = new Vector3(-15, 0, 0); hd = new Vector3(-10, 0, 0);
                sl = new Vector3(-45, 0, -20); sr = new Vector3(-45, 0, 20); el = er = new Vector3(-80, 0, 0);
                lgL = new Vector3(20, 0, 0); lgR = new Vector3(-10, 0, 0); knL = new Vector3(10, 0, 0); break;
            case Mode.Roar: // голова назад, руки в стороны, дрожь
                // s becomes a ±2° tremor at 40 rad/s, added to the head and both arms.
                s = Mathf.Sin(t * 40f) * 2f;
                hd = new Vector3(-35 + s, 0, 0); nk = new Vector3(-10, 0, 0); sp = new Vector3(-12, 0, 0);
                sl = new Vector3(-10, 0, -105 + s); sr = new Vector3(-10, 0, 105 - s); el = er = new Vector3(-25, 0, 0); break;
            case Mode.Dodge: // уклон в сторону
                // The hips shift 0.18 toward −X while the spine leans 22° and the head tilts back
                // the other way.
                hp = new Vector3(-0.18f, 0.93f, 0); sp = new Vector3(0, 0, 22); hd = new Vector3(0, 0, -12);
                sl = new Vector3(-30, 0, -30); sr = new Vector3(-50, 0, 30); el = er = new Vector3(-90, 0, 0);
                lgL = lgR = new Vector3(-15, 0, 0); knL = knR = new Vector3(30, 0, 0); break;
            case Mode.Run: // бег: ноги и руки вразнобой, корпус вперёд
                // One stride is 2π/11 ≈ 0.57 s; each arm swings opposite to the leg on its own
                // side.
                var p = t * 11f; s = Mathf.Sin(p);
                // |cos p| bobs the hips between 0.85 and 0.91, twice per stride.
                hp = new Vector3(0, 0.85f + Mathf.Abs(Mathf.Cos(p)) * 0.06f, 0);
                sp = new Vector3(18, s * 8, 0); hd = new Vector3(-12, -s * 6, 0);
                lgL = new Vector3(-50 * s, 0, 0); lgR = new Vector3(50 * s, 0, 0);
                // The knees bend 30° plus up to 50°, offset 1.2 rad from the hip swing; the left
                // knee uses the positive half of the sine and the right knee the negative half.
                knL = new Vector3(30 + 50 * Mathf.Max(0f, Mathf.Sin(p + 1.2f)), 0, 0);
                knR = new Vector3(30 + 50 * Mathf.Max(0f, -Mathf.Sin(p + 1.2f)), 0, 0);
                sl = new Vector3(55 * s, 0, -8); sr = new Vector3(-55 * s, 0, 8); el = er = new Vector3(-85, 0, 0); break;
            case Mode.Kick: // прямой удар правой ногой
                hp = new Vector3(0, 0.95f, -0.05f); sp = new Vector3(-18, 0, 0); hd = new Vector3(10, 0, 0);
                // Turning a downward limb by −95° about X points it forward along +Z, the way the
                // body faces.
                lgR = new Vector3(-95, 0, 0); knR = new Vector3(8, 0, 0); lgL = knL = new Vector3(10, 0, 0);
                sl = new Vector3(-20, 0, -35); sr = new Vector3(-10, 0, 35); el = er = new Vector3(-60, 0, 0); break;
            case Mode.Taunt: // манит предплечьем, левая на поясе
                // The forearm beckons ±40° around −60° at 7 rad/s.
                sr = new Vector3(-65, -20, 10); er = new Vector3(-60 + Mathf.Sin(t * 7f) * 40, 0, 0);
                sl = new Vector3(10, 0, -25); el = new Vector3(-100, 0, 0); hd = new Vector3(-6, 0, 10); sp = new Vector3(-4, 0, 4); break;
            case Mode.Fallen: // на спине, прикрывается руками
                // Hips at 0.15 turned −90° about X: the front turns up and the head points toward
                // local −Z, so the body lies on its back.
                hp = new Vector3(0, 0.15f, 0); hr = new Vector3(-90, 0, 0);
                sp = new Vector3(12, 0, 0); hd = new Vector3(30 + Mathf.Sin(t * 5f) * 4, 0, 0);
                sl = new Vector3(-70, 0, -30); sr = new Vector3(-70, 0, 30); el = er = new Vector3(-100, 0, 0);
                lgL = new Vector3(-30, 0, -5); lgR = new Vector3(-5, 0, 5); knL = new Vector3(55, 0, 0); knR = new Vector3(10, 0, 0); break;
            case Mode.KO: // без сознания: руки раскинуты, голова набок
                hp = new Vector3(0, 0.15f, 0); hr = new Vector3(-90, 0, 0); hd = new Vector3(12, 40, 0);
                sl = new Vector3(-5, 0, -75); sr = new Vector3(-5, 0, 70); el = new Vector3(-15, 0, 0); er = new Vector3(-25, 0, 0);
                lgL = new Vector3(0, 0, -12); lgR = new Vector3(-10, 0, 10); knR = new Vector3(15, 0, 0); break;
        }
        // The hip position eases with the same factor as the rotations.
        hips.localPosition = Vector3.Lerp(hips.localPosition, hp, blend);
        // Every joint is posed every frame, hips included, so a mode with hr = 0 straightens the
        // body back up from Fallen or KO.
        Pose(hips, hr); Pose(spine, sp); Pose(neck, nk); Pose(head, hd);
        Pose(shL, sl); Pose(shR, sr); Pose(elbowL, el); Pose(elbowR, er);
        Pose(hipL, lgL); Pose(hipR, lgR); Pose(kneeL, knL); Pose(kneeR, knR);
    }

    // к игроку только по Y, с ограниченной скоростью и в пределах faceRange
    void Face()
    {
        // The !player check is also true once the player object has been destroyed.
        if (!facePlayer || !player) return;
        var to = player.position - transform.position; to.y = 0;
        // Skips a near-zero vector (closer than 1 cm), which has no direction to look along, and
        // targets beyond faceRange.
        if (to.sqrMagnitude < 0.0001f || to.magnitude > faceRange) return;
        // Replaces the whole rotation with a yaw-only one, so any tilt on the root is turned away
        // too.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), turnSpeed * Time.deltaTime);
    }

    void Pose(Transform b, Vector3 euler)
    {
        // The Euler target is local to the parent joint, so a rotation on the hips carries the
        // whole body.
        b.localRotation = Quaternion.Slerp(b.localRotation, Quaternion.Euler(euler), blend);
    }

    Transform Leg(float x, string side, out Transform knee)
    {
        // Returns the hip pivot and gives back the knee; the foot box reaches forward (z 0.05,
        // depth 0.27).
        var hp = Pivot(hips, "Hip" + side, new Vector3(x, -0.02f, 0));
        Part(hp, new Vector3(0, -0.22f, 0), new Vector3(0.15f, 0.46f, 0.16f), darkMat);
        knee = Pivot(hp, "Knee" + side, new Vector3(0, -0.45f, 0));
        Part(knee, new Vector3(0, -0.21f, 0), new Vector3(0.13f, 0.42f, 0.14f), darkMat);
        Part(knee, new Vector3(0, -0.43f, 0.05f), new Vector3(0.13f, 0.07f, 0.27f), darkMat);
        return hp;
    }

    Transform Arm(float x, string side, out Transform elbow)
    {
        // The shoulder, the elbow at −0.29 and the hand at −0.27 chain downward; the hand pivot is
        // named for Find in Awake.
        var sh = Pivot(spine, "Shoulder" + side, new Vector3(x, 0.47f, 0));
        Part(sh, new Vector3(0, -0.14f, 0), new Vector3(0.12f, 0.3f, 0.12f), clothMat);
        elbow = Pivot(sh, "Elbow" + side, new Vector3(0, -0.29f, 0));
        Part(elbow, new Vector3(0, -0.13f, 0), new Vector3(0.11f, 0.27f, 0.11f), clothMat);
        var h = Pivot(elbow, "Hand" + side, new Vector3(0, -0.27f, 0));
        Part(h, new Vector3(0, -0.05f, 0), new Vector3(0.07f, 0.1f, 0.04f), skinMat);
        return sh;
    }

    Transform Pivot(Transform parent, string name, Vector3 lp)
    {
        // SetParent with false keeps lp as a local offset from the parent joint.
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = lp;
        return t;
    }

    GameObject Part(Transform parent, Vector3 lp, Vector3 size, Material m, Vector3 euler = default)
    {
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Body parts carry no colliders; Unity removes the collider at the end of the frame.
        Destroy(g.GetComponent<Collider>());
        g.transform.SetParent(parent, false);
        g.transform.localPosition = lp;
        g.transform.localRotation = Quaternion.Euler(euler);
        // Scale sits on the cube itself, not on a pivot, so joints parented to pivots are never
        // stretched by it.
        g.transform.localScale = size;
        if (m) g.GetComponent<Renderer>().sharedMaterial = m;
        return g;
    }
}
