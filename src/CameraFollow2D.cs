/*
 * Eases this object each frame toward the target's position plus offset. It runs after all Update
 * movement, so the camera trails the target without jitter.
 */
using UnityEngine;

public sealed class CameraFollow2D : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private float smoothTime = 0.12f;
    [SerializeField] private Vector3 offset = new Vector3(0f, 0f, -10f);

    private Vector3 _velocity;

    private void LateUpdate()
    {
        if (!target) return;

        var desired = target.position + offset;
        transform.position = Vector3.SmoothDamp(transform.position, desired, ref _velocity, smoothTime);
    }
}
