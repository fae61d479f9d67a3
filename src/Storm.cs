/*
 * Drives a storm that spins up when the scene starts and then travels right. Awake records the
 * attractor collider's radius and shrinks it to zero. Start plays the particles at zero emission
 * and launches a coroutine that raises emission and radius back to their full values over the
 * spin-up time. Only when that coroutine ends does Update start moving the object, faster once the
 * level end is reached and no cheliks remain.
 */
using System.Collections;
using UnityEngine;

public class Storm : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float _moveSpeed = 4f;
    [SerializeField] private float _turboSpeedMultiplier = 5f;

    [Header("Activation Settings")]
    [SerializeField] private float _spinUpDuration = 3f;
    [SerializeField] private float _maxTargetEmission = 200f;

    [Header("Links")] 
    [SerializeField]
    private ParticleSystem _ps;
    [SerializeField] 
    private CircleCollider2D _attractorCollider;
    
    /// <summary>
    /// Stays false until SpinUpRoutine finishes, so Update cannot move the storm during spin-up.
    /// </summary>
    private bool _canMove = false;
    private float _baseColliderRadius;

    #region Unity Methods

    private void Awake()
    {
        if (_attractorCollider != null)
        {
            // The inspector radius is kept as the spin-up target before the collider is zeroed.
            _baseColliderRadius = _attractorCollider.radius;
            _attractorCollider.radius = 0f;
        }
        else
        {
            _attractorCollider = GetComponentInChildren<CircleCollider2D>();
            
            if (_attractorCollider != null)
            {
                _baseColliderRadius = _attractorCollider.radius;
                _attractorCollider.radius = 0f;
            }
            else
            {
                Debug.LogWarning("[Буря] На объекте или его детях не найден CircleCollider2D аттрактора!");
            }
        }
    }

    private void Start()
    {
        if (_ps != null)
        {
            var emission = _ps.emission;
            emission.rateOverTime = 0f;
            _ps.Play();
        }
        
        StartCoroutine(SpinUpRoutine());
    }

    private void Update()
    {
        // Как только 3 секунды прошли, физика уже вернула радиус.
        // Теперь мы просто едем вперед с любой скоростью.
        if (!_canMove) 
            return;

        var speed = _moveSpeed;
        // Turbo needs the level-end state and an existing spawner with no active cheliks; with
        // defaults the speed goes from 4 to 20 units per second.
        if (GameSceneManager.Instance != null && 
            GameSceneManager.Instance.CurrentState == GameSceneManager.GameState.LevelEndReached &&
            CheliksSpawner.Instance != null &&
            !CheliksSpawner.HasActiveCheliks)
        {
            speed *= _turboSpeedMultiplier;
        }
        
        transform.position += speed * Time.deltaTime * Vector3.right;
    }

    #endregion

    #region Spin Logic

    private IEnumerator SpinUpRoutine()
    {
        var elapsed = 0f;
        
        // The module is a handle on the particle system, so setting its rate changes the live
        // emission; the default module is never written, because every use checks _ps.
        var emission = _ps != null ? _ps.emission : new ParticleSystem.EmissionModule();

        while (elapsed < _spinUpDuration)
        {
            elapsed += Time.deltaTime;
            // t reaches 1 at the end. Mathf.Lerp clamps any overshoot on the last frame, and the
            // final values are set exactly after the loop. A zero duration skips the loop
            // entirely.
            var t = elapsed / _spinUpDuration;

            if (_ps != null)
            {
                emission.rateOverTime = Mathf.Lerp(0f, _maxTargetEmission, t);
            }

            if (_attractorCollider != null)
            {
                _attractorCollider.radius = Mathf.Lerp(0f, _baseColliderRadius, t);
            }

            yield return null;
        }

        if (_ps != null)
        {
            emission.rateOverTime = _maxTargetEmission;
        }

        if (_attractorCollider != null)
        {
            _attractorCollider.radius = _baseColliderRadius;
        }

        // В самом конце спин-апа РАЗРЕШАЕМ движение
        _canMove = true;
        Debug.Log("[Буря] Физика и визуал полностью разгородились. Буря устремилась вперед!");
    }

    #endregion
}
