using System;
using UnityEngine;

// Герой от первого лица: обзор мышью, ходьба (акт 1) и бег (акт 2), удар, заряд огня и смерть.
[RequireComponent(typeof(CharacterController))]
public class RavePlayerController : MonoBehaviour
{
    public static event Action<GameObject> OnHitInteractable;
    public static event Action OnPlayerDeath;

    public float mouseSensitivity = 2f;
    [Range(0, 5)] public float fireCharge = 5f;
    public float eyeHeight = 0.7f;
    public int currentAct = 1;                  // 1 — ломка, шаг; 2 — погоня, бег
    public float currentSpeed;                  // м/с по горизонтали, пишет контроллер
    public float drainRate = 5f / 40f;          // заряд в секунду: от полного до нуля за 40 с

    float walkSpeed = 1.2f, runSpeed = 9.5f, jumpSpeed = 5f, gravity = 20f, punchRange = 2.5f;
    CharacterController cc;
    Transform cam;
    float yaw, pitch, vy;
    bool dead;

    void Awake() { cc = GetComponent<CharacterController>(); }

    // камера ищется в Start: у собранного кодом игрока она появляется после AddComponent
    void Start()
    {
        var c = GetComponentInChildren<Camera>();
        if (!c) c = Camera.main;
        cam = c ? c.transform : null;
        if (cam) cam.localPosition = new Vector3(0f, eyeHeight, 0f);
        SyncLook();
    }

    void OnDisable() { currentSpeed = 0f; }    // катсцена забрала управление

    // взгляд продолжается с того места, где его оставила катсцена
    public void SyncLook()
    {
        var f = transform.rotation * Vector3.forward;
        yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
        pitch = 0f;
        if (!cam) return;
        var l = cam.localRotation * Vector3.forward;
        pitch = Mathf.Clamp(-Mathf.Atan2(l.y, Mathf.Sqrt(l.x * l.x + l.z * l.z)) * Mathf.Rad2Deg, -85f, 85f);
    }

    void Update()
    {
        if (dead) return;
        if (GameUI.InputBlocked) { if (cam) cam.localRotation = Quaternion.Euler(pitch, 0f, 0f); return; } // взгляд стоит, качка режиссёра не копится
        float dt = Time.deltaTime;

        // обзор: задаётся заново каждый кадр, качку и тряску режиссёр добавляет в LateUpdate
        yaw += Input.GetAxis("Mouse X") * mouseSensitivity;
        pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * mouseSensitivity, -85f, 85f);
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        if (cam) cam.localRotation = Quaternion.Euler(pitch, 0f, 0f);

        // ходьба / бег с гравитацией
        if (cc.enabled)
        {
            var input = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));
            if (input.sqrMagnitude > 1f) input = input.normalized;
            var move = transform.rotation * input * (currentAct == 2 ? runSpeed : walkSpeed);
            if (cc.isGrounded)
            {
                if (vy < 0f) vy = -2f;                       // прижать к полу
                if (Input.GetKeyDown(KeyCode.Space)) vy = jumpSpeed;
            }
            vy -= gravity * dt;
            var before = transform.position;
            cc.Move((move + Vector3.up * vy) * dt);
            var d = transform.position - before; d.y = 0f;
            currentSpeed = dt > 0f ? d.magnitude / dt : 0f;
        }
        else currentSpeed = 0f;

        if (currentAct != 2) return;

        // удар: короткий луч из камеры (~4 — мимо слоя Ignore Raycast с обломками), объект коллайдера — в Breakable
        if (cam && Input.GetMouseButtonDown(0)
            && Physics.Raycast(cam.position, cam.forward, out var hit, punchRange, ~4, QueryTriggerInteraction.Ignore))
            OnHitInteractable?.Invoke(hit.collider.gameObject);

        // огонь гаснет; на нуле — смерть, управление кончается
        fireCharge = Mathf.Max(0f, fireCharge - drainRate * dt);
        if (fireCharge <= 0f)
        {
            dead = true; currentSpeed = 0f;
            OnPlayerDeath?.Invoke();
        }
    }
}
