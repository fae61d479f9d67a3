/*
 * Keeps one scene-wide score and combo multiplier and shows them in two TMP text fields, reached
 * through static members that forward to the single surviving instance. AddScore multiplies points
 * by the current combo, while IncrementCombo and ResetCombo change the combo. Update counts down a
 * per-step timer that drops the combo one level at a time, with shorter windows at higher combos.
 * Every combo change goes through UpdateComboTextVisuals, which sets a target font size and
 * restarts the fade coroutine, and Update eases the real size toward that target.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class ScoreManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject in Awake.
    /// </summary>
    private static ScoreManager Instance;
    [Header("Links")]
    [SerializeField] 
    private TMP_Text _scoreText;
    [SerializeField] 
    private TMP_Text _comboText;
    
    [Header("Combo Settings")]
    [SerializeField] 
    private float _comboDuration = 3f;
    
    [Header("UI Visual Settings")]
    [SerializeField] 
    private float _textShowDuration = 2f;
    [SerializeField] 
    private float _fadeSpeed = 4f;
    [SerializeField] 
    private float _baseFontSize = 36f;
    [SerializeField] 
    private float _maxFontSize = 72f;
    [SerializeField] 
    private float _fontSizeStep = 3f;
    [SerializeField] 
    private float _scaleSpeed = 15f;

    /// <summary>
    /// Starts at 1, the neutral multiplier; values above 1 mean an active combo whose timer is
    /// running.
    /// </summary>
    private int _currentCombo = 1;
    private int _maxCombo = 1;
    private int _currentScore = 0;
    /// <summary>
    /// Seconds left before the combo drops one level; counted down only while the combo is above 1.
    /// </summary>
    private float _comboTimer = 0f;

    private float _targetFontSize;
    private Coroutine _fadeCoroutine;
    
    public static int CurrentScore => Instance._currentScore;
    public static int CurrentCombo => Instance._currentCombo;
    public static int MaxCombo => Instance._maxCombo;
    /// <summary>
    /// Fraction of the current window still left, e.g. combo 3 with a 3 s base gives a 1 s window,
    /// so 0.5 s left reads 0.5; 0 with no combo.
    /// </summary>
    public static float ComboProgress => Instance._currentCombo <= 1 ? 0f : Instance._comboTimer / Instance.GetCurrentComboDuration();
    
    private void Awake()
    {
        if (Instance == null) 
            Instance = this;
        else 
            Destroy(gameObject);
    }

    private void Start()
    {
        _targetFontSize = _baseFontSize;
        
        if (_comboText != null)
        {
            // The combo text starts at base size and fully transparent, so nothing shows until the
            // combo first goes above 1.
            _comboText.fontSize = _baseFontSize;
            
            var color = _comboText.color;
            color.a = 0f;
            _comboText.color = color;
        }
        
        if (_scoreText != null) 
            _scoreText.text = _currentScore.ToString();
    }

    private void Update()
    {
        if (_currentCombo > 1)
        {
            _comboTimer -= Time.deltaTime;

            if (_comboTimer <= 0f)
                DecayCombo();
        }
        
        if (_comboText != null && _comboText.color.a > 0f)
        {
            // Eases by a frame-scaled fraction each frame, and stops easing once the text has
            // fully faded.
            _comboText.fontSize = Mathf.Lerp(_comboText.fontSize, _targetFontSize, Time.deltaTime * _scaleSpeed);
        }
    }
    
    /// <summary>
    /// Higher combos give shorter windows: with a 3 s base, x2 lasts 1.5 s and x3 lasts 1 s.
    /// </summary>
    private float GetCurrentComboDuration() => _comboDuration / _currentCombo;

    private void DecayCombo()
    {
        _currentCombo--;

        if (_currentCombo <= 1)
        {
            _currentCombo = 1;
            _comboTimer = 0f;
        }
        else
        {
            // Dropping a level restarts the timer with the lower level's longer window, e.g. x3
            // expiring gives x2 with 1.5 s.
            _comboTimer = GetCurrentComboDuration();
        }
        
        UpdateComboTextVisuals();
    }

    private void UpdateComboTextVisuals()
    {
        if (_comboText == null) return;
        
        if (_currentCombo > 1)
        {
            _comboText.text = "x" + _currentCombo;
            
            // Grows one step per level up to the cap: with defaults x5 gives 36 + 15 = 51, and x12
            // or above gives 72.
            _targetFontSize = Mathf.Min(_baseFontSize + (_currentCombo * _fontSizeStep), _maxFontSize);

            var color = _comboText.color;
            color.a = 1f;
            _comboText.color = color;

            // Stopping the previous fade restarts the show delay from this combo change.
            if (_fadeCoroutine != null) 
                StopCoroutine(_fadeCoroutine);
            
            _fadeCoroutine = StartCoroutine(FadeComboTextRoutine());
        }
        else
        {
            _targetFontSize = _baseFontSize;
        }
    }

    private IEnumerator FadeComboTextRoutine()
    {
        yield return new WaitForSeconds(_textShowDuration);
        
        var textColor = _comboText.color;
        
        while (textColor.a > 0f)
        {
            // The colour is read once after the wait, so if the combo is still above 1 the alpha
            // is full here and the routine ends, leaving the text shown; once fading starts the
            // alpha is below 1 and this check no longer fires.
            if (_currentCombo > 1 && textColor.a >= 1f)
            {
                yield break;
            }
            
            // Fades by _fadeSpeed alpha per second, so the default 4 clears the text in 0.25 s.
            textColor.a = Mathf.MoveTowards(textColor.a, 0f, Time.deltaTime * _fadeSpeed);
            _comboText.color = textColor;
            
            yield return null;
        }
    }

    public static void AddScore(int basePoints, Transform targetTransform = null)
    {
        if (Instance == null) 
            return;
        
        // Uses the combo at call time, e.g. 10 base points at x3 add 30.
        var scorePoints = basePoints * Instance._currentCombo;
        
        Instance._currentScore += scorePoints;
        
        // The popup appears only when a target and a ScoreTextManager exist; the total updates
        // either way.
        if (targetTransform != null && ScoreTextManager.Instance != null)
        {
            ScoreTextManager.Instance.ShowScorePoints(scorePoints, targetTransform);
        }

        if (Instance._scoreText == null) 
            return;
        
        Instance._scoreText.text = Instance._currentScore.ToString();
    }

    public static void IncrementCombo()
    {
        if (Instance == null)
            return;
        
        Instance._currentCombo++;
        // Going from 1 to 2 with the default 3 s base starts a 1.5 s window.
        Instance._comboTimer = Instance.GetCurrentComboDuration();
        Instance.UpdateComboTextVisuals();
        
        // The highest combo reached; decay and reset never lower it.
        Instance._maxCombo = Mathf.Max(Instance._maxCombo, Instance._currentCombo);
    }

    public static void ResetCombo()
    {
        if (Instance == null)
            return;
        
        Instance._currentCombo = 1;
        Instance._comboTimer = 0f;
        // At combo 1 this only resets the target size; any fade already running decides when the
        // text disappears.
        Instance.UpdateComboTextVisuals();
    }
}
