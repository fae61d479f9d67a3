using UnityEngine;

public class CameraController : MonoBehaviour
{
    private enum CameraState { CinematicStart, FollowLeader, AutoScrollRight, FocusOnRocket }
    /// <summary>
    /// Starts as CinematicStart, the first enum value, so the camera holds still until a chelik
    /// becomes active.
    /// </summary>
    private CameraState _currentState;

    [Header("Follow Settings")]
    [SerializeField] private float _smoothSpeed = 5f;

    [Header("Auto Scroll Settings")]
    [SerializeField] private float _autoScrollSpeed = 3f;

    private Transform _rocketTarget;
    private float _rocketOffsetY;
    private float _rocketOffsetZ;

    private void Start()
    {
        // Стартовое состояние (CinematicStart) камерой уже определено. 
        // Переход в Gameplay происходит сразу, как только появляется первый активный челик.

        LevelGenerator.OnLevelEndReached += HandleLevelEndReached;
    }

    private void OnDestroy()
    {
        LevelGenerator.OnLevelEndReached -= HandleLevelEndReached;
    }

    private void LateUpdate()
    {
        switch (_currentState)
        {
            case CameraState.CinematicStart:
                ExecuteCinematicStart();
                break;
            case CameraState.FollowLeader:
                ExecuteFollowLeader();
                break;
            case CameraState.AutoScrollRight:
                ExecuteAutoScroll();
                break;
            case CameraState.FocusOnRocket:
                ExecuteFocusOnRocket();
                break;
        }
    }

    /// <summary>
    /// Кинематографический старт сцены. Камера стоит на месте.
    /// </summary>
    private void ExecuteCinematicStart()
    {
        // Как только HasActiveCheliks становится true, значит первый челик наконец ожил и появился в PlayArea.
        // Камера сразу же переключается в состояние слежения, а игра немедленно запускает всех остальных!
        if (CheliksSpawner.HasActiveCheliks)
        {
            // The state changes in the same frame, so ChangeState to Gameplay is requested only
            // once. Returning from auto-scroll does not request it again.
            _currentState = CameraState.FollowLeader;

            // Запуск игровой логики по состоянию камеры
            GameSceneManager.Instance.ChangeState(GameSceneManager.GameState.Gameplay);
            Debug.Log("[Камера] Игра началась! Первый челик ожил, переходим к слежению.");
        }
    }

    private void ExecuteFollowLeader()
    {
        if (!CheliksSpawner.HasActiveCheliks)
        {
            // Если активных челов вообще нет, переходим на монотонный автоскролл
            _currentState = CameraState.AutoScrollRight;
            Debug.Log("[Камера] Все бегущие челики погибли. Включен автоскролл.");
            return;
        }

        // Жестко читаем стабильный X бегущего по плоскости чела!
        float targetX = CheliksSpawner.firstChelikXPos;

        // Only X follows the runner. Y and Z stay where they are.
        Vector3 dest = transform.position;
        dest.x = targetX;

        // The step is _smoothSpeed * deltaTime. At 5 and 60 fps it closes about 8% of the gap per
        // frame, and a factor above 1 is clamped into a snap.
        transform.position = Vector3.Lerp(transform.position, dest, _smoothSpeed * Time.deltaTime);
    }

    private void ExecuteAutoScroll()
    {
        // Если появился бегущий челик откуда-то — возвращаем слежение!
        if (CheliksSpawner.HasActiveCheliks)
        {
            _currentState = CameraState.FollowLeader;
            Debug.Log("[Камера] Обнаружен активный челик! Возврат к слежению.");
            return;
        }

        // Монотонное движение вправо.
        transform.Translate(Vector3.right * _autoScrollSpeed * Time.deltaTime, Space.World);
    }

    private void ExecuteFocusOnRocket()
    {
        if (_rocketTarget == null) return;

        Vector3 dest = new Vector3(
            _rocketTarget.position.x,
            _rocketTarget.position.y + _rocketOffsetY,
            _rocketTarget.position.z + _rocketOffsetZ
        );

        transform.position = Vector3.Lerp(transform.position, dest, _smoothSpeed * Time.deltaTime);
    }

    private void HandleLevelEndReached()
    {
        var rocket = Rocket.Instance;
        // Without a Rocket.Instance the camera stays in its current state.
        if (rocket != null)
        {
            _rocketTarget = rocket.transform;
            // Offsets taken at level end keep the camera's current height and depth relative to
            // the rocket while X centres on it.
            _rocketOffsetY = transform.position.y - _rocketTarget.position.y;
            _rocketOffsetZ = transform.position.z - _rocketTarget.position.z;
            _currentState = CameraState.FocusOnRocket;
            Debug.Log("[Камера] Финиш! Центрируемся по ракете.");
        }
    }
}
