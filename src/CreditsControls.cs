/*
 * Plays the end-of-game credits roll. The panel starts hidden. StartCredits shows it and places
 * the text just below the parent's bottom edge. A coroutine then fades the background in, and only
 * after that does Update begin scrolling the text upward. Once the text has fully passed the top
 * edge, EndCredits hides the panel, puts the text back at its stored position and notifies
 * GameSceneManager. FastForwardCredits multiplies the scroll speed by ten for the rest of the
 * current run.
 */
using System.Collections;
using UnityEngine;

public class CreditsControls : MonoBehaviour
{
    [Header("Fade Settings")]
    [SerializeField] private CanvasGroup _bgCanvasGroup;
    [SerializeField] private float _fadeInDuration = 1f;

    [Header("Scroll Settings")]
    [SerializeField] private RectTransform _creditsTextRect;
    [SerializeField] private float _scrollSpeed = 50f; // Пикселей в секунду
    
    private bool _isScrolling = false;
    private Vector2 _startPosition;
    private float _currentSpeedMultiplier = 1f; // Множитель скорости (1 при старте, 10 после ускорения)

    private void Awake()
    {
        if (_bgCanvasGroup != null)
            _bgCanvasGroup.alpha = 0f;

        gameObject.SetActive(false);
    }

    public void StartCredits()
    {
        gameObject.SetActive(true);

        _currentSpeedMultiplier = 1f;

        if (_creditsTextRect != null)
        {
            // Stored so EndCredits can return the text to its layout position, ready for another
            // run.
            _startPosition = _creditsTextRect.anchoredPosition;

            // ИДЕАЛЬНЫЙ СТАРТ: Y = -(ПоловинаВысотыЭкрана) - (ВысотаТекста - Смещение_Опорной_Точки)
            float textHeight = _creditsTextRect.rect.height;
            float bottomSpacing = _creditsTextRect.pivot.y * textHeight; // Сохраняет настроенную отступ снизу
            
            RectTransform canvasRect = _creditsTextRect.parent as RectTransform;
            float canvasHeightHalf = canvasRect != null ? canvasRect.rect.height * 0.5f : (Screen.height * 0.5f);

            // Puts the text's top edge at the parent's bottom edge, with anchors at the parent's
            // centre. Example: parent height 1080, text height 2000 and pivot y 0.5 give -540 -
            // (2000 - 1000) = -1540, so the top sits at -1540 + 1000 = -540.
            float finalStartY = -canvasHeightHalf - (textHeight - bottomSpacing);
            _creditsTextRect.anchoredPosition = new Vector2(_startPosition.x, finalStartY); 
        }

        StartCoroutine(CreditsSequenceRoutine());
    }

    private void Update()
    {
        if (!_isScrolling || _creditsTextRect == null) return;

        // Двигаем текст вверх по экрану с учетом текущей скорости
        _creditsTextRect.anchoredPosition += Vector2.up * _scrollSpeed * _currentSpeedMultiplier * Time.deltaTime;

        // ИДЕАЛЬНОЕ ОКОНЧАНИЕ: Y = ПоловинаВысотыЭкрана - НижняяГраница
        RectTransform canvasRect = _creditsTextRect.parent as RectTransform;
        float canvasHeightHalf = canvasRect != null ? canvasRect.rect.height * 0.5f : (Screen.height * 0.5f);
        
        float textHeight = _creditsTextRect.rect.height;
        float bottomSpacing = _creditsTextRect.pivot.y * textHeight; // От опорной точки до нижнего края текста

        // The end position puts the text's bottom edge at the parent's top edge, and it is
        // recomputed every frame from the current rect sizes. With the numbers above, the end is
        // 540 + 1000 = 1540.
        float finalEndY = canvasHeightHalf + bottomSpacing;

        if (_creditsTextRect.anchoredPosition.y >= finalEndY)
        {
            EndCredits();
        }
    }

    // Вешаем этот метод на PointerDown (Нажатие левой кнопки мыши по панели титров)
    public void FastForwardCredits()
    {
        // Ускоряем прокрутку текста в 10 раз до конца текущего показа титров
        _currentSpeedMultiplier = 10f;
        Debug.Log("[Титры] Прокрутка ускорена в 10 раз.");
    }

    private IEnumerator CreditsSequenceRoutine()
    {
        if (_bgCanvasGroup != null)
        {
            float elapsed = 0f;
            // If _fadeInDuration is zero or negative, the loop is skipped and alpha jumps straight
            // to 1 before scrolling starts.
            while (elapsed < _fadeInDuration)
            {
                elapsed += Time.deltaTime;
                _bgCanvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / _fadeInDuration);
                yield return null;
            }
            _bgCanvasGroup.alpha = 1f;
        }

        _isScrolling = true;
    }

    private void EndCredits()
    {
        _isScrolling = false;

        if (_bgCanvasGroup != null)
            _bgCanvasGroup.alpha = 0f;
        
        if (_creditsTextRect != null)
        {
            _creditsTextRect.anchoredPosition = _startPosition;
        }

        gameObject.SetActive(false);

        Debug.Log("[Титры] Прокрутка завершена. Передаем управление панели результатов.");
        
        if (GameSceneManager.Instance != null)
        {
            GameSceneManager.Instance.OnCreditsFinished();
        }
    }
}
