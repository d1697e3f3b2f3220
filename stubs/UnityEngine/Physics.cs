// Заглушка движка Unity (stand-in): коллайдеры как коробки AABB, лучи и CharacterController; ничего не симулируется
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal readonly HashSet<Collider> ignored = new();
        public abstract Bounds bounds { get; }
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);

        // коллайдеры, что участвуют в запросах: живые, включённые, объект активен
        internal static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (var o in Engine.Find(typeof(Collider), false)) if (((Collider)o).enabled) list.Add((Collider)o);
            return list;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => transform.WorldBounds(new Bounds(center, size));
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 normal, point;
    }

    // Игрок-капсула как коробка 2r × height: сдвиг по осям Y, X, Z с упором в первую преграду
    public class CharacterController : Collider
    {
        const float Skin = 0.01f, Tol = 0.005f;
        public Vector3 center;
        public float height = 2f, radius = 0.5f, stepOffset = 0.3f;
        public bool isGrounded { get; private set; }

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
                float h = Mathf.Max(height * Mathf.Abs(s.y), 2f * r);
                return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
            }
        }

        /// <summary>
        /// Move returns nothing here, while Unity's CharacterController.Move returns CollisionFlags
        /// describing which sides were hit.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled || destroyed || !go.activeInHierarchy) return;
            var obst = new List<Collider>();
            foreach (var c in Live())
                if (!c.isTrigger && !c.transform.IsChildOf(transform) && !ignored.Contains(c)) obst.Add(c);
            var hits = new List<(Collider c, Vector3 n)>();
            isGrounded = false;
            foreach (var a in new[] { 1, 0, 2 })
            {
                float m = Physics.Get(motion, a);
                if (m == 0f) continue;
                float d = Sweep(obst, a, m, out var hit);
                // ступенька: верх преграды не выше stepOffset над ногами и сверху свободно
                float rise = hit != null && a != 1 ? hit.bounds.max.y - bounds.min.y + Skin : 0f;
                if (rise > 0f && rise <= stepOffset + Skin)
                {
                    Sweep(obst, 1, rise, out var roof);
                    if (roof == null)
                    {
                        transform.position += Vector3.up * rise;
                        d = Sweep(obst, a, m, out hit);
                    }
                }
                transform.position += Physics.Axis(a) * d;
                if (hit == null) continue;
                hits.Add((hit, Physics.Axis(a) * -Mathf.Sign(m)));
                if (a == 1 && m < 0f) isGrounded = true;
            }
            // стоит на коробке вплотную
            if (!isGrounded && motion.y <= 0f)
            {
                Sweep(obst, 1, -2f * Skin, out var below);
                isGrounded = below != null;
            }
            foreach (var h in hits)
                Engine.SendAll(go, "OnControllerColliderHit", new ControllerColliderHit { collider = h.c, normal = h.n, point = h.c.ClosestPoint(bounds.center) });
        }

        // допустимый сдвиг по оси a (m со знаком) и преграда, что его ограничила
        float Sweep(List<Collider> obst, int a, float m, out Collider hit)
        {
            hit = null;
            var me = bounds;
            float s = Mathf.Sign(m), len = Mathf.Abs(m);
            foreach (var c in obst)
            {
                var b = c.bounds;
                bool across = true;
                for (int j = 0; j < 3; j++)
                    if (j != a && (Physics.Get(me.min, j) >= Physics.Get(b.max, j) - 1e-4f
                        || Physics.Get(me.max, j) <= Physics.Get(b.min, j) + 1e-4f)) across = false;
                if (!across) continue;
                float gap = s > 0 ? Physics.Get(b.min, a) - Physics.Get(me.max, a) : Physics.Get(me.min, a) - Physics.Get(b.max, a);
                if (gap < -Tol) continue;
                float lim = Mathf.Max(0f, gap - Skin);
                if (lim < len) { len = lim; hit = c; }
            }
            return s * len;
        }
    }

    /// <summary>
    /// The body only holds these values and nothing ever moves it, whereas Unity integrates
    /// velocity and gravity on each physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 linearVelocity, angularVelocity;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This is always the collider's own transform; Unity returns the transform of the attached
        /// Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction q)
        {
            hit = default;
            var any = false;
            foreach (var h in Cast(origin, direction, maxDistance, layerMask, q))
                if (!any || h.distance < hit.distance) { hit = h; any = true; }
            return any;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction q) => Cast(origin, direction, maxDistance, layerMask, q).ToArray();

        public static void IgnoreCollision(Collider a, Collider b) { a.ignored.Add(b); b.ignored.Add(a); }

        internal static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        // маска ~0 — «по умолчанию»: слой 2 (Ignore Raycast) мимо; триггеры только без Ignore
        static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            var list = new List<RaycastHit>();
            var d = dir.normalized;
            if (d.sqrMagnitude == 0f) return list;
            foreach (var c in Collider.Live())
            {
                int layer = c.gameObject.layer;
                // A mask of -1 skips layer 2 in this stub, unlike Unity, where -1
                // (Physics.AllLayers) includes the Ignore Raycast layer and only
                // DefaultRaycastLayers leaves it out.
                if ((mask & 1 << layer) == 0 || mask == -1 && layer == 2) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                if (Slab(c.bounds, o, d, out var t, out var n) && t <= max)
                    list.Add(new RaycastHit { point = o + d * t, normal = n, distance = t, collider = c });
            }
            return list;
        }

        // пересечение луча с AABB; луч, начатый внутри, коробку не видит
        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float near, out Vector3 n)
        {
            near = float.NegativeInfinity; n = Vector3.zero;
            float far = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i);
                if (Mathf.Abs(di) < 1e-8f)
                {
                    if (oi < Get(lo, i) || oi > Get(hi, i)) return false;
                    continue;
                }
                float t1 = (Get(lo, i) - oi) / di, t2 = (Get(hi, i) - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; n = Axis(i) * -Mathf.Sign(di); }
                far = Mathf.Min(far, t2);
            }
            return near >= 0f && near <= far;
        }
    }
}
