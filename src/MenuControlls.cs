/*
 * Runs the main menu: restores the saved best score, keeps the vignette centred on the bonfire
 * with a flickering intensity, and handles the volume, mute, exit and play buttons. Play starts a
 * one-way transition that puts out the bonfire, darkens the vignette to black, fades in a
 * full-screen overlay and then loads the game scene.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class MenuControlls : MonoBehaviour
{
    [SerializeField] private Slider _volumeSlider;
    [SerializeField] private GameObject _swithSoundOnOffIcon;
    [SerializeField] private TMP_Text _bestScoreText;

    [Header("Bonfire Settings")]
    [SerializeField] private Transform _bonfireTransform;
    [SerializeField] private Volume _globalVolume;
    [Header("Vignette Flicker Settings")]
    [Tooltip("На сколько интенсивность может мягко отклоняться в обе стороны")]
    [SerializeField] private float _flickerDeviation = 0.03f;
    [Tooltip("Скорость пульсации пламени костра")]
    [SerializeField] private float _flickerSpeed = 4f;

    [Tooltip("Полноэкранный черный спрайт-фильтр для финального Fade to Black")]
    [SerializeField] private SpriteRenderer _fadeOverlayFilter;
    [Header("Transition Settings")]
    [Tooltip("Длительность фазы угасания костра и потемнения виньетки")]
    [SerializeField] private float _fadeDuration = 2f;

    private Vignette _vignette;
    private float _baseIntensity;
    private Color _baseVignetteColor;

    private bool _isTransitioning = false;

    private float _lastVolume;

    #region Unity Methods
    
    private void Awake()
    {
        // The best score is read from PlayerPrefs, with 0 when nothing was saved.
        PlayerData.UpdateBestScore(PlayerPrefs.GetInt("BestScore", 0));

        if (_globalVolume != null && _globalVolume.profile.TryGet(out _vignette))
        {
            // Overrides are switched on so the values written from code take effect in the volume
            // profile.
            _vignette.center.overrideState = true;
            _vignette.intensity.overrideState = true;
            _vignette.color.overrideState = true;

            _baseIntensity = _vignette.intensity.value;
            _baseVignetteColor = _vignette.color.value;
        }
        else
        {
            Debug.LogError("[Меню] На сцене не найден Global Volume или в нем отсутствует компонент Vignette!");
        }

        if (_fadeOverlayFilter != null)
        {
            // The overlay is activated but fully transparent, ready for the final fade.
            _fadeOverlayFilter.gameObject.SetActive(true);

            Color color = _fadeOverlayFilter.color;
            color.a = 0f;
            _fadeOverlayFilter.color = color;
        }
    }

    private void Start()
    {
        _volumeSlider.value = AudioManager.GlobalVolume;
        _bestScoreText.text = PlayerData.BestScore > 0 ? $"Лучший забег: {PlayerData.BestScore}" : "";
    }

    private void Update()
    {
        // During the transition the coroutine owns the vignette, so the flicker stops writing to
        // it.
        if (_isTransitioning) return;

        if (_vignette == null || _bonfireTransform == null || Camera.main == null)
            return;

        Vector3 worldPos = _bonfireTransform.position;
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
        
        Vector2 vignetteCenter = new Vector2(viewportPos.x, viewportPos.y);
        _vignette.center.value = vignetteCenter;
        
        float sinWave = Mathf.Sin(Time.time * _flickerSpeed);
        float extraFlickerWave = Mathf.Sin(Time.time * _flickerSpeed * 2.5f) * 0.3f;
        
        // The two waves sum to at most ±1.3, so with a deviation of 0.03 the intensity stays
        // within 0.039 of the base before clamping to 0..1.
        float totalDeviation = (sinWave + extraFlickerWave) * _flickerDeviation;
        
        _vignette.intensity.value = Mathf.Clamp01(_baseIntensity + totalDeviation);
    }

    #endregion

    #region Coroutines

    public void PlayBtnClick()
    {
        // Blocks repeated clicks; the flag is never cleared because the routine ends by loading
        // another scene.
        if (_isTransitioning) return;
        
        _isTransitioning = true;
        StartCoroutine(PlayTransitionRoutine());
    }

    public void UpdateVolumeFromSlider()
    {
        AudioManager.GlobalVolume = _volumeSlider.value;
    }

    public void ExitBtnClick()
    {
        Application.Quit();
    }

    public void SwitchSoundBtnClick()
    {
        // Slider interactability doubles as the mute state: muting stores the current volume and
        // zeroes it, and unmuting restores that volume and the slider position.
        if (_volumeSlider.interactable)
        {
            _lastVolume = AudioManager.GlobalVolume;
            AudioManager.GlobalVolume = 0;
            _volumeSlider.interactable = false;
            _swithSoundOnOffIcon.SetActive(true);
        }
        else
        {
            AudioManager.GlobalVolume = _lastVolume;
            _volumeSlider.interactable = true;
            _swithSoundOnOffIcon.SetActive(false);

            _volumeSlider.value = _lastVolume;
        }
    }

    private IEnumerator PlayTransitionRoutine()
    {
        if (_bonfireTransform != null && _bonfireTransform.TryGetComponent<BonfireController>(out var bonfireController))
        {
            bonfireController.ExtinguishBonfire();
        }

        float elapsed = 0f;
        while (elapsed < _fadeDuration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame, but both Lerps clamp it.
            float t = elapsed / _fadeDuration;

            if (_vignette != null)
            {
                _vignette.color.value = Color.Lerp(_baseVignetteColor, Color.black, t);
                _vignette.intensity.value = Mathf.Lerp(_baseIntensity, 1f, t);
            }

            yield return null;
        }

        if (_fadeOverlayFilter != null)
        {
            elapsed = 0f;
            // The overlay fade is fixed at 0.5 s, independent of _fadeDuration.
            float overlayDuration = 0.5f;
            Color filterColor = _fadeOverlayFilter.color;

            while (elapsed < overlayDuration)
            {
                elapsed += Time.deltaTime;
                filterColor.a = Mathf.Lerp(0f, 1f, elapsed / overlayDuration);
                _fadeOverlayFilter.color = filterColor;
                yield return null;
            }
        }

        // Without an overlay the scene loads right after the vignette fade.
        SceneManager.LoadScene("Game");
    }

    #endregion
}
