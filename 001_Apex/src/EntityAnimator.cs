using UnityEngine;

/// <summary>
/// Drives the character model's Animator: the walking speed and the attack, whose animation event
/// lands a melee hit.
/// </summary>
public class EntityAnimator : BaseScript
{
    /// <summary>
    /// The kind of weapon in hand, which picks the animator's sub-state for moving and attacking.
    /// </summary>
    public enum SubStateKey
    {
        None,
        Melee1,
        Melee2,
        Pistol,
        Rifle
    }

    protected Animator _animator;

    protected virtual void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
    }

    public float Speed
    {
        set
        {
            if (_animator)
            {
                _animator.SetFloat(Constants.AnimatorParams.Float_Speed, value);
            }
        }
    }

    /// <summary>
    /// Plays the attack once; an attack asked for while one plays follows it.
    /// </summary>
    public void Attack()
    {
        if (_animator)
        {
            _animator.SetTrigger(Constants.AnimatorParams.Bool_Attack);
        }
    }
}
