using UnityEngine;

/// <summary>
/// Drives the character model's Animator: the walking speed and the attack. The attack bool stays set
/// until the Attack state plays, whose animation event lands a melee hit.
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

    private static readonly int AttackState = Animator.StringToHash("Base Layer.Attack");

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

    public void Attack()
    {
        if (_animator)
        {
            _animator.SetBool(Constants.AnimatorParams.Bool_Attack, true);
        }
    }

    protected virtual void Update()
    {
        if (_animator && _animator.GetBool(Constants.AnimatorParams.Bool_Attack) && _animator.GetCurrentAnimatorStateInfo(0).nameHash == AttackState)
        {
            _animator.SetBool(Constants.AnimatorParams.Bool_Attack, false);
        }
    }
}
