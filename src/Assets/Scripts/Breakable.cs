/*
 * Turns an object into a burst of short-lived physics cubes when the player controller reports
 * hitting it, or when Break is called directly. OnEnable and OnDisable keep OnHit subscribed to
 * RavePlayerController.OnHitInteractable only while the component is active. Break runs once: it
 * disables colliders, spawns debris inside the renderer bounds, raises the player's fireCharge by
 * fireBonus (capped at 5), raises the static Broken event, then destroys the object.
 */
using System;
using UnityEngine;

public class Breakable : MonoBehaviour
{
    public static event Action<Breakable> Broken;
    public bool isDoor, isEnemy;
    [Header("По диздоку")] public float fireBonus = 1.5f;
    public int debris = 8;
    public float debrisLife = 4f;
    public Material debrisMaterial;
    /// <summary>
    /// Guards Break so a second hit in the same frame cannot spawn debris or grant the bonus twice.
    /// </summary>
    bool broken;

    void OnEnable()  => RavePlayerController.OnHitInteractable += OnHit;
    void OnDisable() => RavePlayerController.OnHitInteractable -= OnHit;

    void OnHit(GameObject go)
    {
        // IsChildOf is also true for this transform itself, so a hit on the root or on any child
        // counts.
        if (go == null || !go.transform.IsChildOf(transform)) return;
        // Without a main camera, debris is pushed along the object's own forward.
        Break(Camera.main ? Camera.main.transform.forward : transform.forward);
    }

    public void Break(Vector3 push)
    {
        if (broken) return;
        broken = true;

        var rend = GetComponentInChildren<Renderer>();
        Bounds b = rend ? rend.bounds : new Bounds(transform.position, Vector3.one);
        Material mat = debrisMaterial ? debrisMaterial : (rend ? rend.sharedMaterial : null);

        // Debris spawns inside the object's bounds, and the object is only destroyed at the end of
        // the frame, so its colliders are turned off first.
        foreach (var c in GetComponentsInChildren<Collider>()) c.enabled = false;

        // Cube size is half the smallest bounds extent plus 0.12, clamped to 0.12–0.45. For
        // example, a smallest extent of 0.4 gives 0.32, and 2 gives 1.12, which clamps to 0.45.
        float size = Mathf.Clamp(Mathf.Min(b.size.x, b.size.y, b.size.z) * 0.5f + 0.12f, 0.12f, 0.45f);
        var player = UnityEngine.Object.FindAnyObjectByType<CharacterController>();

        for (int i = 0; i < debris; i++)
        {
            var p = GameObject.CreatePrimitive(PrimitiveType.Cube); p.name = "Debris";
            p.transform.position = new Vector3(UnityEngine.Random.Range(b.min.x, b.max.x),
                UnityEngine.Random.Range(b.min.y, b.max.y), UnityEngine.Random.Range(b.min.z, b.max.z));
            p.transform.rotation = UnityEngine.Random.rotation;
            p.transform.localScale = Vector3.one * size * UnityEngine.Random.Range(0.5f, 1.2f);
            if (mat) p.GetComponent<Renderer>().sharedMaterial = mat;
            p.layer = 2;
            // Keeps debris from colliding with the player's character.
            if (player) Physics.IgnoreCollision(p.GetComponent<Collider>(), player);

            var rb = p.AddComponent<Rigidbody>();
            rb.mass = 0.3f;
            // A forward speed of 4–9 along push, plus up to 3 in a random direction, plus 2
            // upward. A zero push normalizes to zero, which leaves only the random part and the
            // lift.
            rb.linearVelocity = push.normalized * UnityEngine.Random.Range(4f, 9f) +
                                UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * 2f;
            rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 10f;
            Destroy(p, debrisLife);
        }

        var pc = UnityEngine.Object.FindAnyObjectByType<RavePlayerController>();
        if (pc) pc.fireCharge = Mathf.Min(5f, pc.fireCharge + fireBonus);

        // Destroy is deferred, so Broken subscribers still see a live object.
        Broken?.Invoke(this);
        Destroy(gameObject);
    }
}
