using UnityEngine;
using System.Collections;

/// <summary>
/// Логика костра.
/// Визуал пламени колеблется каждый кадр. Если челиков нет рядом
/// 4 секунды, то костёр потухает. 
/// При затухании костра он переходит на слой мусора и включает твёрдый коллайдер.
/// </summary>
public class BonfireController : MonoBehaviour
{
    [Header("Juice Jiggle Settings")]
    [SerializeField] private Vector2 _scaleYRange = new Vector2(0.85f, 1.25f); // Диапазон масштабирования высоты пламени
    [SerializeField] private float _swayAmount = 8f;          // Максимальный наклон угла качания в стороны
    [SerializeField] private float _swaySpeed = 10f;          // Частота колебаний пламени

    [Header("Flame Visuals (Separate Renderers)")]
    [SerializeField] private SpriteRenderer[] _flameRenderers; // Два независимых спрайта огня

    [Header("Extinguish Settings")]
    [SerializeField] private float _timeToExtinguish = 4f;         // 4 секунды ожидания без челиков
    [SerializeField] private float _extinguishFadeDuration = 1.5f; // Время плавного затухания
    [SerializeField] private ParticleSystem _smokeParticles;       // Партиклы едкого дыма
    [SerializeField] private string _garbageLayerName = "Garbage"; // Слой тотального уничтожения

    private bool _hasCheliksInRange = false;
    private float _emptyTimer = 0f;

    private Vector3[] _initialScales;
    private float[] _phaseOffsets;      // Случайные фазы для асинхронного колебания двух спрайтов

    private BoxCollider2D _solidCollider;
    private Rigidbody2D _rb;

    private void Awake()
    {
        _solidCollider = GetComponent<BoxCollider2D>();
        _rb = GetComponent<Rigidbody2D>();

        if (_solidCollider != null)
        {
            // The solid collider stays off while the fire burns. ExtinguishBonfire turns it on.
            _solidCollider.enabled = false;
        }

        // Инициализация массивов для независимого плавания двух спрайтов
        if (_flameRenderers != null && _flameRenderers.Length > 0)
        {
            _initialScales = new Vector3[_flameRenderers.Length];
            _phaseOffsets = new float[_flameRenderers.Length];

            for (int i = 0; i < _flameRenderers.Length; i++)
            {
                // Null entries keep a zero scale and phase, and both animation loops skip them.
                if (_flameRenderers[i] != null)
                {
                    _initialScales[i] = _flameRenderers[i].transform.localScale;
                    // A random phase per sprite keeps the two flames from moving in step.
                    _phaseOffsets[i] = Random.Range(0f, 100f); // Случайный сдвиг фазы для каждого SpriteRenderer
                }
            }
        }
    }

    private void Update()
    {
        HandleFlameAnimation();
        HandleExtinguishLogic();
    }

    /// <summary>
    /// Проигрывает сложную анимацию пламени:
    /// Несинхронные пульсации высоты и ширины + независимые повороты.
    /// </summary>
    private void HandleFlameAnimation()
    {
        if (_flameRenderers == null || _flameRenderers.Length == 0) return;

        for (int i = 0; i < _flameRenderers.Length; i++)
        {
            SpriteRenderer rend = _flameRenderers[i];
            if (rend == null) continue;

            // Уникальный ритм для каждого слоя пламени
            float time = Time.time * _swaySpeed + _phaseOffsets[i];

            // Пульсация огня:
            // Высота (Y) и ширина (X) пульсируют с разной частотой,
            // чтобы огонь "схлопывался" и "выдыхал", создавая эффект нестабильности.
            float stretchYTime = Mathf.Sin(time * 1.5f);
            // The sine's -1..1 is remapped to 0..1 to pick a height in _scaleYRange. With the
            // defaults, a sine of 0 gives 1.05.
            float scaleY = Mathf.Lerp(_scaleYRange.x, _scaleYRange.y, (stretchYTime + 1f) * 0.5f);

            // Добавляем микро-вариацию ширины, чтобы пламя слегка виляло вбок
            float scaleXNoise = Mathf.Cos(time * 2f);
            // Width varies by ±5% at a different rate from height, from 0.95 to 1.05.
            float scaleX = Mathf.Lerp(0.95f, 1.05f, (scaleXNoise + 1f) * 0.5f);

            // Применяем деформацию независимо к масштабу каждого спрайта
            rend.transform.localScale = new Vector3(_initialScales[i].x * scaleX, _initialScales[i].y * scaleY, _initialScales[i].z);

            // Наклон в стороны (Sway) для каждого спрайта:
            // Создает разболтанность, когда два огонька наклоняются в разные стороны
            float angle = Mathf.Sin(time) * _swayAmount;
            rend.transform.localRotation = Quaternion.Euler(0, 0, angle);
        }
    }

    private void HandleExtinguishLogic()
    {
        if (!_hasCheliksInRange)
        {
            // The timer grows only while nothing is in range. Any presence resets it to zero, so
            // the countdown is not cumulative.
            _emptyTimer += Time.deltaTime;

            if (_emptyTimer >= _timeToExtinguish)
            {
                // This runs once, because ExtinguishBonfire disables this component and Update
                // stops.
                ExtinguishBonfire();
            }
        }
        else
        {
            _emptyTimer = 0f; // Пока челик рядом, таймер затухания сбрасывается
        }
    }

    /// <summary>
    /// Плавный вызов затухания костра без застывания всей игры.
    /// </summary>
    public void ExtinguishBonfire()
    {
        // Disabling the component below does not stop coroutines started on it, so the fade still
        // completes.
        StartCoroutine(ExtinguishFadeRoutine());

        if (_smokeParticles != null)
        {
            _smokeParticles.Stop();
        }

        // Сразу включаем коллайдер у костра, чтобы остальные беглецы запрыгнули на него
        if (_solidCollider != null)
        {
            _solidCollider.enabled = true;
        }

        // Перемещаемся на слой мусора так, чтобы Garbage полностью игнорировал костёр
        int garbageLayerId = LayerMask.NameToLayer(_garbageLayerName);
        // NameToLayer returns -1 for an unknown layer name, and then the layer stays unchanged.
        if (garbageLayerId != -1)
        {
            gameObject.layer = garbageLayerId;
            // Only direct children are moved. Deeper descendants keep their layer.
            foreach (Transform childTransform in transform)
            {
                childTransform.gameObject.layer = garbageLayerId;
            }
        }

        // Теперь мы отключаем свой собственный скрипт, чтобы оптимизировать процессор WebGL.
        // Сам GameObject (спрайт костра + коллайдер) при этом остается активным в иерархии!
        this.enabled = false;
    }

    /// <summary>
    /// Корутина плавного спада высоты всех элементов костра разом.
    /// </summary>
    private IEnumerator ExtinguishFadeRoutine()
    {
        float elapsed = 0f;

        // Сохраняем текущий масштаб на момент старта этого гашения
        Vector3[] currentScalesAtStart = new Vector3[_flameRenderers.Length];
        // Height shrinks from the scale at this moment, not the initial one, so the fade starts
        // without a jump.
        for (int i = 0; i < _flameRenderers.Length; i++)
        {
            if (_flameRenderers[i] != null)
                currentScalesAtStart[i] = _flameRenderers[i].transform.localScale;
        }

        while (elapsed < _extinguishFadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / _extinguishFadeDuration;

            for (int i = 0; i < _flameRenderers.Length; i++)
            {
                SpriteRenderer rend = _flameRenderers[i];
                if (rend == null) continue;

                // Плавно сдуваем по высоте до нуля
                float targetY = Mathf.Lerp(currentScalesAtStart[i].y, 0f, t);
                // X and Z keep the last animated values, since Update no longer runs.
                rend.transform.localScale = new Vector3(rend.transform.localScale.x, targetY, rend.transform.localScale.z);
            }

            yield return null;
        }

        // Окончательная полная деактивация объектов огня в конце
        if (_flameRenderers != null)
        {
            foreach (var fRend in _flameRenderers)
            {
                if (fRend != null)
                    fRend.gameObject.SetActive(false);
            }
        }

        // Потухший костёр теперь подчиняется физике.
        _rb.bodyType = RigidbodyType2D.Dynamic;
        
        Debug.Log("[Костер] Пламя полностью угасло.");
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") || collision.GetComponent<Damageable>() != null)
        {
            // A player or any Damageable counts as present. One exit clears the flag even if
            // others remain, until their next OnTriggerStay2D sets it again.
            _hasCheliksInRange = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") || collision.GetComponent<Damageable>() != null)
        {
            _hasCheliksInRange = false;
        }
    }
}
