/*
 * Adds a serialized damage value that derived abilities read as _damage.
 */
using UnityEngine;

public class DamageAbility : Ability
{
    [SerializeField] protected float _damage;
}
