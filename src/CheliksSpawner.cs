/*
 * Spawns chelik prefabs onto the ground and tracks them, so static accessors can report whether
 * any are still active and how far right the leading one is. Start caches existing children and
 * waits for the end of the first frame. It then places a starting bonfire and an initial group
 * around the camera centre, and launches an endless coroutine that drops groups or bonfire camps
 * just past the right edge of the view. Every placement is a downward raycast from _raycastStartY,
 * and a miss spawns nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CheliksSpawner : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a later spawner destroys its own GameObject, so the static accessors
    /// read only this one.
    /// </summary>
    public static CheliksSpawner Instance { get; private set; }

    [SerializeField] private int _initialCheliksCount = 5;
    /// <summary>
    /// Offset window (min, max) from the camera centre, used only for the starting spawns;
    /// OnDrawGizmosSelected draws its two edges.
    /// </summary>
    [SerializeField] private Vector2 _spawnRangeFromCamera = new Vector2(-5f, 5f);
    [Header("Spawn Settings")]
    [SerializeField] private GameObject _chelikPrefab;

    [Header("Dynamic Wave Settings")]
    [SerializeField] private float _spawnCheckInterval = 5f; // Интервал проверок при спавне
    [Range(0f, 100f)]
    [SerializeField] private float _spawnChance = 40f; // Шанс появления одного челика
    [Range(0f, 100f)]
    [SerializeField] private float _campSpawnChance = 30f; // Шанс найти за кадром рядом Выживший Лагерь
    [SerializeField] private int _maxBonusCheliks = 4; // Максимум "бонусных" челиков рядом с лагерем
    [SerializeField] private int _maxSkippedSpawns = 3; // максимальное количество пропущенных Спавнов
    [SerializeField] private float _raycastStartY = 15f;
    [SerializeField] private float _raycastDistance = 30f;
    [Header("Raycast Settings")]
    [SerializeField] private LayerMask _groundLayer;

    [Header("Atmosphere Prefabs")]
    [SerializeField] private GameObject _bonfirePrefab;

    /// <summary>
    /// Pre-placed children plus every chelik spawned here. Destroyed entries compare equal to null
    /// and are pruned by each reader before use.
    /// </summary>
    private readonly List<Transform> _cheliks = new();
    /// <summary>
    /// Number of consecutive failed spawn rolls; a forced spawn uses it.
    /// </summary>
    private int _skippedSpawns;

    /// <summary>
    /// Returns 0 with no spawner; otherwise the rightmost enabled chelik's x, or the camera x when
    /// none is enabled.
    /// </summary>
    public static float firstChelikXPos
    {
        get
        {
            if (Instance != null)
            {
                return Instance.GetFirstChelikPositionX();
            }
            return 0;
        }
    }

    /// <summary>
    /// True only if a tracked chelik has an enabled CheliksAI. CheliksAI disables itself on death
    /// before destroying its object, and CheliksInvoker enables it on trigger contact.
    /// </summary>
    public static bool HasActiveCheliks { get => Instance != null && Instance.CheckForActiveCheliks(); }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator Start()
    {
        // Кэшируем существующих челиков из иерархии
        for (int i = 0; i < transform.childCount; i++)
        {
            // Only children present before any spawning are cached here; SpawnChelikAtX adds its
            // own instances later.
            _cheliks.Add(transform.GetChild(i));
        }

        // Ждем 1 кадр, чтобы гарантированно применить все физические преобразования
        yield return new WaitForEndOfFrame();

        // Without a main camera nothing is spawned at start, but the dynamic routine is still
        // launched.
        if (Camera.main != null)
        {
            float targetZ = transform.position.z;
            // Distance from the camera to the spawner's z plane, so ViewportToWorldPoint returns
            // points on that plane; viewport (0.5, 0.5) gives the centre x.
            float cameraZ = Mathf.Abs(Camera.main.transform.position.z - targetZ);
            float camX = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cameraZ)).x;

            // --- 1. СТАРТОВЫЙ ВЫЖИВШИЙ ЛАГЕРЬ ИЛИ ОДИНОЧКА ПО ЦЕНТРУ ЭКРАНА ---
            if (_bonfirePrefab != null)
            {
                // Midpoint of the spawn range. With (-5, 5) and camX 12.3, campX is 12.3, which is
                // rounded to 12 and shifted to 12.5.
                float campX = camX + ((_spawnRangeFromCamera.x + _spawnRangeFromCamera.y) * 0.5f);

                //Округление к целому 0.5 для чистоты
                campX = Mathf.RoundToInt(campX) + 0.5f;

                RaycastHit2D hitCenter = Physics2D.Raycast(new Vector3(campX, _raycastStartY, targetZ), Vector2.down, _raycastDistance, _groundLayer);
                // A miss skips the bonfire, but the initial cheliks are still attempted.
                if (hitCenter.collider != null)
                {
                    Vector3 centerSpawnPos = new Vector3(campX, hitCenter.point.y, targetZ);
                    Instantiate(_bonfirePrefab, centerSpawnPos, Quaternion.identity, transform);
                    Debug.Log($"[Спавнер] Стартовый лагерь инициализирован в центре: {campX}");
                }
            }

            // --- 2. СПАВН ОСТАЛЬНОЙ ГРУППЫ СЛУЧАЙНО (Иные псевдо-одиночки в зоне видимости) ---
            for (int i = 0; i < _initialCheliksCount; i++)
            {
                // Offsets are independent, so after snapping two cheliks can share a grid cell.
                float randomXOffset = UnityEngine.Random.Range(_spawnRangeFromCamera.x, _spawnRangeFromCamera.y);
                float spawnXPos = camX + randomXOffset;
                SpawnChelikAtX(spawnXPos);
            }
        }

        // Запускаем корутину крайне медленного динамического появления существ
        StartCoroutine(DynamicSurvivalSpawnRoutine());
    }

    /// <summary>
    /// Loops until the game state reaches PlayerVictory or any later enum value. Each pass prunes
    /// dead entries, waits, and then rolls once for a spawn.
    /// </summary>
    private IEnumerator DynamicSurvivalSpawnRoutine()
    {
        while (true)
        {
            // --- ПЕРЕХВАТ ОСТАНОВКИ ---
            if (GameSceneManager.Instance != null &&
            GameSceneManager.Instance.CurrentState >= GameSceneManager.GameState.PlayerVictory)
            {
                yield break;
            }

            for (int i = _cheliks.Count - 1; i >= 0; i--)
            {
                // Если трансформ был уничтожен, удаляем пустую ссылку во избежание NullReferenceException
                if (_cheliks[i] == null) _cheliks.RemoveAt(i);
            }

            // The count is taken right after pruning; an empty list halves the wait, so 5 s
            // becomes 2.5 s.
            float currentInterval = _cheliks.Count == 0 ? _spawnCheckInterval * 0.5f : _spawnCheckInterval;
            yield return new WaitForSeconds(currentInterval);

            if (Camera.main != null)
            {
                // Float roll in [0, 100] against the percent chance, or a forced spawn. With
                // _maxSkippedSpawns 3, four failed rolls push the counter to 4, so the fifth check
                // spawns regardless.
                if (UnityEngine.Random.Range(0f, 100f) <= _spawnChance || _skippedSpawns > _maxSkippedSpawns)
                {
                    // --- РАСЧЕТ ЗОНЫ ЗА КАДРОМ СПРАВА ---
                    float targetZ = transform.position.z;
                    // The viewport x of 1.1 places offscreenX a tenth of the view width past the
                    // right edge.
                    float cameraZ = Mathf.Abs(Camera.main.transform.position.z - targetZ);

                    // Вычисляем мировую координату за правой границей камеры в ViewportSpace.x > 1.0f
                    float offscreenX = Camera.main.ViewportToWorldPoint(new Vector3(1.1f, 0.5f, cameraZ)).x;

                    // Ограничитель новизны: нельзя заспавнить на уже сгенерированном (пройденном) участке
                    if (offscreenX < LevelGenerator.MaxGeneratedX - 10f)
                    {
                        // A skipped pass leaves _skippedSpawns unchanged. Example: MaxGeneratedX
                        // 100 and offscreenX 85 is below 90, so nothing spawns.
                        continue;
                    }


                    var rocket = FindFirstObjectByType<Rocket>();

                    if (rocket != null)
                    {
                        // Keeps spawns more than 5 units left of the rocket; a rocket at 100
                        // rejects any offscreenX of 95 or more.
                        if (offscreenX >= rocket.transform.position.x - 5)
                        {
                            continue;
                        }
                    }

                    if (_bonfirePrefab != null && UnityEngine.Random.Range(0f, 100f) <= _campSpawnChance)
                    {
                        // --- СПАВН ВЫЖИВШЕГО ЛАГЕРЯ (Костер + рандомная группа гуманоидов) ---
                        SpawnCampAtX(offscreenX);
                    }
                    else
                    {
                        // --- ОДИНОЧКИ ИЛИ ДВОЕ ПЕРЕХОДЯТ ЧЕРЕЗ ЭКРАН ---
                        int bonusCount = UnityEngine.Random.Range(1, _maxBonusCheliks + 1);
                        // Spaced 1.2 apart before SpawnChelikAtX snaps each one: offscreenX 30.2
                        // with three cheliks gives cells 30, 31 and 33.
                        for (int j = 0; j < bonusCount; j++)
                        {
                            float groupOffset = j * 1.2f;
                            SpawnChelikAtX(offscreenX + groupOffset);
                        }
                    }

                    // Reset after any spawn attempt, even if all of its raycasts missed.
                    _skippedSpawns = 0;
                }
                else
                {
                    _skippedSpawns++;
                }
            }
        }
    }

    private void SpawnCampAtX(float centerX)
    {
        // Округление к целому со сдвигом 0.5
        centerX = Mathf.RoundToInt(centerX) + 0.5f;

        float targetZ = transform.position.z;

        // Рэйкаст скопления лагеря: костер + группы челиков
        RaycastHit2D hit = Physics2D.Raycast(new Vector3(centerX, _raycastStartY, targetZ), Vector2.down, _raycastDistance, _groundLayer);

        if (hit.collider != null)
        {
            Vector3 campSpawnPoint = new Vector3(centerX, hit.point.y, targetZ);

            // 1. Спавним центральный Костер в самой середине лагеря
            GameObject bonfireObj = Instantiate(_bonfirePrefab, campSpawnPoint, Quaternion.identity, transform);

            // Random.Range with int arguments excludes the upper bound, so each side gets 1 to
            // _maxBonusCheliks, e.g. 1 to 4.
            int leftGroupCount = UnityEngine.Random.Range(1, _maxBonusCheliks + 1);
            int rightGroupCount = UnityEngine.Random.Range(1, _maxBonusCheliks + 1);

            // 2. Спавним выживших челиков СЛЕВА от костра (с шагом 1.1 юнита)
            for (int i = 1; i <= leftGroupCount; i++)
            {
                // SpawnChelikAtX snaps these again. From centre 20.5 the left positions 19.4 and
                // 18.3 land in cells 19 and 18, and the right positions 21.6 and 22.7 land in
                // cells 22 and 23.
                float xOffset = -i * 1.1f;
                SpawnChelikAtX(centerX + xOffset);
            }

            // 3. Спавним выживших челиков СПРАВА от костра (с шагом 1.1 юнита)
            for (int i = 1; i <= rightGroupCount; i++)
            {
                float xOffset = i * 1.1f;
                SpawnChelikAtX(centerX + xOffset);
            }

            // The logged count is the number requested; cheliks whose raycast misses are not
            // spawned.
            Debug.Log($"[Спавнер] За кадром обнаружен выживший лагерь! Спавн костра и {leftGroupCount + rightGroupCount} челиков.");
        }
    }

    /// <summary>
    /// Rounds x to an integer and adds a random 0.2 to 0.8, so 7.6 lands between 8.2 and 8.8. It
    /// then places the chelik on the first _groundLayer hit below _raycastStartY, with defaults
    /// scanning y from 15 down to -15. A miss spawns and tracks nothing.
    /// </summary>
    public void SpawnChelikAtX(float xPosition)
    {
        if (_chelikPrefab == null) return;

        // 1. Округляем центр и добавляем случайное смещение внутрь квадрата (0.2 до 0.8)
        xPosition = Mathf.RoundToInt(xPosition) + UnityEngine.Random.Range(0.2f, 0.8f);

        float targetZ = transform.position.z;

        //    Луч летит строго сверху вниз (Vector2.down) с высоты _raycastStartY
        RaycastHit2D hit = Physics2D.Raycast(new Vector3(xPosition, _raycastStartY, targetZ), Vector2.down, _raycastDistance, _groundLayer);

        if (hit.collider != null)
        {
            // 2. Вычисляем стартовую позицию спавна в точке попадания луча
            Vector3 spawnPoint = new Vector3(xPosition, hit.point.y, targetZ);

            GameObject newChelik = Instantiate(_chelikPrefab, spawnPoint, Quaternion.identity, transform);

            // 3. Поднимаем созданного челика на половину его высоты hitbox во избежание спавна внутри поверхности
            CapsuleCollider2D chelikCollider = newChelik.GetComponent<CapsuleCollider2D>();
            if (chelikCollider != null)
            {
                // Lift uses the collider height scaled by the root's local y scale: size.y 2 at
                // scale 0.5 lifts by 0.5.
                float halfHeight = (chelikCollider.size.y * 0.5f) * newChelik.transform.localScale.y;
                spawnPoint.y += halfHeight;
                newChelik.transform.position = spawnPoint;
            }

            _cheliks.Add(newChelik.transform);
        }
    }

    /// <summary>
    /// Prunes destroyed entries first, then returns on the first chelik whose CheliksAI is enabled.
    /// </summary>
    private bool CheckForActiveCheliks()
    {
        for (int i = _cheliks.Count - 1; i >= 0; i--)
        {
            if (_cheliks[i] == null) _cheliks.RemoveAt(i);
        }

        for (int i = 0; i < _cheliks.Count; i++)
        {
            if (_cheliks[i].TryGetComponent<CheliksAI>(out var ai) && ai.enabled)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Рассчитывает и возвращает глобальную мировую позицию X для переднего (первого) челика.
    /// </summary>
    private float GetFirstChelikPositionX()
    {
        // Pruning first keeps the position reads below off destroyed transforms.
        for (int i = _cheliks.Count - 1; i >= 0; i--)
        {
            if (_cheliks[i] == null) _cheliks.RemoveAt(i);
        }

        // float.MinValue lets any active x replace it; foundActive tells "none enabled" apart from
        // a real result.
        float maxX = float.MinValue;
        bool foundActive = false;

        for (int i = 0; i < _cheliks.Count; i++)
        {
            if (_cheliks[i].TryGetComponent<CheliksAI>(out CheliksAI ai) && ai.enabled)
            {
                if (_cheliks[i].position.x > maxX)
                {
                    maxX = _cheliks[i].position.x;
                    foundActive = true;
                }
            }
        }

        if (foundActive)
        {
            return maxX;
        }

        // Если активных существ на поле не осталось, возвращаем позицию камеры
        return Camera.main != null ? Camera.main.transform.position.x : 0f;
    }

    /// <summary>
    /// Draws the two edges of the starting spawn window as vertical lines covering the raycast
    /// span.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        if (Camera.main != null)
        {
            float targetZ = transform.position.z;
            float cameraZ = Mathf.Abs(Camera.main.transform.position.z - targetZ);
            Vector3 camCenter = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cameraZ));

            Vector3 leftSpawnPoint = new Vector3(camCenter.x + _spawnRangeFromCamera.x, _raycastStartY, targetZ);
            Vector3 rightSpawnPoint = new Vector3(camCenter.x + _spawnRangeFromCamera.y, _raycastStartY, targetZ);

            // Прорисовка границ
            Gizmos.DrawLine(leftSpawnPoint, leftSpawnPoint + Vector3.down * _raycastDistance);
            Gizmos.DrawLine(rightSpawnPoint, rightSpawnPoint + Vector3.down * _raycastDistance);
        }
    }
}
