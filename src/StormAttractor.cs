using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pulls rigidbodies inside the circular trigger toward its centre with quadratic falloff. Bonfires
/// entering the zone are put out.
/// </summary>
public class StormAttractor : MonoBehaviour
{
    [Header("Attraction Settings")]
    [Tooltip("Максимальная сила притяжения в самом центре урагана")]
    [SerializeField] private float _maxPullForce = 25f;
    
    [Tooltip("Тип приложения силы. Для аркадного затягивания отлично подходит Force (постоянное давление)")]
    [SerializeField] private ForceMode2D _forceMode = ForceMode2D.Force;

    private CircleCollider2D _triggerCollider;
    
    // Список всех объектов, попавших в зону аттрактора
    private readonly List<Rigidbody2D> _trackedBodies = new List<Rigidbody2D>();

    private void Awake()
    {
        // Получаем триггерную зону аттрактора
        _triggerCollider = GetComponent<CircleCollider2D>();
        if (_triggerCollider == null || !_triggerCollider.isTrigger)
        {
            Debug.LogError("[Шторм] На объекте аттрактора должен быть CircleCollider2D в режиме Is Trigger!");
        }
    }

    private void FixedUpdate()
    {
        // 1. Очистка списка от объектов, которые уже уничтожены
        for (int i = _trackedBodies.Count - 1; i >= 0; i--)
        {
            // Destroyed bodies compare equal to null and are dropped. Iterating backwards keeps
            // RemoveAt from skipping entries.
            if (_trackedBodies[i] == null)
            {
                _trackedBodies.RemoveAt(i);
            }
        }

        // 2. Вычисление параметров центра и границ зоны
        Vector2 centerPosition = transform.position;
        // The radius is scaled by X only. It falls back to 1 when no collider was found.
        float pullRadius = _triggerCollider != null ? _triggerCollider.radius * transform.lossyScale.x : 1f;

        // 3. Тяга к центру для всех, кто остался в списке
        foreach (Rigidbody2D body in _trackedBodies)
        {
            if (body == null) continue;

            Vector2 bodyPosition = body.position;
            Vector2 directionToCenter = centerPosition - bodyPosition;
            float distance = directionToCenter.magnitude;

            // Если объект подошел вплотную к центру — не тянем, чтобы не делить на почти нулевую дистанцию
            if (distance <= 0.05f)
            {
                continue; 
            }

            // Нормализуем направление вручную, используя уже посчитанную дистанцию
            Vector2 normalizedDirection = directionToCenter / distance;

            // Считаем коэффициент силы: у края радиуса 0, в самом центре 100%
            float strengthFactor = Mathf.Clamp01(1f - (distance / pullRadius));

            // Применяем квадратичный спад, чтобы сила резко нарастала к центру
            float finalPullPower = (strengthFactor * strengthFactor) * _maxPullForce;

            // ПРИМЕНЯЕМ ЧИСТУЮ ТЯГУ (unitDirection * magnitude)
            body.AddForce(normalizedDirection * finalPullPower, _forceMode);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Если в зону урагана попал Костер — он мгновенно затухает
        if (collision.TryGetComponent<BonfireController>(out BonfireController bonfire))
        {
            // The bonfire check runs whether or not the collider has a rigidbody.
            bonfire.ExtinguishBonfire();
            Debug.Log($"[Шторм] Порыв урагана затушил костер: {collision.name}");
        }

        // Если в зону попал физический объект с Rigidbody2D и он еще не добавлен в список
        if (collision.attachedRigidbody != null && !_trackedBodies.Contains(collision.attachedRigidbody))
        {
            _trackedBodies.Add(collision.attachedRigidbody);
            
            // Если в зону попал Челик — пишем об этом в лог
            if (collision.TryGetComponent<CheliksAI>(out CheliksAI human))
            {
                Debug.Log($"[Шторм] Челик {collision.name} попал в зону урагана!");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Если объект вылетел за пределы радиуса — деактивируем тягу
        if (collision.attachedRigidbody != null && _trackedBodies.Contains(collision.attachedRigidbody))
        {
            // Bodies that leave are removed, so they no longer receive the pull.
            _trackedBodies.Remove(collision.attachedRigidbody);
        }
    }
}
