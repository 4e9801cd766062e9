using UnityEngine;

/// <summary>
/// Represents a weapon that goes in the hand of the user to be swung
/// </summary>
public class MeleeWeapon : Weapon
{
    private AnimationEventForwarder _aef = null;
    
    /// <summary>
    /// Held between Fire and the animation event; DoAttackDamage clears it once damage is resolved.
    /// </summary>
    protected IAttackable _target;

    /// <summary>
    /// Execute the attack on the target. This may require an animation to complete before
    /// the damage is actually applied to the target.
    /// </summary>
    /// <param name="target">The target of the function</param>
    public override void Fire(IAttackable target)
    {
        if (!CanFire())
        {
            return;
        }

        // set the target
        _target = target;

        // play fire vo
        if (Owner)
        {
            HeroVO voc = Owner.GetComponent<HeroVO>();
            if (voc)
            {
                voc.PlayTrigger(HeroVO.Trigger.Attacking);
            }
        }
        
        base.Fire(target);
    }

    public override void OnOwnerSet(Entity owner)
    {
        base.OnOwnerSet(owner);

        if (_aef != null)
        {
            // Unsubscribing from the previous owner's forwarder stops damage being dealt twice, or
            // dealt through a former owner.
            _aef.DoAttackDamage -= this.DoAttackDamage;
        }

        if (owner != null)
        {
            _aef = owner.GetComponentInChildren<AnimationEventForwarder>();

            if (_aef != null)
            {
                _aef.DoAttackDamage += this.DoAttackDamage;
            }
        }
    }

    protected virtual void DoAttackDamage()
    {
        // The Equals(null) check catches Unity objects that have been destroyed but whose
        // interface reference is not null.
        if (_target == null || _target.Equals(null))
        {
            return;
        }
        if (_target.transform == null)
        {
            return;
        }

        // Check if the target, which could've moved, is still within range
        if (!IsTargetInRange(_target.transform.position))
        {
            return;
        }

        if (this.SoundEffectVariations <= 1)
        {
            SoundManagerProxy.PlaySFX(this.SoundEffectName, false);
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so with 5 variations the suffix is
            // 1 to 5.
            SoundManagerProxy.PlaySFX(this.SoundEffectName + UnityEngine.Random.Range(1, this.SoundEffectVariations + 1), false);
        }

        if (_target != null && _target.IsAlive())
        {
            _target.TakeDamage(this);
        }

        _target = null;
    }
}
