using UnityEngine;

public sealed class EnemyChase : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 2f;

    private Transform _target;

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    private void Update()
    {
        if (!_target) return;

        transform.position = Vector3.MoveTowards(transform.position, _target.position, moveSpeed * Time.deltaTime);
    }

    /// <summary>
    /// The spawner and GameFlowManager register each enemy; it leaves the registry itself when it
    /// is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (EnemyRegistry.Instance) EnemyRegistry.Instance.Unregister(this);
    }
}
