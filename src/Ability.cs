/*
 * Base for castable abilities, with a serialized point cost and an empty Cast that subclasses
 * override.
 */
using UnityEngine;

public class Ability : MonoBehaviour
{
    public int cost => _cost;

    [SerializeField] protected int _cost;
    [SerializeField] protected float _prepareTime;

    public virtual void Cast(Vector3 mouseWorldPosition, Transform container)
    {

    }
}
