using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pre-allocates ScoreText popups and keeps at most one active popup per target by stacking hits
/// onto it.
/// </summary>
public class ScoreTextManager : MonoBehaviour
{
    public static ScoreTextManager Instance { get; private set; }

    [SerializeField] private ScoreText _textPrefab;
    [SerializeField] private int _poolSize = 20;
    private List<ScoreText> _pool = new List<ScoreText>();

    private void Awake()
    {
        // The last ScoreTextManager to wake becomes Instance.
        Instance = this;
        // Заранее создаем пул для максимальной оптимизации
        for (int i = 0; i < _poolSize; i++)
        {
            ScoreText newText = Instantiate(_textPrefab, transform);
            newText.gameObject.SetActive(false);
            _pool.Add(newText);
        }
    }

    public void ShowScorePoints(float scoreAmount, Transform target)
    {
        // 1. Ищем, нет ли УЖЕ активного текста на этой же цели (для стака)
        foreach (ScoreText existingText in _pool)
        {
            // The stacking pass runs first, so repeated hits on one target merge into a single
            // popup.
            if (existingText.gameObject.activeSelf && existingText.Target == target)
            {
                existingText.Setup(scoreAmount, target, false);
                return;
            }
        }

        // 2. Если нет — берем любой свободный объект из пула
        foreach (ScoreText newText in _pool)
        {
            // Only if nothing is stacking is a free popup taken.
            if (!newText.gameObject.activeSelf)
            {
                newText.gameObject.SetActive(true);
                newText.Setup(scoreAmount, target, true);
                return;
            }
        }

        // Запасной вариант: если все объекты заняты, создаем новый лишний
        ScoreText extraText = Instantiate(_textPrefab, transform);
        // The extra popup stays in the pool afterwards, so the pool grows to peak demand and never
        // shrinks.
        extraText.Setup(scoreAmount, target, true);
        _pool.Add(extraText);
    }
}
