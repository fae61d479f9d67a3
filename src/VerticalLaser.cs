/*
 * Drops a vertical laser from a fixed height down to the first ground below, flashes it wide,
 * fades it out, and then destroys it. Cast parents it to the container and lifts it to local Y 15,
 * keeping its X. Start then measures the beam length with a downward raycast and runs the
 * animation coroutine. The length is applied as the Y scale, which also stretches the trigger
 * collider downward. For as long as the object lives, Update damages every Damageable inside the
 * trigger at a fixed interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VerticalLaser : DamageAbility
{
    /// <summary>
    /// Beam length used when nothing on _groundLayer lies below within this distance.
    /// </summary>
    [SerializeField] private float _maxRayLength = 20f;
    /// <summary>
    /// Seconds to widen from zero to _maxFlashWidth; _rayActiveTime is the time to narrow back to
    /// zero while fading.
    /// </summary>
    [SerializeField] private float _rayActivationTime = 0.15f;
    [SerializeField] private float _rayActiveTime = 1f;
    [SerializeField] private AudioClip _castSound;

    [Header("Juice Settings")]
    [Tooltip("Абсолютная ширина лазера в пике вспышки (в юнитах Unity)")]
    [SerializeField] private float _maxFlashWidth = 1.5f;

    [Header("Collision Settings")]
    [SerializeField] private LayerMask _groundLayer;

    /// <summary>
    /// _damage is per second: 10 damage every 0.1 seconds deals 1 per tick.
    /// </summary>
    [Header("Damage Over Time")]
    [SerializeField] private float _damageInterval = 0.1f;

    private float _damageTimer;
    private BoxCollider2D _laserCollider;
    /// <summary>
    /// The object's own renderer plus those of its direct children; all of them fade together.
    /// </summary>
    private List<SpriteRenderer> SRs = new List<SpriteRenderer>();
    private float _targetLaserLength;
    private List<Damageable> _targetsInLaser = new List<Damageable>();

    private void Awake()
    {
        _laserCollider = GetComponent<BoxCollider2D>();
        SRs.Add(GetComponent<SpriteRenderer>());
        foreach(Transform child in transform)
        {
            if(child.TryGetComponent<SpriteRenderer>(out var spriteRenderer)) SRs.Add(spriteRenderer);
        }
    }

    private void Start()
    {
        // Start runs after Cast, so the raycast begins from the raised position.
        CalculateLaserLength();
        StartCoroutine(ArcadeLaserAnimation());
    }

    public override void Cast(Vector3 mouseWorldPosition, Transform container)
    {
        transform.SetParent(container);
        transform.localPosition = new Vector3(transform.localPosition.x, 15f, transform.localPosition.z);
    }

    private void CalculateLaserLength()
    {
        // Length is the distance to the first ground hit, or the maximum when nothing is hit.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, _maxRayLength, _groundLayer);
        _targetLaserLength = (hit.collider != null) ? hit.distance : _maxRayLength;

        if (_laserCollider != null)
        {
            // A unit-tall box whose top sits at the pivot; the Y scale later set to the beam
            // length stretches it down by that many local units.
            _laserCollider.size = new Vector2(_laserCollider.size.x, 1f);
            _laserCollider.offset = new Vector2(_laserCollider.offset.x, -0.5f);
        }
    }

    private void Update()
    {
        // There is no separate damage window, so damage runs during the whole animation whenever
        // targets overlap.
        if (_targetsInLaser.Count == 0) return;

        _damageTimer += Time.deltaTime;
        if (_damageTimer >= _damageInterval)
        {
            _damageTimer = 0f;

            for (int i = _targetsInLaser.Count - 1; i >= 0; i--)
            {
                if (_targetsInLaser[i] != null)
                {
                    float tickDamage = _damage * _damageInterval;
                    _targetsInLaser[i].GetDamage(tickDamage);
                }
                else
                {
                    _targetsInLaser.RemoveAt(i);
                }
            }
        }
    }

    private IEnumerator ArcadeLaserAnimation()
    {
        AudioManager.PlaySFX(_castSound, transform.position, 1f, 0.05f);

        // Starts zero wide at full length, so only the width animates.
        transform.localScale = new Vector3(0f, _targetLaserLength, transform.localScale.z);

        float elapsed = 0f;

        while (elapsed < _rayActivationTime)
        {
            elapsed += Time.deltaTime;
            float widthRatio = elapsed / _rayActivationTime;
            // Mathf.Lerp clamps its ratio, so an overshooting final frame gives exactly
            // _maxFlashWidth.
            float currentWidth = Mathf.Lerp(0f, _maxFlashWidth, widthRatio);

            transform.localScale = new Vector3(currentWidth, _targetLaserLength, transform.localScale.z);
            yield return null;
        }

        elapsed = 0f;

        while (elapsed < _rayActiveTime)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / _rayActiveTime;

            // Width and alpha both go from full to zero over the same period; halfway through, the
            // beam is half width and half transparent.
            float currentWidth = Mathf.Lerp(_maxFlashWidth, 0f, progress);
            transform.localScale = new Vector3(currentWidth, _targetLaserLength, transform.localScale.z);

            foreach (SpriteRenderer SR in SRs)
            {
                if (SR != null)
                {
                    Color currentColor = SR.color;
                    currentColor.a = Mathf.Lerp(1f, 0f, progress);
                    SR.color = currentColor;
                }
            }
            yield return null;
        }

        Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent<Damageable>(out Damageable target))
        {
            // The Contains check keeps each target listed once.
            if (!_targetsInLaser.Contains(target))
            {
                _targetsInLaser.Add(target);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.TryGetComponent<Damageable>(out Damageable target))
        {
            if (_targetsInLaser.Contains(target))
            {
                _targetsInLaser.Remove(target);
            }
        }
    }
}
