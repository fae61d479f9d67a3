using UnityEngine;

/// <summary>
/// Данные игрока между забегами: лучший счёт хранится в PlayerPrefs.
/// </summary>
public static class PlayerData
{
    public static int BestScore { get; private set; }

    public static void UpdateBestScore(int score)
    {
        if (score <= BestScore) return;

        BestScore = score;
        PlayerPrefs.SetInt("BestScore", BestScore);
    }
}
