/*
 * Tracks hit points. Each hit taken while alive raises OnDamaged and adds score, and when HP first
 * reaches zero OnBroken is raised and the object may destroy itself.
 */
using UnityEngine;
using UnityEngine.Events;

public class Damageable : MonoBehaviour
{
    [SerializeField] protected float _hp = 100f;
    [SerializeField] private bool _destroyOnBroken = false;

    protected float _startHP;

    public UnityEvent OnDamaged;
    public UnityEvent OnBroken;

    protected void Awake()
    {
        _startHP = _hp;
    }

    public void GetDamage(float damage)
    {
        // Once broken, further hits are ignored, scoring included.
        if (_hp <= 0) return;

        _hp -= damage;

        OnDamaged.Invoke();

        if (_hp <= 0)
        {
            Broken();
        }

        ScoreManager.AddScore((int)damage, transform);
    }

    private void Broken()
    {
        OnBroken.Invoke();
        if (_destroyOnBroken)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        OnDamaged.RemoveAllListeners();
        OnBroken.RemoveAllListeners();
    }
}
