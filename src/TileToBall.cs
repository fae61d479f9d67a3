/*
 * Turns the highest tile in the cursor's column into a rolling ball. Cast removes that tile from
 * the map and puts this object at its centre; the ball then moves sideways at a fixed speed, turns
 * at walls, and shrinks until it is destroyed. Each CheliksAI it touches is hit once, with damage
 * and push both scaled by the ball's current size. Cast refuses columns with a Rocket or
 * BonfireController above the surface, and columns with no tile. _isInitialized lets Start pick a
 * direction only when Cast has not.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileToBall : DamageAbility
{
    [Header("Movement Settings")]
    [SerializeField] private float _moveSpeed = 8f;
    /// <summary>
    /// Layers treated as walls, both for choosing the starting direction and for turning on
    /// contact.
    /// </summary>
    [SerializeField] private LayerMask _groundLayer;

    /// <summary>
    /// Seconds until destruction; over this time the scale shrinks linearly toward _minScaleLimit
    /// times the starting scale.
    /// </summary>
    [Header("Life Cycle & Shrinking")]
    [SerializeField] private float _lifetime = 6f;
    [SerializeField] private float _minScaleLimit = 0.2f;

    [Header("Combat Settings")]
    [SerializeField] private float _basePushForce = 20f;

    private Rigidbody2D _rb;
    private float _directionX;
    private Vector3 _initialScale;
    private float _lifeTimer;
    private bool _isInitialized;

    private readonly HashSet<Damageable> _damagedTargets = new HashSet<Damageable>();
    /// <summary>
    /// Keyed by the CheliksAI root rather than the Damageable, so one ball hits a character only
    /// once even if several of its colliders enter.
    /// </summary>
    private readonly HashSet<CheliksAI> _damagedCheliksRoots = new HashSet<CheliksAI>();

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Taken from the prefab before any shrinking; the shrink, damage and push ratios are all
        // measured against it.
        _initialScale = transform.localScale;
    }

    public override void Cast(Vector3 mouseWorldPosition, Transform container)
    {
        if (Links.LevelMap == null)
        {
            Destroy(gameObject);
            return;
        }

        Vector3Int mouseCell = Links.LevelMap.WorldToCell(mouseWorldPosition);
        int targetX = mouseCell.x;

        bool tileFound = false;
        Vector3Int foundTilePosition = Vector3Int.zero;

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
            float tileSizeHalfY = Links.LevelMap.cellSize.y * 0.5f;
            float tileSurfaceY = tileCenter.y + tileSizeHalfY;

            // Checks up to 1.5 units above the surface; the first collider hit decides, and only a
            // Rocket or BonfireController refuses the cast.
            RaycastHit2D upHit = Physics2D.Raycast(new Vector2(tileCenter.x, tileSurfaceY + 0.1f), Vector2.up, 1.5f);
            if (upHit.collider != null)
            {
                if (upHit.collider.GetComponentInParent<Rocket>() != null || upHit.collider.GetComponentInParent<BonfireController>() != null)
                {
                    Debug.LogWarning("[Абилка] Запрещено разрушать ландшафт под ракетой или костром!");
                    Destroy(gameObject);
                    return;
                }
            }

            transform.position = tileCenter;
            transform.SetParent(container);

            // Removing the tile opens the gap the ball rolls out of; SyncTransforms applies the
            // moved transform to physics before the wall raycasts in DetermineInitialDirection.
            Links.LevelMap.SetTile(foundTilePosition, null);
            Physics2D.SyncTransforms();

            DetermineInitialDirection();
            _isInitialized = true;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Cast runs right after instantiation, before Start, so this picks a direction only when
        // Cast did not finish placing the ball.
        if (!_isInitialized)
        {
            DetermineInitialDirection();
        }
    }

    private void Update()
    {
        HandleShrinking();
    }

    private void FixedUpdate()
    {
        if (_rb != null)
        {
            // Horizontal speed is forced every physics step; vertical velocity is left to the
            // physics simulation.
            _rb.linearVelocity = new Vector2(_directionX * _moveSpeed, _rb.linearVelocity.y);
        }
    }

    /// <summary>
    /// Looks one unit each way for ground. Open on both sides picks a side at random; a wall only
    /// on the right goes left; any other case, including walls on both sides, goes right.
    /// </summary>
    private void DetermineInitialDirection()
    {
        RaycastHit2D rightHit = Physics2D.Raycast(transform.position, Vector2.right, 1.0f, _groundLayer);
        RaycastHit2D leftHit = Physics2D.Raycast(transform.position, Vector2.left, 1.0f, _groundLayer);

        bool hasRightWall = rightHit.collider != null;
        bool hasLeftWall = leftHit.collider != null;

        if (!hasRightWall && !hasLeftWall)
        {
            _directionX = Random.value > 0.5f ? 1f : -1f;
        }
        else if (hasRightWall && !hasLeftWall)
        {
            _directionX = -1f;
        }
        else
        {
            _directionX = 1f;
        }
    }

    private void HandleShrinking()
    {
        _lifeTimer += Time.deltaTime;
        // With a 6-second lifetime and a 0.2 limit, after 3 seconds progress is 0.5 and the scale
        // is 0.6 of the start; at 6 seconds it reaches 0.2 and the ball is destroyed.
        float progress = _lifeTimer / _lifetime;

        transform.localScale = Vector3.Lerp(_initialScale, _initialScale * _minScaleLimit, progress);

        if (progress >= 1f || transform.localScale.x <= _initialScale.x * _minScaleLimit)
        {
            Destroy(gameObject);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Layer-mask test: only ground-layer collisions can turn the ball.
        if ((_groundLayer.value & (1 << collision.gameObject.layer)) != 0)
        {
            foreach (var contact in collision.contacts)
            {
                // Only a mostly horizontal normal counts as a wall, so floor contacts leave the
                // direction unchanged; the ball takes the sign of the normal's X.
                if (Mathf.Abs(contact.normal.x) > 0.7f)
                {
                    _directionX = contact.normal.x > 0f ? 1f : -1f;
                    break;
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Finds the character root from the touched collider, which may belong to a child object.
        CheliksAI character = collision.GetComponentInParent<CheliksAI>();

        if (character != null && !_damagedCheliksRoots.Contains(character))
        {
            if (collision.TryGetComponent<Damageable>(out Damageable damageTarget))
            {
                _damagedCheliksRoots.Add(character);

                // Damage shrinks with the ball: 10 damage at half scale deals 5.
                float currentScaleRatio = transform.localScale.x / _initialScale.x;
                float adjustedDamage = _damage * currentScaleRatio;
                damageTarget.GetDamage(adjustedDamage);

                if (character.TryGetComponent<Rigidbody2D>(out Rigidbody2D rootRb))
                {
                    rootRb.linearVelocity = Vector2.zero;
                    // The direction (1, 0.7) normalizes to about (0.82, 0.57); with a push force
                    // of 20 at half scale, the root's velocity is replaced with one of 10 units
                    // per second.
                    Vector2 pushDirection = new Vector2(_directionX, 0.7f).normalized;
                    float adjustedPushSpeed = _basePushForce * currentScaleRatio;
                    rootRb.linearVelocity = pushDirection * adjustedPushSpeed;

                    Debug.Log($"[Шар] Удар по конечности {collision.name}. Урон нанесен суставу. Корневой {character.name} запущен со скоростью {adjustedPushSpeed}");
                }
            }
        }
    }
}
