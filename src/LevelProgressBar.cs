/*
 * Maps horizontal world progress onto a UI track. After Initialize, a coroutine waits for the end
 * of the frame. It then records the main camera's x as the start and LevelGenerator.LevelLength as
 * the span, and pins the rocket icon to the track's right end. From then on LateUpdate turns the
 * camera's x and the storm's x into 0–1 fractions. It uses these to set the slider value and place
 * the two moving icons along the track.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelProgressBar : MonoBehaviour
{
    [Header("Slider Links (Optional)")]
    [Tooltip("Основной слайдер полосы, если хотите плавно заполнять саму шкалу")]
    [SerializeField] private Slider _mainProgressBar;

    [Header("Icon RectTransforms")]
    [Tooltip("Иконка Бури/Шторма (двигается по ползунку)")]
    [SerializeField] private RectTransform _stormIconRect;
    
    [Tooltip("Иконка Эклиптора/Камеры (двигается по ползунку)")]
    [SerializeField] private RectTransform _ecliptorIconRect;

    [Tooltip("Иконка Ракеты (всегда стоит в самом конце, на 100%)")]
    [SerializeField] private RectTransform _rocketIconRect;

    [Header("Track Width Settings")]
    [Tooltip("RectTransform самой полосы (трека), по которой ползают иконки")]
    [SerializeField] private RectTransform _barTrackRect;

    // Переменные внутренней логики
    private float _startWorldX;
    private float _endWorldX;
    private float _totalDistance;

    private Transform _stormTransform;
    private bool _isInitialized = false;

    public void Initialize()
    {
        StartCoroutine(InitializeRoutine());
    }

    private IEnumerator InitializeRoutine()
    {
        // Ждем конца кадра, чтобы уровень успел сгенерироваться
        yield return new WaitForEndOfFrame();
        
        // Reads the generator from the object exposed by Links.LevelMap. If that component is
        // missing, the bar stays uninitialized and never updates.
        LevelGenerator levelGenerator = Links.LevelMap.gameObject.GetComponent<LevelGenerator>();
        
        if (levelGenerator == null)
        {
            Debug.LogError("[Прогресс-бар] На сцене не найден LevelGenerator!");
            yield break;
        }

        // Ищем шторм на сцене
        Storm sceneStorm = FindFirstObjectByType<Storm>();
        // The scene may have no storm; the storm icon then simply stays where the layout put it.
        if (sceneStorm != null)
        {
            _stormTransform = sceneStorm.transform;
        }

        // Начальная точка отсчета — текущая позиция камеры
        if (Camera.main == null) yield break;
        
        // The start is floored to a whole unit, so a camera at x = 3.7 gives a start of 3.
        _startWorldX = Mathf.FloorToInt(Camera.main.transform.position.x);
        
        float levelLength = levelGenerator.LevelLength;
        _endWorldX = _startWorldX + levelLength;
        _totalDistance = levelLength;

        // Ставим ракету на правый край полосы
        if (_rocketIconRect != null && _barTrackRect != null)
        {
            float trackWidth = _barTrackRect.rect.width;
            // Half the track width is the right end when the icon is anchored at the track centre.
            // This matches the -width/2 to +width/2 range used in LateUpdate.
            _rocketIconRect.anchoredPosition = new Vector2(trackWidth * 0.5f, _rocketIconRect.anchoredPosition.y);
        }

        _isInitialized = true;
    }

    private void LateUpdate()
    {
        if (!_isInitialized || Camera.main == null) return;

        // Ширина трека в юнити-пикселях UI
        float trackWidth = _barTrackRect != null ? _barTrackRect.rect.width : 200f;

        // 1. РАСЧИТЫВАЕМ ОБЩИЙ ПРОГРЕСС (0.0f — 1.0f)
        float currentCameraX = Camera.main.transform.position.x;
        // Example: start 3, length 100 and camera at 53 give (53 - 3) / 100 = 0.5, so on a
        // 400-wide track the icon sits at x = 0. The clamp keeps icons on the track before the
        // start and past the end.
        float progressFactor = Mathf.Clamp01((currentCameraX - _startWorldX) / _totalDistance);

        // 2. ОБНОВЛЯЕМ ШКАЛУ
        if (_mainProgressBar != null)
        {
            _mainProgressBar.value = progressFactor;
        }

        // 3. ПЕРЕМЕЩАЕМ ИКОНКУ ЭКЛИПТОРА/КАМЕРЫ
        if (_ecliptorIconRect != null)
        {
            // Смещение иконки в пикселях от центра полосы:
            // Левый край = -width/2, Правый край = +width/2
            float iconXOffset = Mathf.Lerp(-trackWidth * 0.5f, trackWidth * 0.5f, progressFactor);
            _ecliptorIconRect.anchoredPosition = new Vector2(iconXOffset, _ecliptorIconRect.anchoredPosition.y);
        }

        // 4. ПЕРЕМЕЩАЕМ ИКОНКУ ШТОРМА
        if (_stormTransform != null && _stormIconRect != null)
        {
            // The storm uses the same start and span as the camera, so both icons share one scale
            // and their gap shows the real distance between them.
            float stormProgress = Mathf.Clamp01((_stormTransform.position.x - _startWorldX) / _totalDistance);
            float stormIconXOffset = Mathf.Lerp(-trackWidth * 0.5f, trackWidth * 0.5f, stormProgress);
            _stormIconRect.anchoredPosition = new Vector2(stormIconXOffset, _stormIconRect.anchoredPosition.y);
        }
    }
}
