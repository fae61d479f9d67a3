/*
 * Runs the scene's game flow as a five-state machine: ChangeState calls an exit hook for the old
 * state and an entry hook for the new one, and each entry hook toggles the HUD, storm, abilities
 * and ambient audio for its phase. Initialization is entered straight from Start and fades the
 * scene in from black, while victory and defeat fade the HUD out and start the credits. The
 * victory flag is kept so that OnCreditsFinished can show the matching results.
 */
using UnityEngine;
using System.Collections;

public class GameSceneManager : MonoBehaviour
{
    // --- State Machine Architecture ---

    public enum GameState
    {
        Initialization,
        Gameplay,
        LevelEndReached,
        PlayerVictory,
        PlayerDefeat
    }

    [Header("Game Control")]
    [SerializeField] private SpriteRenderer _fadeFilter;
    [SerializeField] private Ecliptor _ecliptor;
    [SerializeField] private Light _sun;
    [SerializeField] private Storm _storm;
    [SerializeField] private CreditsControls _creditsControls;
    [SerializeField] private ResultsPanelControls _resultsPanel;
    [SerializeField] private Canvas _gameCanvas;
    [SerializeField] private GameObject _abilitiesPanel;
    [SerializeField] private LevelProgressBar _levelProgressBar;
    [SerializeField] private float _fadeOutAnimationDuration = 2f;

    public static GameSceneManager Instance { get; private set; }
    public GameState CurrentState => _currentState;

    /// <summary>
    /// Defaults to Initialization, the first enum member, which matches the state Start enters
    /// without going through ChangeState.
    /// </summary>
    private GameState _currentState;
    private float _defaultSunIntensity;
    private Animator _ecliptorAnimator;
    private CanvasGroup _gameCanvasGroup;
    private bool _isVictory;

    #region Unity Lifecycle

    private void Awake()
    {
        // Реализация Singleton для быстрого доступа из любых классов
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

		_defaultSunIntensity = _sun.intensity;
		// This animator stays as it is until the opening fade finishes, when it is enabled.
		_ecliptorAnimator = _ecliptor.GetComponent<Animator>();
        _gameCanvasGroup = _gameCanvas.GetComponent<CanvasGroup>();
    }

    private void Start()
    {
        EnterState(GameState.Initialization);
    }
    #endregion

    #region State Machine Core

    public void ChangeState(GameState newState)
    {
        // Requests for the current state are ignored, so entry hooks never rerun for a repeated
        // state; ChangeState(Initialization) at startup would do nothing.
        if (_currentState == newState) return;

        Debug.Log($"[Менеджер Игры] Смена состояния: {_currentState} -> {newState}");

        ExitState(_currentState);
        _currentState = newState;
        EnterState(_currentState);
    }

    private void EnterState(GameState state)
    {
        switch (state)
        {
            case GameState.Initialization:
                StartCoroutine(OnInitializationEnter());
                break;

            case GameState.Gameplay:
                OnGameplayEnter();
                break;

            case GameState.LevelEndReached:
                OnLevelEndReachedEnter();
                break;

            case GameState.PlayerVictory:
                OnPlayerVictoryEnter();
                break;

            case GameState.PlayerDefeat:
                OnPlayerDefeatEnter();
                break;
        }
    }

    /// <summary>
    /// Every case is empty, so leaving a state has no effect; exit work placed here would run
    /// before _currentState changes.
    /// </summary>
    private void ExitState(GameState state)
    {
        switch (state)
        {
            case GameState.Initialization: break;
            case GameState.Gameplay: break;
            case GameState.LevelEndReached: break;
            case GameState.PlayerVictory: break;
            case GameState.PlayerDefeat: break;
        }
    }

    #endregion

    #region State Logic Hooks

    // --- Initialization ---
    private IEnumerator OnInitializationEnter()
    {
        // Everything gameplay-related starts hidden or disabled, with the sun off and the fade
        // filter opaque black, so the scene opens dark.
        _gameCanvas.gameObject.SetActive(false);

        _gameCanvasGroup.alpha = 0;

        _abilitiesPanel.SetActive(false);

        _levelProgressBar.gameObject.SetActive(false);

        _sun.intensity = 0;

        AbilitiesManager.Instance.enabled = false;

        _ecliptor.enabled = false;
        
        _storm.enabled = false;

        _fadeFilter.color = Color.black;

        AudioManager.Instance.PlayAmbient(AudioManager.AmbientTrack.WindNoise);

        // Holds the black screen for the fade duration before the HUD canvas is activated and the
        // fade begins.
        yield return new WaitForSeconds(_fadeOutAnimationDuration);
        
        _gameCanvas.gameObject.SetActive(true);

        yield return StartFadeoutAnimation();

        _ecliptor.enabled = true;

        _ecliptorAnimator.enabled = true;

        // This routine ends without changing state, leaving the game in Initialization.
        Debug.Log("[Менеджер Игры] Фаза: Инициализация уровня.");
    }

    private IEnumerator StartFadeoutAnimation()
    {
        while (_fadeFilter.color.a >= .05f)
        {
            // Per-frame step of deltaTime / duration: with 2 s and 0.02 s frames each step is
            // 0.01, so the loop runs about 95 frames until the filter alpha drops below 0.05.
            var t = 1 / _fadeOutAnimationDuration * Time.deltaTime;

            _fadeFilter.color -= t * new Color(0, 0, 0, 1);

            // Sun brightness rises by the same fraction of its cached value, ending near 95% of
            // it, because only the canvas alpha is snapped afterwards.
            _sun.intensity += t * _defaultSunIntensity;

            _gameCanvasGroup.alpha += t;

            yield return null;
        }

        _gameCanvasGroup.alpha = 1;
    }

    // --- Gameplay ---
    private void OnGameplayEnter()
    {
        _levelProgressBar.gameObject.SetActive(true);

        // The bar is activated before Initialize is called on it.
        _levelProgressBar.Initialize();

        _abilitiesPanel.SetActive(true);

        _storm.enabled = true;

        AudioManager.Instance.PlayAmbient(AudioManager.AmbientTrack.MainRun);

        AbilitiesManager.Instance.enabled = true;

        Debug.Log("[Менеджер Игры] Фаза: Начало геймплея! Гонка смерти началась.");
    }

    // --- Level End Reached ---
    private void OnLevelEndReachedEnter()
    {
        Debug.Log("[Менеджер Игры] Фаза: Достигнут конец уровня. Ракета близко.");
    }

    // --- Player Victory ---
    private void OnPlayerVictoryEnter()
    {
        StartCoroutine(EndFadeInAnimation());

        // Read later by OnCreditsFinished once the credits end.
        _isVictory = true;

        AudioManager.Instance.PlayAmbient(AudioManager.AmbientTrack.PlayerVictory);

        AbilitiesManager.Instance.enabled = false;

        _creditsControls.StartCredits();

        Debug.Log("[Менеджер Игры] Фаза: ПОБЕДА ИГРОКА! Все челики аннигилированы.");
    }

    // --- Player Defeat ---
    private void OnPlayerDefeatEnter()
    {
        // Mirrors the victory entry with a different track and the flag cleared.
        StartCoroutine(EndFadeInAnimation());

        _isVictory = false;

        AudioManager.Instance.PlayAmbient(AudioManager.AmbientTrack.RocketLaunch);

        AbilitiesManager.Instance.enabled = false;

        _creditsControls.StartCredits();

        Debug.Log("[Менеджер Игры] Фаза: ПРОИГРЫШ. Челики смогли эвакуироваться.");
    }

    private IEnumerator EndFadeInAnimation()
    {
        // Same per-frame step as the fade-in, counting the canvas alpha down from its current
        // value.
        while (_gameCanvasGroup.alpha >= .05f)
        {
            var t = 1 / _fadeOutAnimationDuration * Time.deltaTime;

            _gameCanvasGroup.alpha -= t;

            yield return null;
        }

        _gameCanvasGroup.alpha = 0;
    }

    public void OnCreditsFinished()
    {
        // Whichever of the victory or defeat entries ran last decides which results are shown.
        _resultsPanel.ShowResults(_isVictory);
    }
    #endregion
}
