using UnityEngine;

/// <summary>
/// Models the base class for all weapon items.
/// </summary>
public abstract class Weapon : Item
{
    protected Weapon()
    {
    }

    /// <summary>
    /// The specification that models this weapon.
    /// </summary>
    public WeaponSpec WeaponSpec
    {
        get
        {
            return Spec as WeaponSpec;
        }
    }

    /// <summary>
    /// The time in seconds it takes for this weapon to reload,
    /// usually filled by a clip.
    /// </summary>
    public float ReloadTime
    {
        get
        {
            return WeaponSpec.ReloadTime;
        }
    }

    /// <summary>
    /// The weapon's minimum range.
    /// </summary>
    public float MinRange
    {
        get
        {
            return WeaponSpec.MinRange;
        }
    }

    /// <summary>
    /// The weapon's maximum range.
    /// </summary>
    public float MaxRange
    {
        get
        {
            return WeaponSpec.MaxRange;
        }
    }

    /// <summary>
    /// The weapon's minimum damage.
    /// </summary>
    public float MinDamage
    {
        get
        {
            return WeaponSpec.MinDamage;
        }
    }

    /// <summary>
    /// The weapon's maximum damage.
    /// </summary>
    public float MaxDamage
    {
        get
        {
            return WeaponSpec.MaxDamage;
        }
    }

    /// <summary>
    /// The weapon's health loss per fire.
    /// </summary>
    public float HealthLostPerFire
    {
        get
        {
            return WeaponSpec.HealthLostPerFire;
        }
    }

    /// <summary>
    /// The weapon's base critical chance.
    /// </summary>
    public float ChanceToCrit
    {
        get
        {
            return WeaponSpec.ChanceToCrit;
        }
    }

    /// <summary>
    /// The weapon's critical multiplier.
    /// </summary>
    public float CritMultiplier
    {
        get
        {
            return WeaponSpec.CritMultiplier;
        }
    }

    /// <summary>
    /// The type of weapon handedness.
    /// </summary>
    public WeaponHandedness WeaponHandedness;

    /// <summary>
    /// The attach hand of this weapon.
    /// </summary>
    public WeaponAttachHand WeaponAttachHand;

    /// <summary>
    /// The equip offset of the weapon.
    /// Used to emulate drag and drop from inventory to dude when he walks.
    /// </summary>
    public Vector3 equipOffset = new Vector3(0.0f, 0.073f, 0.0f);

    /// <summary>
    /// The equip rotation of the weapon.
    /// Used to emulate drag and drop from inventory to dude when he walks.
    /// </summary>
    public Vector3 equipRotation = new Vector3(0.0f, 90.0f, -90.0f);

    /// <summary>
    /// This is the animation sub-state that should be called when the dude the weapon belongs to is
    /// firing.
    /// </summary>
    public EntityAnimator.SubStateKey AnimationSubState;

    /// <summary>
    /// The sound effect that is played when the weapon fires e.g those weapons that apply a sound effect
    /// </summary>
    public string SoundEffectName;

    /// <summary>
    /// The number of variations in the number of sounds , say 
    /// Assume a weapon have five fire sound effect,say fire1.wav, fire2.wav, fire3.wav, fire4.wav, fire5.wav 
    /// then the soundEffectName be set to "fire" not "fire1" and SoundEffectVariations to 5.
    /// </summary>
    public int SoundEffectVariations;

    /// <summary>
    /// The last time the weapon was fired.
    /// </summary>
    protected float _lastFire;

    /// <summary>
    /// Fires the weapon at a particular world space position.
    /// This could be a prediction.
    /// </summary>
    /// <param name="target">The position or target object to fire the weapon at</param>
    public virtual void Fire(IAttackable target)
    {
        // Recording the fire time starts the reload window checked by CanFire.
        this._lastFire = Time.time;
        // Each shot wears the weapon down by the spec amount; Damage plays the break sound when
        // health reaches zero.
        Damage(HealthLostPerFire);

        // (Achievements) Gun usage tracking.
        if (Owner && Owner is HeroBase && WeaponSpec != null && Account.Instance != null)
        {
            // The counter is keyed by weapon spec Id, and only shots fired by heroes are counted.
            Account.Instance.PublicData.Stats.Increment(this.WeaponSpec.Id);
        }

        // Broadcast on every fire, including zombien weapons.
        Messenger.Broadcast("WeaponFired", Owner, this);
    }

    /// <summary>
    /// Determines if a target is within this weapons range.
    /// </summary>
    /// <param name="target">The target vector to perform the range test against</param>
    /// <returns>True if the target is in range of the weapon.</returns>
    public bool IsTargetInRange(Vector3 target)
    {
        return IsTargetInRange(Owner.transform.position, target);
    }

    /// <summary>
    /// Determines if a target is within this weapons range.
    /// </summary>
    /// <param name="from">The vector to check a range from</param>
    /// <param name="to">The vector to check a range to</param>
    /// <returns>True if the target is in range of the weapon.</returns>
    public bool IsTargetInRange(Vector3 from, Vector3 to)
    {
        float distance = Vector3.Distance(from, to);
        // Only the maximum range is checked here; MinRange is not used in this test.
        return distance <= this.WeaponSpec.MaxRange;
    }

    /// <summary>
    /// Determines if the weapon can fire.
    /// </summary>
    /// <returns>True if the reload time has elapsed since the last fire.</returns>
    public bool CanFire()
    {
        // The comparison is strict, so a weapon with reload time 0 still cannot fire twice in the
        // same frame.
        return (Time.time - this._lastFire > this.ReloadTime);
    }

    /// <summary>
    /// Applies Given Damage Modifiers to the caluclated base damage. Also
    /// determines if the weapon will crit and applies corresponding modifier.
    /// </summary>
    /// <param name="crit">Outparam - Whether the weapon critted at this firing</param>
    /// <returns>The final damage amount to be delt</returns>
    public float GetDamage(out bool crit)
    {
        // Damage Given modifier
        float modifier = 1f;
        if (Owner && Owner.Stats)
        {
            modifier = Owner.Stats.GetDamageGivenModifier(this);
        }

        // The float overload of Random.Range includes both bounds.
        float damage = UnityEngine.Random.Range(MinDamage, MaxDamage);
        damage *= modifier;
        // Example: a 0.2 chance with a 2x multiplier turns a roll of 10 into 20 in about one fire
        // out of five.
        if (UnityEngine.Random.value < ChanceToCrit)
        {
            damage *= CritMultiplier;
            crit = true;
        }
        else
        {
            crit = false;
        }

        return damage;
    }

    /// <summary>
    /// When the weapon is picked up by entities, this method allows us to 
    /// destroy it when they pick it up after it is dead. Calling "Destroy"
    /// too soon caused null pointer exceptions since the GameObject needs to
    /// exist for its components to run, even after destroy has been called.
    /// </summary>
    /// <param name="owner">The new owner of the item.</param>
    public override void OnOwnerSet(Entity owner)
    {
        // Only a worn-out weapon that has been dropped is destroyed; the base OnOwnerSet is not
        // called here.
        if (owner == null && this.Health <= 0)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Decreases the health of the weapon,
    /// frees the weapon if health is below 0.
    /// </summary>
    /// <param name="amount">The amount of damage to take</param>
    public override void Damage(float amount)
    {
        /* keep track of starting health to determine if the gun
         * was actually destroyed */
        float orgHealth = Health;

        base.Damage(amount);

        // Comparing against the starting health makes the break sound play only on the hit that
        // crosses zero.
        if (Health <= 0.0f && orgHealth > 0.0f)
        {
            // when we're done, play a gun breaking sound
            SoundManager.PlaySFX("Weapon_Break_Effect_0" + new System.Random().Next(1, 6).ToString());
        }
    }
}

/// <summary>
/// Both has no counterpart in WeaponAttachHand, which names only a single hand.
/// </summary>
public enum WeaponHandedness
{
	None,
	Right,
	Left,
	Both
}

public enum WeaponAttachHand
{
	None,
	Right,
	Left
}
