/*
 * Drives the eclipse object's visuals: Update spins the ability marks container, maps the ability
 * manager's share of points onto the sun's intensity, and advances a shrink-then-grow pulse.
 * PlayCastAnimation arms that pulse through two flags whenever the manager raises its cast event.
 * A coroutine started in Start separately rolls a random blink of the mask on a fixed cooldown.
 */
using UnityEngine;

public class Ecliptor : MonoBehaviour
{
    [Header("Ability Marks Settings")]
    [SerializeField] private float _marksRotationSpeed = 30.0f;
    [SerializeField] private Transform _abilityMarksContainer;
    [SerializeField] private AbilitiesManager _abilitiesManager;

    [Header("Blink Settings")]
    [SerializeField] private float _blinkChance = 0.2f;
    [SerializeField] private float _blinkCooldown = 3f;
    [SerializeField] private float _blinkDuration = 0.1f;
    [SerializeField] private Transform _blinkMask;
    
    [Header("Sun Settings")]
    [SerializeField] private float _minBrightness = 500f;
    [SerializeField] private float _maxBrightness = 800f;
    [SerializeField] private Light _sun;

    [Header("Ability Cast Animation")]
    [SerializeField] private float _shrinkDuration = 0.15f;
    [SerializeField] private float _shrinkScaleMultiplier = 0.5f;

    private Vector3 _baseScale;
    private float _castAnimTimer;
    private bool _isShrinking;
    private bool _isExpanding;
    private Vector3 _animStartScale;

    // Unity Lifecycle

    private void Awake()
    {
        _baseScale = transform.localScale;
        _abilitiesManager.OnAbilityCast += PlayCastAnimation;
    }

    private void Start()
    {
        StartCoroutine(BlinkAnim());
    }

    private void Update()
    {
        _abilityMarksContainer.Rotate(
            x: 0f,
            y: 0f,
            z: _marksRotationSpeed * Time.deltaTime
        );

        // Linear map from points to brightness: with 50 of 100 points, 500 + 0.5 × (800 − 500)
        // gives 650. The float cast keeps the ratio fractional even when both counts are integers.
        _sun.intensity = _minBrightness + (_abilitiesManager.abilityPoints / (float)_abilitiesManager.abilityMaxPoints) * (_maxBrightness - _minBrightness);
        
        HandleCastAnimation();
    }

    // Methods

    public void PlayCastAnimation()
    {
        // Starting from the current scale lets a recast during a running pulse restart smoothly
        // instead of jumping back to the base scale.
        _animStartScale = transform.localScale;
        _castAnimTimer = 0f;
        _isShrinking = true;
        _isExpanding = false;
    }

    private void HandleCastAnimation()
    {
        if (!_isShrinking && !_isExpanding) return;

        _castAnimTimer += Time.deltaTime;

        if (_isShrinking)
        {
            // Lerp clamps t, so an overshooting last frame still lands exactly on the target; with
            // the defaults the shrink reaches half the base scale in 0.15 s.
            float t = _castAnimTimer / _shrinkDuration;
            Vector3 targetScale = _baseScale * _shrinkScaleMultiplier;
            transform.localScale = Vector3.Lerp(_animStartScale, targetScale, t);

            if (t >= 1f)
            {
                _isShrinking = false;
                _isExpanding = true;
                _castAnimTimer = 0f;
                _animStartScale = transform.localScale;
            }
        }
        else if (_isExpanding)
        {
            // Growing back takes twice as long as the shrink, 0.3 s with the defaults.
            float t = _castAnimTimer / (_shrinkDuration * 2f);
            transform.localScale = Vector3.Lerp(_animStartScale, _baseScale, t);

            if (t >= 1f)
            {
                transform.localScale = _baseScale;
                _isExpanding = false;
            }
        }
    }

    // Coroutines
    
    private System.Collections.IEnumerator BlinkAnim()
    {
        // The starting x scale serves as the open height for y, and MoveTowards pulls x and z
        // toward it as well.
        float startScale = _blinkMask.localScale.x;

        while (true)
        {
            // One roll per cycle: with a 0.2 chance, about one cycle in five blinks.
            if (Random.Range(0f, 1f) <= _blinkChance)
            {
                while (_blinkMask.localScale.y > 0)
                {
                    // Speed is 0.5 / duration units per second, 5 with the defaults, so at a start
                    // scale of 1 closing takes 0.2 s and reopening another 0.2 s.
                    _blinkMask.localScale = Vector3.MoveTowards(
                        _blinkMask.localScale,
                        new Vector3(1, 0, 1) * startScale,
                        (0.5f / _blinkDuration) * Time.deltaTime
                    );
                    yield return null;
                }

                while (_blinkMask.localScale.y < startScale)
                {
                    _blinkMask.localScale = Vector3.MoveTowards(
                        _blinkMask.localScale,
                        Vector3.one * startScale,
                        (0.5f / _blinkDuration) * Time.deltaTime
                    );
                    yield return null;
                }
            }

            // This wait follows every roll, blink or not, so rolls are at least this far apart.
            yield return new WaitForSeconds(_blinkCooldown);
        }
    }
}
