/*
 * Places a spike trap on the top surface of the highest tile in the cursor's column, then runs one
 * timed cycle: spikes extend, deal damage over time, retract, and the object destroys itself. Cast
 * chooses the spot and starts the cycle; the coroutine opens and closes the damage window by
 * toggling the trigger collider and _canDealDamage. The trigger callbacks track which Damageable
 * targets are inside, and Update damages them at a fixed interval while the window is open. A spot
 * that already has spikes, or a column with no tile, destroys the new instance at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SpikesAbility : DamageAbility
{
    [Header("Spikes Timing & Motion")]
    [Tooltip("Время, за которое шипы резко вылетают вверх")]
    [SerializeField] private float _extendDuration = 0.1f;
    [Tooltip("Сколько времени шипы стоят в верхнем положении и наносят урон")]
    [SerializeField] private float _activeDuration = 2f;
    [Tooltip("Время, за которое шипы плавно убираются обратно под землю")]
    [SerializeField] private float _retractDuration = 0.5f;
    [Tooltip("Высота, на которую дочерние шипы поднимаются по локальной оси Y")]
    [SerializeField] private float _extendHeight = 1f;

    [Header("Links")]
    [Tooltip("Сюда перетащите все дочерние объекты-шипы, которые будут двигаться вверх/вниз")]
    [SerializeField] private Transform[] _spikeVisuals;

    /// <summary>
    /// Each tick deals _damage times this interval, so _damage is damage per second: 10 damage with
    /// 0.1 seconds deals 1 per tick.
    /// </summary>
    [Header("Damage Over Time")]
    [SerializeField] private float _damageInterval = 0.1f;

    private BoxCollider2D _triggerCollider;
    /// <summary>
    /// Holds each Damageable at most once; entries are added on trigger enter, removed on exit, and
    /// emptied when the window closes.
    /// </summary>
    private List<Damageable> _targetsInSpikes = new List<Damageable>();
    private float _damageTimer;
    private bool _canDealDamage;

    private void Awake()
    {
        // The trigger stays off until the spikes are fully up; physics queries ignore disabled
        // colliders, so Cast's spike check does not find this instance.
        _triggerCollider = GetComponent<BoxCollider2D>();
        if (_triggerCollider != null) _triggerCollider.enabled = false;
    }

    public override void Cast(Vector3 mouseWorldPosition, Transform container)
    {
        // Without a level map there is nowhere to place the trap, so the instance removes itself.
        if (Links.LevelMap == null)
        {
            Destroy(gameObject);
            return;
        }

        Vector3Int mouseCell = Links.LevelMap.WorldToCell(mouseWorldPosition);
        int targetX = mouseCell.x;

        bool tileFound = false;
        Vector3Int foundTilePosition = Vector3Int.zero;

        // Scans from y 25 down to -25; the first hit is the highest tile in the cursor's column.
        for (int y = 25; y >= -25; y--)
        {
            Vector3Int checkPos = new Vector3Int(targetX, y, 0);
            if (Links.LevelMap.HasTile(checkPos))
            {
                foundTilePosition = checkPos;
                tileFound = true;
                break;
            }
        }

        if (tileFound)
        {
            Vector3 tileCenter = Links.LevelMap.GetCellCenterWorld(foundTilePosition);
            float tileExtentY = Links.LevelMap.cellSize.y * 0.5f;
            float tileSurfaceY = tileCenter.y + tileExtentY;

            // Probes 0.1 above the surface for another SpikesAbility so that two traps cannot
            // share one spot.
            Collider2D[] allColliders = Physics2D.OverlapPointAll(new Vector2(tileCenter.x, tileSurfaceY + 0.1f));
            foreach (var col in allColliders)
            {
                if (col != null && col.GetComponentInParent<SpikesAbility>() != null)
                {
                    Debug.LogWarning("[Абилка] В этой точке уже установлены шипы!");
                    Destroy(gameObject);
                    return;
                }
            }

            float mapZ = Links.LevelMap.transform.position.z;
            // Sets the trap on the tile's top edge at the map's Z, then parents it to the
            // container passed in by the caller.
            transform.position = new Vector3(tileCenter.x, tileSurfaceY, mapZ);
            transform.SetParent(container);

            StartCoroutine(SpikesLifecycleRoutine());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Nothing to do outside the damage window or with no targets; the timer keeps its value
        // meanwhile.
        if (!_canDealDamage || _targetsInSpikes.Count == 0) return;

        _damageTimer += Time.deltaTime;
        if (_damageTimer >= _damageInterval)
        {
            // Reset to zero rather than reduced, so time beyond the interval is not carried into
            // the next tick.
            _damageTimer = 0f;

            // Walks backwards so entries whose objects were destroyed can be removed during the
            // loop.
            for (int i = _targetsInSpikes.Count - 1; i >= 0; i--)
            {
                Damageable target = _targetsInSpikes[i];
                if (target != null)
                {
                    float tickDamage = _damage * _damageInterval;
                    target.GetDamage(tickDamage);
                }
                else
                {
                    _targetsInSpikes.RemoveAt(i);
                }
            }
        }
    }

    private IEnumerator SpikesLifecycleRoutine()
    {
        // Records each spike's resting local position and a target _extendHeight above it; null
        // slots are skipped here and in both moves.
        Vector3[] startPositions = new Vector3[_spikeVisuals.Length];
        Vector3[] targetPositions = new Vector3[_spikeVisuals.Length];

        for (int i = 0; i < _spikeVisuals.Length; i++)
        {
            if (_spikeVisuals[i] != null)
            {
                startPositions[i] = _spikeVisuals[i].localPosition;
                targetPositions[i] = startPositions[i] + new Vector3(0f, _extendHeight, 0f);
            }
        }

        float elapsed = 0f;
        // Vector3.Lerp clamps its ratio, so the final frame, where elapsed may overshoot, lands
        // exactly on the target.
        while (elapsed < _extendDuration)
        {
            elapsed += Time.deltaTime;
            float lerpRatio = elapsed / _extendDuration;

            for (int i = 0; i < _spikeVisuals.Length; i++)
            {
                if (_spikeVisuals[i] != null)
                {
                    _spikeVisuals[i].localPosition = Vector3.Lerp(startPositions[i], targetPositions[i], lerpRatio);
                }
            }
            yield return null;
        }

        // Damage starts only once the spikes are up; the collider and the flag switch together.
        if (_triggerCollider != null) _triggerCollider.enabled = true;
        _canDealDamage = true;

        yield return new WaitForSeconds(_activeDuration);

        _canDealDamage = false;
        if (_triggerCollider != null) _triggerCollider.enabled = false;
        // Emptied so that no target stays listed after the window closes, even one that never
        // triggered an exit.
        _targetsInSpikes.Clear();

        elapsed = 0f;
        while (elapsed < _retractDuration)
        {
            elapsed += Time.deltaTime;
            float lerpRatio = elapsed / _retractDuration;

            for (int i = 0; i < _spikeVisuals.Length; i++)
            {
                if (_spikeVisuals[i] != null)
                {
                    _spikeVisuals[i].localPosition = Vector3.Lerp(targetPositions[i], startPositions[i], lerpRatio);
                }
            }
            yield return null;
        }

        // The object lives for exactly one cycle.
        Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only colliders that carry Damageable themselves are tracked, so separate colliders of
        // one character are tracked and damaged separately.
        if (collision.TryGetComponent<Damageable>(out Damageable target))
        {
            if (!_targetsInSpikes.Contains(target))
            {
                _targetsInSpikes.Add(target);
                Debug.Log($"[Шипы] Конечность {collision.name} наступила на ловушку. Начинаем DoT-урон.");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.TryGetComponent<Damageable>(out Damageable target))
        {
            if (_targetsInSpikes.Contains(target))
            {
                _targetsInSpikes.Remove(target);
            }
        }
    }
}
