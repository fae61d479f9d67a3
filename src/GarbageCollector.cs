/*
 * Removes whatever reaches this trigger: a rocket with no cheliks aboard explodes for a score
 * bonus, cheliks take a critical injury, and garbage-layer objects are destroyed.
 */
using UnityEngine;

public class GarbageCollector : MonoBehaviour
{
    [Header("Layer Settings")]
    [SerializeField] private string _garbageLayerName = "Garbage";

    private int _garbageLayer;

    #region Unity Lifecycle

    private void Awake()
    {
        _garbageLayer = LayerMask.NameToLayer(_garbageLayerName);
        // NameToLayer returns -1 for an unknown name; no object has layer -1, so garbage is then
        // left alone.
        if (_garbageLayer == -1)
        {
            Debug.LogWarning($"[Мусорщик] Слой '{_garbageLayerName}' не найден в проекте! Проверьте Project Settings -> Tags and Layers.");
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Rocket rocket;
        if (collision.TryGetComponent<Rocket>(out rocket))
        {
            // The count is read from a static field of Rocket, not from this instance; a rocket
            // carrying cheliks passes through untouched.
            if (Rocket.cheliksInside == 0)
            {
                rocket.ExplodeRocket();
                ScoreManager.AddScore(10000, rocket.transform);
            }
                
            return;
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        CheliksAI cheliksAI;
        if (collision.TryGetComponent<CheliksAI>(out cheliksAI))
        {
            // Stay fires on every physics step of the overlap, so the injury call repeats until
            // the chelik leaves.
            cheliksAI.InjuryCritical(false);
            return;
        }

        if (collision.gameObject.layer == _garbageLayer)
        {
            // Garbage whose parent is also garbage is removed as the whole parent object; only one
            // level up is checked.
            if (collision.transform.parent != null && collision.transform.parent.gameObject.layer == _garbageLayer)
            {
                Destroy(collision.transform.parent.gameObject);
            }
            else
            {
                Destroy(collision.gameObject);
            }
        }
    }

    #endregion
}
