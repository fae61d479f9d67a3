/*
 * Keeps one persistent audio object that plays looping background music on two alternating sources
 * with crossfades, plus a separate wind loop and one-shot effects on temporary objects. A shared
 * global volume, clamped to 0..1 and saved in PlayerPrefs, scales every source, and setting it
 * pushes the new level to sources that are not fading. On each scene load the scene name picks the
 * music: a name containing "Menu" stops the wind and starts the menu track, and a name containing
 * "Game" fades the current music out. The fade coroutines compute each volume as a weight times
 * the global volume, so volume changes made during a fade still apply.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Глобальный аудио-менеджер. Оптимизирован для сборки под WebGL.
/// Использует кросс-фейдинг для зацикленных ambient треков и хранит настройки громкости в PlayerPrefs.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. Later copies destroy themselves, so the static
    /// members always talk to this one object.
    /// </summary>
    public static AudioManager Instance{ get; private set; }

    // Статическая переменная для хранения глобальной громкости (твердый стейт)
    private static float _globalVolumeStatic = -1f;

    // Глобальная громкость (можно менять из UI слайдеров настроек)
    public static float GlobalVolume
    {
        get
        {
            // A value of -1 means nothing is loaded yet. Until then, reads fall back to the
            // instance's inspector default, or to 0.8 when no instance exists.
            if (_globalVolumeStatic < 0)
            {
                return (Instance != null) ? Instance._initialVolume : 0.8f;
            }
            return _globalVolumeStatic;
        }
        set
        {
            // Out-of-range input is clamped, for example 1.4 becomes 1 and -0.2 becomes 0, so
            // outside code can never restore the -1 "unloaded" marker.
            _globalVolumeStatic = Mathf.Clamp01(value);
            if (Instance != null)
            {
                // A source in the middle of a fade is left to its coroutine, which reads
                // GlobalVolume every frame.
                Instance.UpdateAllSourcesVolume();
            }
            // Сохраняем в кэш браузера (PlayerPrefs работают в WebGL нативно)
            PlayerPrefs.SetFloat("GlobalVolume", _globalVolumeStatic);
        }
    }

    [Header("Ambient Audio Clips")]
    [SerializeField] private AudioClip _menuClip;
    [SerializeField] private AudioClip _mainRunClip;
    [SerializeField] private AudioClip _rocketLaunchClip;
    [SerializeField] private AudioClip _defeatClip;
    [SerializeField] private AudioClip _windNoiseClip;

    [Header("Fade Settings")]
    [SerializeField] private float _fadeDuration = 1.5f;
    [Range(0f, 1f)]
    [SerializeField] private float _initialVolume = 0.8f;

    private AudioSource _ambientSourceA;
    private AudioSource _ambientSourceB;
    private AudioSource _windSource;

    /// <summary>
    /// This is the ambient source that carries the current music. It is null before the first track
    /// and after a "Game" scene fades the music out.
    /// </summary>
    private AudioSource _currentActiveSource;
    /// <summary>
    /// Only the crossfade and the scene-change fade are tracked here. Wind fades run untracked
    /// alongside them.
    /// </summary>
    private Coroutine _fadeCoroutine;

    public enum AmbientTrack { Menu, MainRun, RocketLaunch, PlayerVictory, WindNoise }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Загружаем громкость из PlayerPrefs при старте игры
            if (_globalVolumeStatic < 0)
            {
                // Runs only while the static is still unset. The static survives scene loads, so a
                // volume already set this session wins over the saved one.
                _globalVolumeStatic = PlayerPrefs.HasKey("GlobalVolume") ? PlayerPrefs.GetFloat("GlobalVolume") : _initialVolume;
            }

            InitializeAudioSources();
            // Only the surviving instance subscribes. A destroyed duplicate's OnDestroy removes a
            // handler it never added, which has no effect.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        HandleSceneMusic(SceneManager.GetActiveScene().name);
        UpdateAllSourcesVolume();
    }

    private void InitializeAudioSources()
    {
        _ambientSourceA = gameObject.AddComponent<AudioSource>();
        _ambientSourceB = gameObject.AddComponent<AudioSource>();
        _windSource = gameObject.AddComponent<AudioSource>();

        ConfigureSource(_ambientSourceA, true);
        ConfigureSource(_ambientSourceB, true);
        ConfigureSource(_windSource, true);
    }

    private void ConfigureSource(AudioSource source, bool isLoop)
    {
        source.loop = isLoop;
        source.playOnAwake = false;
        // Every source starts silent, so each fade-in begins from 0.
        source.volume = 0f;
    }

    private void UpdateAllSourcesVolume()
    {
        float targetVol = GlobalVolume;

        // Обновляем громкость текущих активных источников, если корутина фейда неактивна
        if (_fadeCoroutine == null && _currentActiveSource != null)
        {
            _currentActiveSource.volume = targetVol;
        }

        // Ветер настраиваем отдельно (он всегда немного тише общего фона)
        if (_windSource.isPlaying && !Mathf.Approximately(targetVol, 0f))
        {
            _windSource.volume = targetVol * 0.6f;
        }
        else if (Mathf.Approximately(targetVol, 0f))
        {
            _windSource.volume = 0f;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        HandleSceneMusic(scene.name);
    }

    private void HandleSceneMusic(string sceneName)
    {
        if (sceneName.Contains("Menu"))
        {
            _windSource.Stop();
            _windSource.volume = 0f;
            PlayAmbient(AmbientTrack.Menu);
        }
        else if (sceneName.Contains("Game"))
        {
            // The running fade is stopped first so two coroutines never write to the same source.
            // FadeOutSource exits at once if no music was playing.
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeOutSource(_currentActiveSource, _fadeDuration, true));
            _currentActiveSource = null;
        }
    }

    /// <summary>
    /// Плавно сменяет фоновый трек (с кросс-фейдом).
    /// </summary>
    public void PlayAmbient(AmbientTrack track)
    {
        AudioClip newClip = GetClipByTrack(track);
        // If the clip is unassigned, the request is ignored and the current music keeps playing.
        if (newClip == null) return;

        if (track == AmbientTrack.WindNoise)
        {
            // The wind restarts only when it is silent or the clip changes. A repeated call with
            // the same clip does nothing.
            if (!_windSource.isPlaying || _windSource.clip != newClip)
            {
                _windSource.clip = newClip;
                _windSource.Play();
                StartCoroutine(FadeInSource(_windSource, 0.6f, _fadeDuration));
            }
            return;
        }

        // Asking for the track already playing does nothing, so it is not restarted.
        if (_currentActiveSource != null && _currentActiveSource.clip == newClip) return;

        // The new clip always goes to the source that is not carrying music. With no active source
        // it goes to A.
        AudioSource targetSource = (_currentActiveSource == _ambientSourceA) ? _ambientSourceB : _ambientSourceA;
        targetSource.clip = newClip;
        targetSource.Play();

        if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
        // The old source is handed to the crossfade before the field below is overwritten.
        _fadeCoroutine = StartCoroutine(CrossfadeRoutine(_currentActiveSource, targetSource, _fadeDuration));
        _currentActiveSource = targetSource;
    }

    public void StopWind()
    {
        if (_windSource.isPlaying)
        {
            StartCoroutine(FadeOutSource(_windSource, _fadeDuration, true));
        }
    }

    private AudioClip GetClipByTrack(AmbientTrack track)
    {
        switch (track)
        {
            case AmbientTrack.Menu: return _menuClip;
            case AmbientTrack.MainRun: return _mainRunClip;
            case AmbientTrack.RocketLaunch: return _rocketLaunchClip;
            case AmbientTrack.PlayerVictory: return _defeatClip;
            case AmbientTrack.WindNoise: return _windNoiseClip;
            default: return null;
        }
    }

    /// <summary>
    /// Корутина кросс-фейдинга фоновой музыки с учетом множителя GlobalVolume.
    /// </summary>
    private IEnumerator CrossfadeRoutine(AudioSource fadeOutSource, AudioSource fadeInSource, float duration)
    {
        float elapsed = 0f;
        // The outgoing volume is turned into a fraction of the global volume, so an interrupted
        // fade continues from its current level. For example, 0.4 under a global 0.8 gives a
        // weight of 0.5, which then falls to 0. With a global volume of 0 the weight is 0.
        float startFadeOutWeight = (fadeOutSource != null && GlobalVolume > 0) ? fadeOutSource.volume / GlobalVolume : 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame the weight can go past 1. Mathf.Lerp clamps it, so volumes stop at
            // their end values.
            float weight = elapsed / duration;
            float currentGlobal = GlobalVolume;

            if (fadeOutSource != null)
            {
                float currentWeight = Mathf.Lerp(startFadeOutWeight, 0f, weight);
                fadeOutSource.volume = currentGlobal * currentWeight;
            }
            if (fadeInSource != null)
            {
                // Громкость входящего трека тянем до глобальной
                fadeInSource.volume = Mathf.Lerp(0f, currentGlobal, weight);
            }
            yield return null;
        }

        // Clearing the handle lets UpdateAllSourcesVolume control the active source again.
        if (fadeOutSource != null) fadeOutSource.Stop();
        if (fadeInSource != null) fadeInSource.volume = GlobalVolume;
        _fadeCoroutine = null;
    }

    /// <summary>
    /// Независимый плавный фейн-ин источника звука с базовым множителем.
    /// </summary>
    private IEnumerator FadeInSource(AudioSource source, float targetVolumeMultiplier, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // For example, with a multiplier of 0.6 over 1.5 s, the weight at 0.75 s is 0.3.
            float weight = Mathf.Lerp(0f, targetVolumeMultiplier, elapsed / duration);
            source.volume = GlobalVolume * weight;
            yield return null;
        }
        source.volume = GlobalVolume * targetVolumeMultiplier;
    }

    /// <summary>
    /// Независимый плавный фейн-аут источника звука с учетом пропорций.
    /// </summary>
    private IEnumerator FadeOutSource(AudioSource source, float duration, bool stopAtEnd)
    {
        if (source == null) yield break;
        float elapsed = 0f;
        // Uses the same weight conversion as the crossfade, so the fade starts from the source's
        // current level.
        float startWeight = (GlobalVolume > 0) ? source.volume / GlobalVolume : 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float weight = Mathf.Lerp(startWeight, 0f, elapsed / duration);
            source.volume = GlobalVolume * weight;
            yield return null;
        }
        source.volume = 0f;
        // Both callers in this class pass true.
        if (stopAtEnd) source.Stop();
    }

    /// <summary>
    /// Воспроизведение короткого игрового звука (удар, взрыв ракеты) в указанной точке.
    /// </summary>
    public static void PlaySFX(AudioClip clip, Vector3 position, float volumeMultiplier = 1f, float pitchRange = 0.05f)
    {
        if (clip == null) return;

        // Each sound gets its own object so several can overlap. A spatialBlend of 0 makes the
        // sound 2D, so the position does not change its loudness.
        GameObject sfxObj = new GameObject("SFX_" + clip.name);
        sfxObj.transform.position = position;
        AudioSource sfxSource = sfxObj.AddComponent<AudioSource>();
        sfxSource.clip = clip;
        sfxSource.volume = GlobalVolume * volumeMultiplier;
        // The default range of 0.05 gives a pitch between 0.95 and 1.05.
        sfxSource.pitch = Random.Range(1f - pitchRange, 1f + pitchRange);
        sfxSource.spatialBlend = 0f;

        sfxSource.Play();
        // A higher pitch plays the clip faster, so the lifetime is divided by the pitch. For
        // example, a 2 s clip at pitch 1.05 lives about 1.9 s.
        Destroy(sfxObj, clip.length / sfxSource.pitch);
    }
}
