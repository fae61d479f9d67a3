using UnityEngine;

/// <summary>
/// Шаблон шума рельефа: значение 0..1 из шума Перлина, свой ландшафт для каждого сида.
/// </summary>
public class NoisePattern : ScriptableObject
{
    [SerializeField] private float _frequency = 0.1f;

    public float GetNoiseValue(float x, float y, int seed)
    {
        return Mathf.Clamp01(Mathf.PerlinNoise((x + seed) * _frequency, (y + seed) * _frequency));
    }
}
