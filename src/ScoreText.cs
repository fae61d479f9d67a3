using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pooled floating score popup. It follows its target, sums repeated hits, pops, grows and fades,
/// then deactivates itself for reuse.
/// </summary>
public class ScoreText : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    
    [SerializeField] private float _moveSpeed = 1.5f;
    [SerializeField] private float _lifeTime = 0.6f;

    [Header("Juice Settings (Scale & Fade)")]
    [SerializeField] private float _startScaleMultiplier = 0.5f; // Старт очень маленьким
    [SerializeField] private float _popScaleMultiplier = 1.4f;   // "Пук" в максимальный размер
    [SerializeField] private float _endScaleMultiplier = 1.8f;   // Плавно расширяется пока живет
    [SerializeField] private float _fadeDuration = 0.3f;

    private float _currentScore;
    private float _timer;
    private Transform _target;
    private Vector3 _offset;
    private Vector3 _baseScale;
    private float _scaleTimer;

    /// <summary>
    /// Lets the manager find a popup already showing for the same target.
    /// </summary>
    public Transform Target => _target;

    private void Awake()
    {
        // Captured once, so the scale multipliers never compound when the popup is reused.
        _baseScale = transform.localScale;
    }

    private void Update()
    {
        _timer -= Time.deltaTime;

        // 1. Движение вверх / следование за целью
        if (_target != null)
        {
            // The rising offset is kept relative to the target, so the text keeps following a
            // moving target.
            _offset += Vector3.up * _moveSpeed * Time.deltaTime;
            transform.position = _target.position + _offset;
        }
        else
        {
            // Once the target is gone, the popup keeps drifting up from its last position.
            transform.position += Vector3.up * _moveSpeed * Time.deltaTime;
        }

        // 2. МАТЕМАТИКА СОЧНОГО ЗУМА (Elastic Pop)
        float progress = 1f - (_timer / _lifeTime); // 0.0 (старт) до 1.0 (конец)

        if (progress < 0.15f) 
        {
            // Первые 15% жизни: резкий зум от Start до Pop
            float popPhase = progress / 0.15f;
            transform.localScale = Vector3.Lerp(_baseScale * _startScaleMultiplier, _baseScale * _popScaleMultiplier, popPhase);
        }
        else 
        {
            // Остальные 85% жизни: легкое плавное расширение от Pop до End
            float expandPhase = (progress - 0.15f) / 0.85f;
            transform.localScale = Vector3.Lerp(_baseScale * _popScaleMultiplier, _baseScale * _endScaleMultiplier, expandPhase);
        }

        // 3. Плавное затухание (Fade Out) перед смертью
        if (_timer <= _fadeDuration)
        {
            Color currentColor = _text.color;
            currentColor.a = Mathf.Clamp01(_timer / _fadeDuration);
            _text.color = currentColor;
        }

        // Inactive popups are what the manager treats as free.
        if (_timer <= 0)
        {
            // Никогда не делай Destroy для пуллинга! Просто деактивируем объект.
            gameObject.SetActive(false);
        }
    }

    public void Setup(float scoreAmount, Transform target, bool isNew)
    {
        if (isNew)
        {
            _currentScore = scoreAmount;
            _target = target;
            _timer = _lifeTime;

            // Задаем случайный небольшой разброс по X, чтобы текст вылетал уютно, но не по одной линии
            _offset = new Vector3(Random.Range(-0.3f, 0.3f), 1f, 0f);
            // A new popup needs a non-null target to position against.
            transform.position = target.position + _offset;

            // Запускаем текст сразу в состоянии Squash (Маленький)
            transform.localScale = _baseScale * _startScaleMultiplier;
        }
        else
        {
            // Stacked hits are summed and the display is rounded. Example: 12.4 + 12.4 shows 25.
            _currentScore += scoreAmount;
            _timer = _lifeTime; // Перезапускаем таймер

            // Сразу выставляем максимальный размер для быстрого "всплеска" цифр при новом ударе
            transform.localScale = _baseScale * _popScaleMultiplier;
        }

        _text.text = Mathf.RoundToInt(_currentScore).ToString();

        // Сбрасываем альфа-канал в 1 (сделать непрозрачным)
        Color color = _text.color;
        // A reused or stacked popup may be mid-fade, so alpha is forced back to opaque.
        color.a = 1f;
        _text.color = color;
    }
}
