/*
 * Slides an object along dir at speed, wrapping back every range units from origin. A preset
 * origin lets a car start partway along its route.
 */
using UnityEngine;

public class CityCar : MonoBehaviour
{
    public Vector3 dir = Vector3.forward;
    public float speed = 9f, range = 100f;
    public Vector3 origin;
    public bool hasOrigin;
    float travelled;

    void Start()
    {
        if (!hasOrigin) { origin = transform.position; hasOrigin = true; }
        travelled = Vector3.Dot(transform.position - origin, dir);
    }

    void Update()
    {
        travelled += speed * Time.deltaTime;
        // Subtracting instead of resetting keeps the overshoot: 101 with a range of 100 becomes 1.
        if (travelled > range) travelled -= range;
        transform.position = origin + dir * travelled;
    }
}
