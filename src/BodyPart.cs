/*
 * On each damage event it plays a quiet hit sound and tints the sprite from a gradient by the
 * ratio of current to starting health. Separating removes only this component.
 */
using UnityEngine;

public class BodyPart : Damageable
{
    [SerializeField] private AudioClip _damaged;
    [SerializeField] private Gradient _gradient;

    private SpriteRenderer _sr;
    private void Awake()
    {
        base.Awake();
        _sr = GetComponent<SpriteRenderer>();
        OnDamaged.AddListener(UpdateColor);
    }

    public void UpdateColor()
    {
        AudioManager.PlaySFX(_damaged, transform.position, 0.2f, 0.05f);
        _sr.color = _gradient.Evaluate(_hp / _startHP);
    }

    public void SeparateFromBody()
    {
        Destroy(this);
    }
}
