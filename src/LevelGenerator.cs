/*
 * Streams a noise-shaped tile terrain around the camera: each frame it projects the screen edges
 * onto the tilemap's depth, pads that range, fills new columns on either side and clears columns
 * left behind on the left. Heights come from the noise pattern with a fixed seed, so a regenerated
 * column matches its earlier shape. When the padded range first reaches the level's end, it
 * flattens a seven-column platform, places the rocket on it, raises OnLevelEndReached and moves
 * the game manager into LevelEndReached.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class LevelGenerator : MonoBehaviour
{
    [Header("Generation Settings")]
    [SerializeField] private NoisePattern _noisePattern;
    [SerializeField] private int _levelLength = 1000;
    [SerializeField] private float _noiseHeightMultiplier = 5f;
    [SerializeField] private int _levelStartY = -12;
    [SerializeField] private TileBase _levelTile;
    [SerializeField] private int _seed = 1337;

    [Header("Streaming Buffers")]
    [SerializeField] private int _bufferRight = 10;
    [SerializeField] private int _bufferLeft = 25;

    [Header("End Level Spawns")]
    [SerializeField] private GameObject _rocketObject;

    public static event System.Action OnLevelEndReached;
    public static int MaxGeneratedX { get; private set; } = int.MinValue;

    private Tilemap _levelMap;
    private float _distanceToTilemap;
    private int _worldStartPointX;

    /// <summary>
    /// Sentinels for nothing generated yet; the first streaming pass recognises the start by
    /// _currentMaxX.
    /// </summary>
    private int _currentMinX = int.MaxValue;
    private int _currentMaxX = int.MinValue;

    private bool _isEndReachedTriggered = false;
    private int _savedPlatformY;

    public int LevelLength => _levelLength;

    #region Unity Methods

    private void Awake()
    {
        _levelMap = GetComponent<Tilemap>();
    }

    private void Start()
    {
        // Camera-to-tilemap depth, used as the z of screen points so ScreenToWorldPoint lands on
        // the tile plane.
        _distanceToTilemap = Mathf.Abs(_levelMap.transform.position.z - Camera.main.transform.position.z);
        _worldStartPointX = Mathf.FloorToInt(Camera.main.transform.position.x);

        UpdateLevelStreaming();
    }

    private void Update()
    {
        UpdateLevelStreaming();
    }
    #endregion

    private void UpdateLevelStreaming()
    {
        int leftEdgeRaw = Mathf.FloorToInt(GetCameraEdgeX(0));
        int rightEdgeRaw = Mathf.FloorToInt(GetCameraEdgeX(Screen.width));

        // Example: screen edges at x 0 and 20 with the default buffers give a window from −25 to
        // 30.
        int targetMinX = leftEdgeRaw - _bufferLeft;
        int targetMaxX = rightEdgeRaw + _bufferRight;

        if (targetMaxX > MaxGeneratedX) MaxGeneratedX = targetMaxX;

        // Terrain never extends further left than the left buffer behind the camera's starting x.
        int absoluteLeftLimit = _worldStartPointX - _bufferLeft;
        if (targetMinX < absoluteLeftLimit)
        {
            targetMinX = absoluteLeftLimit;
        }

        int worldEndX = _worldStartPointX + _levelLength;

        // Fires once; the flag is set before the platform is built so that GenerateRange calls
        // later in this same pass already use the saved platform height.
        if (targetMaxX >= worldEndX && !_isEndReachedTriggered)
        {
            _isEndReachedTriggered = true;
           
            SetupRocketPlatform(worldEndX);

            OnLevelEndReached?.Invoke();

            GameSceneManager.Instance.ChangeState(GameSceneManager.GameState.LevelEndReached);

            Debug.Log($"[Генератор] Ракета успешно установлена на X: {worldEndX} за кадром!");
        }

        if (_currentMaxX == int.MinValue)
        {
            GenerateRange(targetMinX, targetMaxX);
            _currentMinX = targetMinX;
            _currentMaxX = targetMaxX;
            return;
        }

        if (targetMaxX > _currentMaxX)
        {
            GenerateRange(_currentMaxX + 1, targetMaxX);
            _currentMaxX = targetMaxX;
        }

        if (targetMinX < _currentMinX)
        {
            GenerateRange(targetMinX, _currentMinX - 1);
            _currentMinX = targetMinX;
        }

        // Only the left side is ever cleared; columns on the right stay once generated.
        if (targetMinX > _currentMinX)
        {
            ClearRange(_currentMinX, targetMinX - 1);
            _currentMinX = targetMinX;
        }
    }

    private void GenerateRange(int startX, int finishX)
    {
        int levelEndX = _worldStartPointX + _levelLength;

        int platformLeftX = levelEndX - 3;
        int platformRightX = levelEndX + 3;

        for (int x = startX; x <= finishX; x++)
        {
            int noiseY;

            // After the end is triggered, columns within 3 of the level end keep the saved
            // platform height, so streaming cannot rebuild hills over the platform.
            if (_isEndReachedTriggered && x >= platformLeftX && x <= platformRightX)
            {
                noiseY = _savedPlatformY;
            }
            else
            {
                noiseY = Mathf.FloorToInt(_noisePattern.GetNoiseValue(x, 0, _seed) * _noiseHeightMultiplier) + _levelStartY;
            }

            // Fills from the base row up to the height, skipping existing tiles; a height below
            // _levelStartY leaves the column empty.
            for (int y = _levelStartY; y <= noiseY; y++)
            {
                if (!_levelMap.HasTile(new Vector3Int(x, y)))
                {
                    _levelMap.SetTile(new Vector3Int(x, y), _levelTile);
                }
            }
        }
    }

    private void SetupRocketPlatform(int centerX)
    {
        if (_rocketObject == null)
        {
            Debug.LogError("[Генератор] Ссылка на RocketObject не назначена в инспекторе LevelGenerator!");
            return;
        }

        float noiseY =  _noisePattern.GetNoiseValue(centerX, 0,  _seed);
        noiseY *= _noiseHeightMultiplier;
        _savedPlatformY = Mathf.FloorToInt(noiseY) + _levelStartY;

        // Each column is cleared above the platform height up to the map's top bound, then filled
        // solid from the base row to it.
        for (int x = centerX - 3; x <= centerX +3; x++)
        {
            int yMax = _levelMap.cellBounds.yMax;
            for (int y = _savedPlatformY + 1; y <= yMax; y++)
            {
                _levelMap.SetTile(new Vector3Int(x, y, 0), null);
            }

            for (int y = _levelStartY; y <= _savedPlatformY; y++)
            {
                _levelMap.SetTile(new Vector3Int(x, y, 0), _levelTile);
            }
        }

        // Applies pending transform changes to the 2D physics scene before the rocket is moved and
        // activated.
        Physics2D.SyncTransforms();

        Vector3Int rocketCell = new(centerX, _savedPlatformY + 1, 0);
        Vector3 centerPosition = _levelMap.GetCellCenterWorld(rocketCell);
        float halfCellHeight = _levelMap.cellSize.y * 0.5f;
        // Bottom edge of the cell just above the platform, which is the platform's top surface, so
        // the rocket stands on it; its x is the column number itself.
        float strictlySnappedBottomY = centerPosition.y - halfCellHeight;
        Vector3 finalRocketPos = new(centerX, strictlySnappedBottomY, _rocketObject.transform.position.z);

        _rocketObject.transform.position = finalRocketPos;
        _rocketObject.SetActive(true);
    }

    private void ClearRange(int startX, int finishX)
    {
        for (int x = startX; x <= finishX; x++)
        {
            // Clears every row the map spans, not just the generated heights.
            for (int y = _levelMap.cellBounds.yMin; y <= _levelMap.cellBounds.yMax; y++)
            {
                _levelMap.SetTile(new Vector3Int(x, y), null);
            }
        }
    }

    private float GetCameraEdgeX(float screenX)
    {
        // Vertical middle of the screen at tilemap depth; only the x of the projected point is
        // used.
        Vector3 screenPos = new Vector3(screenX, Screen.height / 2f, _distanceToTilemap);

        return Camera.main.ScreenToWorldPoint(screenPos).x;
    }
}
