/*
 * Lets the player smash Breakables by walking into them. Update keeps a smoothed horizontal speed,
 * and a sideways controller contact breaks any Breakable on the hit collider or its parents if the
 * player is fast enough or pressing a move key. The debris is pushed into the hit surface.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerBreaker : MonoBehaviour
{
    public float minSpeed = 4f;
    CharacterController cc;
    Vector3 lastPos;
    float speed;

    void Awake() { cc = GetComponent<CharacterController>(); lastPos = transform.position; }

    void Update()
    {
        Vector3 d = transform.position - lastPos; d.y = 0f;
        if (Time.deltaTime > 0f) speed = Mathf.Lerp(speed, d.magnitude / Time.deltaTime, 0.5f);
        lastPos = transform.position;
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Skips contacts whose normal is within about 46° of vertical, such as floors and
        // ceilings.
        if (hit.collider == null || Mathf.Abs(hit.normal.y) > 0.7f) return;
        var b = hit.collider.GetComponentInParent<Breakable>(); if (b == null) return;
        Vector3 input = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));
        if (speed >= minSpeed || input.sqrMagnitude > 0.1f) b.Break(-hit.normal);
    }
}
