using UnityEngine;

/// <summary>
/// Ракета в конце уровня. Добежавшие челики садятся в неё.
/// Когда бегущих не осталось, ракета с людьми на борту улетает (поражение),
/// а пустую ракету взрывает буря (победа).
/// </summary>
public class Rocket : MonoBehaviour
{
    public static Rocket Instance { get; private set; }
    public static int cheliksInside { get; private set; }

    [SerializeField] private float _takeOffSpeed = 5f;

    private bool _isLaunched;

    private void Awake()
    {
        Instance = this;
        cheliksInside = 0;
    }

    private void Update()
    {
        if (!_isLaunched && cheliksInside > 0 &&
            GameSceneManager.Instance.CurrentState == GameSceneManager.GameState.LevelEndReached &&
            !CheliksSpawner.HasActiveCheliks)
        {
            _isLaunched = true;
            Debug.Log($"[Ракета] Взлёт! Людей на борту: {cheliksInside}");
            GameSceneManager.Instance.ChangeState(GameSceneManager.GameState.PlayerDefeat);
        }

        if (_isLaunched)
        {
            transform.position += _takeOffSpeed * Time.deltaTime * Vector3.up;
        }
    }

    public static void AddChelik()
    {
        cheliksInside++;
        Debug.Log($"[Ракета] Челик поднялся на борт. Всего: {cheliksInside}");
    }

    public void ExplodeRocket()
    {
        Debug.Log("[Ракета] Буря взорвала пустую ракету!");
        Destroy(gameObject);
        GameSceneManager.Instance.ChangeState(GameSceneManager.GameState.PlayerVictory);
    }
}
