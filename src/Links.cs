/*
 * Copies scene references into static fields in Awake so other code can reach the garbage
 * container and level tilemap; they stay unset until then.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class Links : MonoBehaviour
{
    public static Transform GarbageContainer;
    public static Tilemap LevelMap;

    [SerializeField] private Transform _garbageContainer;
    [SerializeField] private Tilemap _levelMap;

    private void Awake()
    {
        GarbageContainer = _garbageContainer;
        LevelMap = _levelMap;
    }
}
