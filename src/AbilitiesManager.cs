/*
 * Runs the player's ability system as one scene-wide instance. It recharges a pool of points over
 * time and shows each point as a mark on a ring. It moves an aim marker onto the highest tile in
 * the column under the cursor, and on a left click spends points to spawn the selected ability's
 * prefab. Each frame, Update recharges, then updates the marker, then handles a cast.
 * _abilityPoints and _rechargeTimer are shared by recharging and casting, and together they decide
 * which ring marks are full, empty or filling.
 */
using System;
using UnityEngine;

public class AbilitiesManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject.
    /// </summary>
    public static AbilitiesManager Instance;
    /// <summary>
    /// Raised after a successful cast, once the prefab is spawned and its Cast has returned.
    /// </summary>
    public event Action OnAbilityCast;
    /// <summary>
    /// Raised by ChangeCurrentAbility only when the selection actually changes.
    /// </summary>
    public event Action OnAbilityTypeChanged;

    /// <summary>
    /// The numeric values index the Abilities array, so prefabs must be ordered VerticalLaser,
    /// TileToBall, Spikes; None is -1 and Update skips casting for it.
    /// </summary>
    public enum AbilityType
    {
        None = -1,
        VerticalLaser,
        TileToBall,
        Spikes
    }

    [Header("Ability Settings")]
    [SerializeField] private int _abilityMaxPoints = 12;
    /// <summary>
    /// Seconds to fill one point; with 2 seconds and a mark distance of 1.5, the filling mark sits
    /// at 0.75 after one second.
    /// </summary>
    [SerializeField] private float _abilityRechargeTime = 2f;
    /// <summary>
    /// Local Y offset of a full mark's visual; zero means the point is empty.
    /// </summary>
    [SerializeField] private float _abilityMarkDistance = 1.5f;

    [SerializeField] private AbilityType _currentAbility = AbilityType.None;
    /// <summary>
    /// Indexed by (int)AbilityType; an entry's cost is what a cast removes from _abilityPoints.
    /// </summary>
    [SerializeField] private Ability[] Abilities;

    public int abilityMaxPoints => _abilityMaxPoints;
    /// <summary>
    /// Starts at zero, so the ring begins empty and fills one point at a time up to
    /// _abilityMaxPoints.
    /// </summary>
    private int _abilityPoints;
    private float _rechargeTimer;

    [SerializeField] private Transform _abilitiesContainer;
    [SerializeField] private Transform _abilityMarkPrefab;
    [SerializeField] private Transform _abilityMarksContainer;
    /// <summary>
    /// Both arrays have _abilityMaxPoints slots; entry i is the mark for point i, and its child
    /// visual's local Y shows that point's charge.
    /// </summary>
    private Transform[] Marks;
    private Transform[] MarksVisuals;

    public int abilityPoints => _abilityPoints;
    public AbilityType currentAbility => _currentAbility;

    /// <summary>
    /// When false, clicks do nothing and the aim marker is hidden; it can be switched from outside
    /// through canCast.
    /// </summary>
    private bool _canCast = true;
    public bool canCast { get => _canCast; set => _canCast = value; }

    [Header("Aim Marker Settings")]
    [Tooltip("Префаб или объект маркера прицела, который подсвечивает тайл под курсором")]
    [SerializeField] private GameObject _aimMarkerObject;
    /// <summary>
    /// Recomputed on every read, so each use repeats the raycast in GetMousePos.
    /// </summary>
    private Vector3 mousePosition => GetMousePos();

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

        // Sized from the serialized maximum; InitializeObjectPool fills every slot during Start.
        Marks = new Transform[_abilityMaxPoints];
        MarksVisuals = new Transform[_abilityMaxPoints];
    }

    private void Start()
    {
        InitializeObjectPool();
    }

    private void Update()
    {
        RechargeAbility();
        HandleAimMarker();

        // A click with no ability selected is ignored; canCast and point cost are checked inside
        // CastCurrentAbility.
        if (Input.GetMouseButtonDown(0)) 
        {
            if (_currentAbility == AbilityType.None) 
            {
                return;
            }
            CastCurrentAbility();
        }
    }

    private void InitializeObjectPool()
    {
        // Spaces the marks evenly around the ring: with 12 points, each mark is turned 30 degrees
        // more than the previous one.
        float angleStep = 360f / _abilityMaxPoints;
        for (int i = 0; i < _abilityMaxPoints; i++)
        {
            Transform newMark = Instantiate(_abilityMarkPrefab, _abilityMarksContainer);
            Marks[i] = newMark;

            // The prefab's first child is the part that slides outward; it starts at the centre,
            // meaning the point is empty.
            Transform visual = newMark.GetChild(0);
            MarksVisuals[i] = visual;

            newMark.Rotate(new Vector3(0f, 0f, angleStep * i));
            visual.localPosition = Vector3.zero;
        }
    }

    private void CastCurrentAbility()
    {
        if (!_canCast) return;

        // Relies on Abilities being ordered like the enum values.
        int typeIndex = (int)_currentAbility;

        if (Abilities == null || typeIndex >= Abilities.Length || Abilities[typeIndex] == null)
        {
            Debug.LogError($"[Менеджер] Префаб для абилки {_currentAbility} не назначен в массиве Abilities!");
            return;
        }

        int cost = Abilities[typeIndex].cost;

        if (_abilityPoints < cost)
        {
            return;
        }

        // Carries partial recharge progress over: the filling mark at index _abilityPoints is
        // saved and cleared, then its position goes to the new filling index. Example: 5 points,
        // cost 3, mark 5 at 0.75; marks 4, 3 and 2 are cleared, points become 2, and mark 2 takes
        // 0.75, matching the unchanged _rechargeTimer.
        Vector3 savedPositionToRestore = Vector3.zero;
        // When the pool is full there is no filling mark, so zero is restored.
        if (_abilityPoints < _abilityMaxPoints && MarksVisuals[_abilityPoints] != null)
        {
            savedPositionToRestore = MarksVisuals[_abilityPoints].localPosition;
            MarksVisuals[_abilityPoints].localPosition = Vector3.zero;
        }

        // Clears the topmost cost charged marks, walking down from the last charged index.
        int scanIndex = _abilityPoints - 1;
        for (int i = 0; i < cost; i++)
        {
            if (scanIndex >= 0 && MarksVisuals[scanIndex] != null)
            {
                MarksVisuals[scanIndex].localPosition = Vector3.zero;
            }
            scanIndex--;
        }

        _abilityPoints -= cost;

        if (MarksVisuals[_abilityPoints] != null)
        {
            MarksVisuals[_abilityPoints].localPosition = savedPositionToRestore;
        }

        // Points are already deducted here, including when Cast rejects the spot and destroys the
        // instance.
        Ability abilityInstance = Instantiate(Abilities[typeIndex], mousePosition, Quaternion.identity);
        abilityInstance.Cast(mousePosition, _abilitiesContainer);

        OnAbilityCast?.Invoke();
    }

    private void RechargeAbility()
    {
        // With a full pool the timer is held at zero, so recharge restarts from an empty mark
        // after the next cast.
        if (_abilityPoints >= _abilityMaxPoints)
        {
            _rechargeTimer = 0f;
            return;
        }

        _rechargeTimer += Time.deltaTime;
        // Slides the filling mark out in proportion to elapsed time, capped at the full distance.
        float localY = (_rechargeTimer / _abilityRechargeTime) * _abilityMarkDistance;
        localY = Mathf.Min(localY, _abilityMarkDistance);

        if (MarksVisuals[_abilityPoints] != null)
        {
            MarksVisuals[_abilityPoints].localPosition = new Vector3(0f, localY, 0f);
        }

        // Completing a point snaps its mark to full length; the next index then fills from a zero
        // timer, and any time past the recharge period is dropped.
        if (_rechargeTimer >= _abilityRechargeTime)
        {
            MarksVisuals[_abilityPoints].localPosition = new Vector3(0f, _abilityMarkDistance, 0f);
            _abilityPoints++;
            _rechargeTimer = 0f;
        }
    }

    /// <summary>
    /// Hides the marker when casting is not possible; otherwise places it on the top surface of the
    /// highest tile in the cursor's cell column and tints it.
    /// </summary>
    private void HandleAimMarker()
    {
        if (_aimMarkerObject == null) return;

        if (!_canCast || _currentAbility == AbilityType.None)
        {
            if (_aimMarkerObject.activeSelf) _aimMarkerObject.SetActive(false);
            return;
        }

        // Without a level map the marker keeps its previous state and position.
        if (Links.LevelMap == null) return;

        if (!_aimMarkerObject.activeSelf) _aimMarkerObject.SetActive(true);

        Vector3Int mouseCell = Links.LevelMap.WorldToCell(mousePosition);
        int targetX = mouseCell.x;

        bool tileFound = false;
        Vector3Int foundTilePosition = Vector3Int.zero;

        // Scans from y 25 down to -25, so the first tile found is the highest; tiles outside this
        // range are never found.
        for (int y = 25; y >= -25; y--)
        {
            Vector3Int checkPos = new Vector3Int(targetX, y, 0);
            if (Links.LevelMap.HasTile(checkPos))
            {
                foundTilePosition = checkPos;
                tileFound = true;
                break;
            }
        }

        // If the column has no tile, the marker goes to the world origin.
        Vector3 markerPosition = Vector3.zero;
        bool isIllegalSpot = false;

        if (tileFound)
        {
            Vector3 tileCenter = Links.LevelMap.GetCellCenterWorld(foundTilePosition);
            float tileExtentY = Links.LevelMap.cellSize.y * 0.5f;
            float tileSurfaceY = tileCenter.y + tileExtentY;

            // A Rocket or BonfireController half a unit above the surface, or spikes just above
            // it, marks the spot as disallowed; both checks apply whatever ability is selected.
            Collider2D objectAbove = Physics2D.OverlapPoint(new Vector2(tileCenter.x, tileSurfaceY + 0.5f));
            if (objectAbove != null)
            {
                if (objectAbove.GetComponentInParent<Rocket>() != null || objectAbove.GetComponentInParent<BonfireController>() != null)
                {
                    isIllegalSpot = true;
                }
            }

            Collider2D[] allColliders = Physics2D.OverlapPointAll(new Vector2(tileCenter.x, tileSurfaceY + 0.1f));
            foreach (var col in allColliders)
            {
                if (col != null && col.GetComponentInParent<SpikesAbility>() != null)
                {
                    isIllegalSpot = true;
                    break;
                }
            }

            float markerZ = Links.LevelMap.transform.position.z;
            markerPosition = new Vector3(tileCenter.x, tileSurfaceY, markerZ);
        }

        _aimMarkerObject.transform.position = markerPosition;

        if (_aimMarkerObject.TryGetComponent<SpriteRenderer>(out SpriteRenderer sr))
        {
            // A disallowed spot makes the marker fully transparent instead of red.
            sr.color = isIllegalSpot ? new Color(0, 0, 0, 0) : Color.red;
        }
    }

    private Vector3 GetMousePos()
    {
        // Without a main camera or level map, the raw screen-pixel position is returned.
        if (Camera.main == null || Links.LevelMap == null) return Input.mousePosition;

        // First casts a ray from the camera through the cursor against the Ground layer, up to 100
        // units, and flattens any hit onto the map's Z.
        RaycastHit2D hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(Input.mousePosition), 100f, LayerMask.GetMask("Ground"));

        if (hit.collider != null)
        {
            float mapZ = Links.LevelMap.transform.position.z;
            return new Vector3(hit.point.x, hit.point.y, mapZ);
        }

        // Otherwise projects the cursor at the camera-to-map depth: a camera at Z -10 and a map at
        // Z 0 give distance 10, and the result is placed at Z 0.
        float targetDepth = Links.LevelMap.transform.position.z;
        float absoluteDistance = Mathf.Abs(Camera.main.transform.position.z - targetDepth);

        Vector3 mousePos = Input.mousePosition;
        mousePos.z = absoluteDistance;

        Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePos);
        worldPos.z = targetDepth;

        return worldPos;
    }

    public int GetAbilityCost(AbilityType type)
    {
        // Indexes Abilities by the enum value, so it needs a real ability type rather than None.
        return Abilities[(int)type].cost;
    }

    public void ChangeCurrentAbility(AbilityType associatedAbility)
    {
        // Selecting the same type again changes nothing and raises no event.
        if (_currentAbility != associatedAbility)
        {
            _currentAbility = associatedAbility;
            OnAbilityTypeChanged();
        }

    }
}
