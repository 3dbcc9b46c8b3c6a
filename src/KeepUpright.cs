using UnityEngine;

public class KeepUpright : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 worldOffset = new Vector3(0f, -0.15f, 0f);
    [SerializeField] private bool lockRotation = true;

    // Allows the target to be set at runtime
    public void Init(Transform t)
    {
        target = t;
    }

    /// <summary>
    /// Runs after movement updates so the follower reads the target's final position for this
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        // A destroyed or unset target leaves this object where it last was.
        if (!target) return;

        transform.position = target.position + worldOffset;

        // This cancels any rotation inherited from a rotating parent
        if (lockRotation)
            transform.rotation = Quaternion.identity;
    }
}
