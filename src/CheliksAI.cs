using UnityEngine;

/// <summary>
/// Runs right on its own, jumps walls and gaps, and climbs walls. Injured leg and arm segments slow
/// it and can make jumps fail. The STATE_ values must match the integer "State" parameter in the
/// Animator.
/// </summary>
public class CheliksAI : MonoBehaviour
{
    [Header("Values")]
    [SerializeField] private float _moveSpeed = 2f;
    [SerializeField] private float _climbSpeed = 3f; // Отдельная скорость лазания
    [SerializeField] private float _acceleration = 50f;
    [SerializeField] private float _jumpPowerUp = 9f;
    [SerializeField] private float _jumpPowerRight = 9f;
    [SerializeField] private float _headRayLength = 0.5f;
    /// <summary>
    /// Compared against Time.unscaledTime, so the cooldown is the same at any timeScale.
    /// </summary>
    [SerializeField] private float _jumpCooldown = 0.15f; // "Фантомное" анти-дребезг окошко в секундах

    [SerializeField] private float _landDuration = 0.15f; // Длительность состояния приземления
    [SerializeField] private float _minFallSpeedToLand = 5f; // Порог падения для проигрывания анимации приземления

    [Header("Leg Injuries")]
    [Range(0f, 1f)]
    [SerializeField] private float _speedPenaltyPerLegSegment = 0.2f; // Штраф за часть бодипарта ноги

    [Range(0f, 100f)]
    [SerializeField] private float _jumpFailChanceTwoInjuries = 30f; // Шанс ошибки (в ПРОЦЕНТАХ) при ранах на 2 частях

    [SerializeField] private int _score_legs = 100;

    [Header("Arm Injuries")]
    [Range(0f, 1f)]
    [SerializeField] private float _speedPenaltyPerArmSegment = 0.2f; // Штраф за часть бодипарта руки

    [SerializeField] private int _score_arms = 100;

    [Header("Stuck Protection")]
    [SerializeField] private float _stuckCheckDuration = 1f;
    [SerializeField] private float _stuckSpeedThreshold = 0.1f;

    [Header("Links")]
    [SerializeField] private Transform _wallPivot;
    [SerializeField] private Transform _groundPivot;
    [SerializeField] private Transform _holesPivot;

    [SerializeField] private float _deathExplosionForce = 3f;
    [SerializeField] private int _score_death = 1000;
    [Header("Death Settings")]
    [SerializeField] private GameObject[] _bodySegments;
    [SerializeField] private AudioClip _deathSound;

    [Header("Other")]
    [SerializeField] private LayerMask _raycastFilter;

    private Rigidbody2D _rb;
    private Animator _animator;
    private float _nextJumpTime;
    private float _initialGravityScale;
    private bool _isClimbing;
    private bool _wasGrounded;

    private float _landEndTime;
    private float _lastVerticalSpeed;
    private float _stuckTimer;

    // === СИСТЕМА СТИКИ-ЗАХВАТА ===
    private float _climbStickyTimer;

    // === СИСТЕМА ТРАВМ ===
    private int _injuredLegSegments;
    private int _injuredArmSegments; // Счетчик поврежденных сегментов рук

    // Внутренний индикатор неудачного прыжка в текущем кадре
    private bool _lastJumpFailedThisFrame;

    // Константы состояний (синхронизированы с Animator параметром State)
    private const int STATE_IDLE = 0;
    private const int STATE_RUNIN = 1;
    private const int STATE_JUMP = 2;
    private const int STATE_FALLIN = 3;
    private const int STATE_CLIMB = 4;
    private const int STATE_LAND = 5;

    // Кэшируем хэш строки параметра аниматора для оптимизации производительности
    private static readonly int StateParam = Animator.StringToHash("State");

    private int _lastState = -1; // Кэшируем предыдущее состояние для контроля вызовов аниматора

    /// <summary>
    /// Gravity scale is recorded once, because climbing sets it to zero and ExitClimbMode restores
    /// this value.
    /// </summary>
    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        _animator = GetComponent<Animator>();
        _initialGravityScale = _rb.gravityScale;
    }

    private void Update()
    {
        // Сброс состояния неудачного прыжка перед началом нового кадра
        _lastJumpFailedThisFrame = false;

        // Order matters. JumpHandler sets _lastJumpFailedThisFrame, and CheckWallClimbState reads
        // it later in this same frame.
        JumpHandler();
        CheckWallClimbState();
        UpdateAnimationState();
        CheckIfStuck();
    }

    private void FixedUpdate()
    {
        Run();
        _lastVerticalSpeed = _rb.linearVelocity.y;
    }

    // === ПУБЛИЧНЫЕ МЕТОДЫ ТРАВМ ===

    /// <summary>
    /// Вызывается при попадании в повреждаемый бодипарт ноги (плечи ног, колени, стопы)
    /// </summary>
    public void InjuryLegSegment()
    {
        // Capped at 4. Four injured leg segments make every jump fail and allow climbing while
        // grounded. With a 0.2 penalty the run speed drops to 1 - 4 * 0.2 = 0.2 of normal.
        _injuredLegSegments = Mathf.Clamp(_injuredLegSegments + 1, 0, 4);
        ScoreManager.AddScore(_score_legs, transform);
    }

    /// <summary>
    /// Вызывается при попадании в повреждаемый бодипарт руки (плечи рук, локти)
    /// </summary>
    public void InjuryArmSegment()
    {
        // Capped at 4. Four injured arm segments block climbing entirely.
        _injuredArmSegments = Mathf.Clamp(_injuredArmSegments + 1, 0, 4);
        ScoreManager.AddScore(_score_arms, transform);
    }

    /// <summary>
    /// Вызывается при попадании в критический бодипарт (голова или туловище)
    /// </summary>
    public void InjuryCritical(bool enlistScore = true)
    {
        // ExecuteDeath disables this component and calls Destroy, but Unity destroys the object
        // only at the end of the frame. So transform is still usable for the score and sound
        // below.
        ExecuteDeath();
        if (enlistScore)
        {
            ScoreManager.AddScore(_score_death, transform);
            ScoreManager.IncrementCombo();
        }
        AudioManager.PlaySFX(_deathSound, transform.position, 1f, 0.05f);
    }

    /// <summary>
    /// Запускает процедуру расчленения тела и отправки его сегментов в контейнер мусора
    /// </summary>
    private void ExecuteDeath()
    {
        // The body's own collider and rigidbody stop taking part in physics, so only the separated
        // segments fly apart.
        if (TryGetComponent<Collider2D>(out var bodyCollider))
        {
            bodyCollider.enabled = false;
        }

        _rb.simulated = false;

        if (_animator != null)
        {
            _animator.enabled = false;
        }

        // Once disabled, the spawner no longer counts this chelik as active, even before it is
        // destroyed.
        this.enabled = false;

        int garbageLayer = LayerMask.NameToLayer("Garbage");

        foreach (var segment in _bodySegments)
        {
            if (segment == null) continue;

            // Every non-null segment must carry a BodyPart component.
            segment.GetComponent<BodyPart>().SeparateFromBody();
            segment.layer = garbageLayer;
            // Moving segments out of this hierarchy is what lets them survive Destroy(gameObject)
            // below.
            segment.transform.SetParent(Links.GarbageContainer);


            if (!segment.TryGetComponent<Rigidbody2D>(out var segRb)) segRb = segment.AddComponent<Rigidbody2D>();
            segRb.bodyType = RigidbodyType2D.Dynamic;
            segRb.simulated = true;

            if (!segment.TryGetComponent<Collider2D>(out var segCol)) segCol = segment.AddComponent<BoxCollider2D>();
            segCol.enabled = true;
            segCol.isTrigger = false;


            // Y is always between 0.5 and 1.5, so pieces always fly upward. After normalizing, the
            // impulse always equals _deathExplosionForce; for example, (1, 0.5) becomes (0.894,
            // 0.447).
            Vector2 randomAngleDir = new Vector2(Random.Range(-1f, 1f), Random.Range(0.5f, 1.5f)).normalized;
            segRb.AddForce(randomAngleDir * _deathExplosionForce, ForceMode2D.Impulse);
        }

        Destroy(gameObject);
    }

    // === СИСТЕМА ЛАЗАНИЯ ===
    private void CheckWallClimbState()
    {
        // With four injured arm segments it cannot climb; if it is already on a wall it drops off.
        if (_injuredArmSegments >= 4)
        {
            if (_isClimbing) ExitClimbMode(hitsWall: false);
            return;
        }

        bool hitsWall = Physics2D.Raycast(_wallPivot.position, Vector2.right, _headRayLength, _raycastFilter);
        // Normally climbing starts only in the air. When grounded, it starts only if the legs
        // cannot jump at all or a jump roll failed this frame.
        bool requiresClimbOverride = _injuredLegSegments >= 4 || _lastJumpFailedThisFrame;

        if (hitsWall && (!GroundHandler() || requiresClimbOverride))
        {
            if (!_isClimbing)
            {
                _isClimbing = true;
                // Gravity is zeroed and velocity cleared on entry, so only the upward force in Run
                // drives the climb.
                _rb.gravityScale = 0f;
                _rb.linearVelocity = Vector2.zero;
            }

            // Refreshed every frame the wall is hit. It matters only when the body is grounded at
            // a wall without the override, in which case the climb ends 0.2 s after the last
            // refresh.
            _climbStickyTimer = Time.unscaledTime + 0.2f;
        }
        else if (_isClimbing)
        {
            // Стена закончилась или захват истек — перестаем лазать
            if (!hitsWall || Time.unscaledTime >= _climbStickyTimer)
            {
                // The ledge hop happens only when the wall has ended and the body is in the air.
                ExitClimbMode(hitsWall);
            }
        }
    }

    /// <summary>
    /// Выводит сущность из режима лазания и подталкивает ее на платформу, если она в воздухе у края стены
    /// </summary>
    private void ExitClimbMode(bool hitsWall)
    {
        _isClimbing = false;
        _rb.gravityScale = _initialGravityScale;

        if (!hitsWall && !GroundHandler())
        {
            // Worked example: move speed 2 with 2 injured leg segments gives a multiplier of 0.6,
            // so the forward impulse is 2 * 0.6 * 2 = 2.4.
            float legSpeedMultiplier = Mathf.Max(0.05f, 1f - (_injuredLegSegments * _speedPenaltyPerLegSegment));
            // Подбрасываем вверх силой прыжка и с двойной скоростью вперед
            _rb.AddForce(new Vector2(_moveSpeed * legSpeedMultiplier * 2f, _jumpPowerUp), ForceMode2D.Impulse);
        }
    }

    private void Run()
    {
        // The floor here is 0.05, while CheckIfStuck uses 0.1 and the animation uses 0.2.
        float legSpeedMultiplier = Mathf.Max(0.05f, 1f - (_injuredLegSegments * _speedPenaltyPerLegSegment));
        float currentMoveSpeed = _moveSpeed * legSpeedMultiplier;

        if (_isClimbing)
        {
            float armSpeedMultiplier = Mathf.Max(0.05f, 1f - (_injuredArmSegments * _speedPenaltyPerArmSegment));
            float currentClimbSpeed = _climbSpeed * armSpeedMultiplier;

            // === ЖЕСТКОЕ РАЗДЕЛЕНИЕ ВЕКТОРОВ ЛАЗАНИЯ ===
            // Твердо ограничиваем подъем по вертикали заданным скоростным лимитом
            if (_rb.linearVelocity.y < currentClimbSpeed)
            {
                // Force is added only below the cap, so velocity approaches the climb speed rather
                // than being set to it. With a fixed step of 0.02, 50 * 0.02 = 1 per step.
                _rb.AddForce(_acceleration * Time.fixedDeltaTime * Vector2.up, ForceMode2D.Force);
            }

            // Прижимаемся к стене
            _rb.AddForce(Vector2.right * 5f, ForceMode2D.Force);
            return;
        }

        // Only speeds up. Running faster than the cap, for example after a jump impulse, is not
        // braked.
        if (_rb.linearVelocity.x < currentMoveSpeed)
        {
            _rb.AddForce(_acceleration * Time.fixedDeltaTime * Vector2.right, ForceMode2D.Force);
        }
    }

    private void JumpHandler()
    {
        // Прерываем анализ прыжков пока существо занято вертикальными препятствиями
        if (_isClimbing) return;

        // Проверяем наличие свободного кулдауна перед выполнением прыжка
        if (Time.unscaledTime < _nextJumpTime) return;

        // Прыгать можно только стоя на поверхности
        if (!GroundHandler()) return;

        // A wall ahead while almost stopped (below 0.5) gives a straight-up jump.
        if (Physics2D.Raycast(_wallPivot.position, Vector2.right, _headRayLength, _raycastFilter) && _rb.linearVelocity.x < 0.5f)
        {
            if (TryExecuteJump())
            {
                ForceJumpUp();
            }
            else
            {
                // Прыжок сыграл в осечку - заряжаем флаг для запуска алгоритма лазания и кулдаун
                _lastJumpFailedThisFrame = true;
                // The cooldown is set on a failed roll too, so the fail chance is rolled once per
                // window and not every frame.
                _nextJumpTime = Time.unscaledTime + _jumpCooldown;
            }
        }
        else if (!HolesHandler())
        {
            if (TryExecuteJump())
            {
                _rb.AddForce(new Vector2(_jumpPowerRight, _jumpPowerUp), ForceMode2D.Impulse);
                _nextJumpTime = Time.unscaledTime + _jumpCooldown;
            }
            else
            {
                // Попытка проваливается и переходит в карабканье на текущем беге на кулдаун
                _lastJumpFailedThisFrame = true;
                _nextJumpTime = Time.unscaledTime + _jumpCooldown;
            }
        }

        Debug.DrawRay(_wallPivot.position, Vector2.right * _headRayLength, Color.blue);
    }

    /// <summary>
    /// Определяет успешность отталкивания ногами с учетом шанса ошибки при нескольких травмах.
    /// </summary>
    private bool TryExecuteJump()
    {
        // Four injured leg segments: always fails. Two or three: fails with
        // _jumpFailChanceTwoInjuries percent. Zero or one: always succeeds.
        if (_injuredLegSegments >= 4)
        {
            return false;
        }

        if (_injuredLegSegments >= 2)
        {
            if (Random.Range(0f, 100f) < _jumpFailChanceTwoInjuries)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Прыжок строго вверх: применяется перед стеной и при застревании.
    /// </summary>
    private void ForceJumpUp()
    {
        _rb.AddForce(_jumpPowerUp * Vector2.up, ForceMode2D.Impulse);
        _nextJumpTime = Time.unscaledTime + _jumpCooldown;
    }

    /// <summary>
    /// Counts how long it stays motionless and then forces a jump, or a climb if the jump fails.
    /// </summary>
    private void CheckIfStuck()
    {
        // A body that can neither jump nor climb is never treated as stuck.
        if (_isClimbing || (_injuredLegSegments >= 4 && _injuredArmSegments >= 4))
        {
            _stuckTimer = 0f;
            return;
        }

        bool isGrounded = GroundHandler();
        float legSpeedMultiplier = Mathf.Max(0.1f, 1f - (_injuredLegSegments * _speedPenaltyPerLegSegment));
        // Worked example: threshold 0.1 with 2 injured leg segments at timeScale 1 gives 0.1 * 0.6
        // * 1 = 0.06.
        float currentThreshold = _stuckSpeedThreshold * legSpeedMultiplier * Time.timeScale;

        bool stuckOnGround = isGrounded && Mathf.Abs(_rb.linearVelocity.x) < currentThreshold;
        // In the air, "stuck" means almost no vertical speed, such as hanging on an edge.
        bool stuckInFall = !isGrounded && Mathf.Abs(_rb.linearVelocity.y) < currentThreshold;

        if (stuckOnGround || stuckInFall)
        {
            _stuckTimer += Time.deltaTime;

            if (_stuckTimer >= _stuckCheckDuration)
            {
                // While on cooldown the timer keeps running, so the retry happens as soon as the
                // cooldown ends.
                if (Time.unscaledTime >= _nextJumpTime)
                {
                    if (TryExecuteJump())
                    {
                        ForceJumpUp();
                    }
                    else
                    {
                        // This enters climbing directly. The next CheckWallClimbState ends the
                        // climb at once if there is no wall.
                        if (_injuredArmSegments < 4)
                        {
                            _isClimbing = true;
                            _rb.gravityScale = 0f;
                            _rb.linearVelocity = Vector2.zero;
                        }
                    }
                    _stuckTimer = 0f;
                }
            }
        }
        else
        {
            _stuckTimer = 0f;
        }
    }

    /// <summary>
    /// Управление состояниями аниматора и скоростью воспроизведения анимации
    /// </summary>
    private void UpdateAnimationState()
    {
        if (_animator == null) return;

        bool groundedNow = GroundHandler();

        // _lastVerticalSpeed is taken from the last FixedUpdate. Only falls at least
        // _minFallSpeedToLand fast play the landing state.
        if (groundedNow && !_wasGrounded && Mathf.Abs(_lastVerticalSpeed) >= _minFallSpeedToLand && !_isClimbing)
        {
            _landEndTime = Time.unscaledTime + _landDuration;
        }
        _wasGrounded = groundedNow;

        int newState;
        if (_isClimbing)
        {
            newState = STATE_CLIMB;
        }
        else if (!groundedNow)
        {
            // A 0.1 dead zone keeps the top of a jump showing as falling.
            newState = _rb.linearVelocity.y > 0.1f ? STATE_JUMP : STATE_FALLIN;
        }
        else if (Time.unscaledTime < _landEndTime)
        {
            newState = STATE_LAND;
        }
        else if (Mathf.Abs(_rb.linearVelocity.x) > 0.05f)
        {
            newState = STATE_RUNIN;
        }
        else
        {
            newState = STATE_IDLE;
        }

        // Синхронизируем переключение анимации через целочисленный хэш-код параметра контроллера
        if (newState != _lastState)
        {
            _animator.SetInteger(StateParam, newState);
            _lastState = newState;
        }

        // Скорость воспроизведения контроллируем внутри ветвей
        if (newState == STATE_CLIMB)
        {
            float armSpeedMultiplier = Mathf.Max(0.2f, 1f - (_injuredArmSegments * _speedPenaltyPerArmSegment));
            // The climb animation freezes while the body is not moving vertically.
            _animator.speed = Mathf.Abs(_rb.linearVelocity.y) > 0.1f ? armSpeedMultiplier : 0f;
        }
        else if (newState == STATE_RUNIN)
        {
            float legSpeedMultiplier = Mathf.Max(0.2f, 1f - (_injuredLegSegments * _speedPenaltyPerLegSegment));
            _animator.speed = legSpeedMultiplier;
        }
        else
        {
            _animator.speed = 1f;
        }
    }

    private bool GroundHandler()
    {
        Debug.DrawRay(_groundPivot.position, Vector2.down * 0.1f, Color.blue);
        // Grounded means ground within 0.1 below _groundPivot.
        return Physics2D.Raycast(_groundPivot.position, Vector2.down, 0.1f, _raycastFilter);
    }

    private bool HolesHandler()
    {
        Debug.DrawRay(_holesPivot.position, Vector2.down * 2.5f, Color.blue);
        // False means no ground within 2.5 below _holesPivot, which JumpHandler treats as a gap.
        return Physics2D.Raycast(_holesPivot.position, Vector2.down, 2.5f, _raycastFilter);
    }
}
