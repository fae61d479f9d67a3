/*
 * Shows the end-of-run results panel. ShowResults picks the victory or defeat texts, blanks the
 * counters, and reads the score, the max combo and the count of humans inside the rocket. It then
 * starts a coroutine that reveals each counter after a fixed delay. The coroutine adds a rocket
 * bonus or penalty and a per-human penalty to the running total, floors it at zero and saves it
 * through PlayerData. Last, it highlights the total and shows the menu button, which loads the
 * scene named Menu.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResultsPanelControls : MonoBehaviour
{
    [Header("Headers & Descriptions")]
    
    [SerializeField] private TMP_Text _titleText;

    [SerializeField] private string _victoryTitle = "ТОТАЛЬНАЯ АННИГИЛЯЦИЯ";
    [SerializeField] private string _defeatTitle = "ЧЕЛОВЕЧЕСТВО СПАСЛОСЬ";

    [Space]
    [SerializeField] private TMP_Text _descriptionText;

    [SerializeField] private string _victoryDesc = "Вы успешно зачистили планету от паразитов. Ракета уничтожена.";
    [SerializeField] private string _defeatDesc = "Вам не удалось остановить людей. Часть выживших покинула сектор.";

    [SerializeField] private string _rawScorePrefix = "Сырые очки: ";

    [Header("Counters Texts (Pre-texts inside fields)")]
    [SerializeField] private TMP_Text _rawScoreText;

    [SerializeField] private string _maxComboPrefix = "Максимальное комбо: ";

    [Space]
    [SerializeField] private TMP_Text _maxComboText;

    [SerializeField] private string _rocketStatusPrefix = "Статус ракеты: ";

    [Space]
    [SerializeField] private TMP_Text _rocketStatusText;

    [SerializeField] private string _rocketDestroyedText = "УНИЧТОЖЕНА (+10000)";
    [SerializeField] private string _rocketEscapedText = "УЛЕТЕЛА (-10000)";

    [SerializeField] private string _humansEscapedPrefix = "Людишек сбежало: ";

    [Space]
    [SerializeField] private TMP_Text _humansEscapedText;

    [SerializeField] private string _finalScorePrefix = "ИТОГОВЫЙ СЧЕТ: ";

    [Space]
    [SerializeField] private TMP_Text _finalScoreText;

    [Header("Animation Settings")]
    [SerializeField] private float _delayBetweenCounters = 0.8f;

    [SerializeField, ColorUsage(false)] private Color _finalScoreColor = Color.red;

    [Header("Links")]
    [SerializeField] private UnityEngine.UI.Button _menuButton;

    private int _calculatedFinalScore;

    private void Awake()
    {
        if (_menuButton != null)
        {
            _menuButton.gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
    }

    public void ShowResults(bool isVictory)
    {
        // The object must be active before StartCoroutine below, because Unity cannot start a
        // coroutine on an inactive object.
        gameObject.SetActive(true);

        // Прячем кнопку возврата в меню до конца анимации
        if (_menuButton != null)
        {
            _menuButton.gameObject.SetActive(false);
        }

        if (isVictory)
        {
            _titleText.text = _victoryTitle;
            _descriptionText.text = _victoryDesc;
        }
        else
        {
            _titleText.text = _defeatTitle;
            _descriptionText.text = _defeatDesc;
        }

        _rawScoreText.text = _rawScorePrefix + " -";
        _maxComboText.text = _maxComboPrefix + " -";
        _rocketStatusText.text = _rocketStatusPrefix + " -";
        _humansEscapedText.text = _humansEscapedPrefix + " -";

        // These values are read once here and passed to the coroutine, so later changes to these
        // statics do not change the breakdown being shown.
        int rawScore = ScoreManager.CurrentScore;
        int maxCombo = ScoreManager.MaxCombo;
        int humansCount = Rocket.cheliksInside;

        // Рассчитываем базовый итоговый счет сразу при показе
        _calculatedFinalScore = rawScore;
        
        // Начальное значение итога показываем обычным белым текстом
        _finalScoreText.text = _finalScorePrefix + " " + _calculatedFinalScore.ToString();
        _finalScoreText.color = Color.white;

        StartCoroutine(CalculateResultsRoutine(rawScore, maxCombo, isVictory, humansCount));
    }

    private IEnumerator CalculateResultsRoutine(int rawScore, int maxCombo, bool isVictory, int humansCount)
    {
        yield return new WaitForSeconds(_delayBetweenCounters);
        _rawScoreText.text = _rawScorePrefix + " " + rawScore.ToString();

        yield return new WaitForSeconds(_delayBetweenCounters);
        _maxComboText.text = _maxComboPrefix + " x" + maxCombo.ToString();

        // Ракета
        yield return new WaitForSeconds(_delayBetweenCounters);
        // Victory adds 10000 and defeat subtracts 10000. The rocket status strings state the same
        // amounts, so the two must be kept in step.
        int rocketModifier = isVictory ? 10000 : -10000;
        string rocketResultString = isVictory ? _rocketDestroyedText : _rocketEscapedText;
        _rocketStatusText.text = _rocketStatusPrefix + " " + rocketResultString;

        _calculatedFinalScore += rocketModifier;
        _finalScoreText.text = _finalScorePrefix + " " + _calculatedFinalScore.ToString();

        // Челики
        yield return new WaitForSeconds(_delayBetweenCounters);
        // Each human costs 1000; with 3 humans the line shows the prefix, then 3 and (-3000).
        int humansModifier = humansCount * -1000;
        _humansEscapedText.text = $"{_humansEscapedPrefix} {humansCount}({humansModifier})";

        _calculatedFinalScore += humansModifier;
        // Example: raw score 5000 on a defeat with 3 humans gives 5000 - 10000 - 3000 = -8000,
        // which is clamped to 0 and then shown and saved.
        _calculatedFinalScore = Mathf.Clamp(_calculatedFinalScore, 0, int.MaxValue);
        
        _finalScoreText.text = _finalScorePrefix + _calculatedFinalScore.ToString();

        // Runs once per ShowResults with the clamped total, before the final highlight delay.
        PlayerData.UpdateBestScore(_calculatedFinalScore);

        // Half the usual delay, so at the default 0.8 s the whole reveal takes 4 × 0.8 + 0.4 = 3.6
        // s.
        yield return new WaitForSeconds(_delayBetweenCounters * 0.5f);

        // Подсвечиваем итоговый счет
        _finalScoreText.color = _finalScoreColor;

        // Очки подсчитаны — показываем кнопку возврата в меню
        if (_menuButton != null)
        {
            _menuButton.gameObject.SetActive(true);
        }
    }

    public void BackToMenuBtnClick()
    {
        SceneManager.LoadScene("Menu");
    }
}
