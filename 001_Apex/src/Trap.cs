using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Behave.Runtime;

/// <summary>
/// Represents a trap that the player can deploy to injure zombies.
/// This component should not be used by itself.
/// </summary>
public class Trap : Craftable, IInteractable
{

    /// <summary>
    /// This is the number of times the trap can EFFECTIVELY be activated.
    /// This value cannot exceed 1 per unit of effect.
    /// </summary>
    public int NumberOfActivations;

    /// <summary>
    /// A sound to play when the trap is triggered
    /// </summary>
    public string[] TrapTriggeredSound;

    /// <summary>
    /// A sound when the trap is destroyed
    /// </summary>
    public string[] TrapDestroyedSound;

    /// <summary>
    /// Effect to play for the explosion sound
    /// </summary>
    public GameObject explosionEffectPrefab;

    /// <summary>
    /// When set, Awake looks up a child Animator; Finish resets that Animator whenever the trap
    /// still has activations left.
    /// </summary>
    public bool hasAnimation;

    /// <summary>
    /// The animator for the trap
    /// </summary>
    protected Animator anim;

    /// <summary>
    /// The bool representing the triggered event
    /// </summary>
    protected int animBool_Triggered;

    /// <summary>
    /// Set as soon as the trap fires and never cleared in this class, so CanTrigger stays false
    /// after the first trigger.
    /// </summary>
    protected bool _active;
    protected int _activations;

    /// <summary>
    /// Holds the zombien that set off the trap; it is null for manual triggers, so a single-target
    /// trap deals no damage when tapped.
    /// </summary>
    private ZombienBase _tripper;

    /// <summary>
    /// Multiplier taken from the owner's stats, applied to the spec damage as weapons apply it.
    /// </summary>
    private float _damageMod = 1f;

    public TrapSpec TrapSpec
    {
        get { return Spec as TrapSpec; }
    }

    public float ModifiedDamage
    {
        // Example: spec damage 50 with a modifier of 1.2 gives 60 before any area falloff.
        get { return TrapSpec.Damage * _damageMod; }
    }

    protected override void Awake()
    {
        base.Awake();

        if (hasAnimation)
        {
            anim = GetComponentInChildren<Animator>();
            this.animBool_Triggered = Animator.StringToHash("triggerTrap");
        }
    }

    protected override int GetTag()
    {
        return (int)Craftable.Tag.TRAP;
    }

    /// <summary>
    /// Called whenever the trap owner is set.
    /// Let's the trap spec grab the Damage Given stat.
    /// </summary>
    /// <param name="owner">The owner of the trap</param>
    public override void OnOwnerSet(Entity owner)
    {
        if (owner)
        {
            // Read once when the owner is assigned, so later stat changes do not reach a trap that
            // has already been placed.
            _damageMod = owner.Stats.GetDamageGivenModifier(this);
        }
        
        base.OnOwnerSet(owner);
    }

    public bool OnTap(TapGesture tap)
    {
        // Only traps whose spec is set to manual trigger respond to taps; the others fire only
        // through OnTriggerEnter.
        if (CanTrigger() && TrapSpec.ManuallyTrigger)
        {
            OnTriggered(null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called by the game engine when a gameobject enters 
    /// the trigger volume
    /// </summary>
    /// <param name="c">The object that entered the trigger</param>
    protected virtual void OnTriggerEnter(Collider c)
    {
        // Manual traps ignore contact, so a zombien walking over one does not set it off.
        if (!CanTrigger() || TrapSpec.ManuallyTrigger)
        {
            return;
        }

        if (c.gameObject.layer == LayerMask.NameToLayer("Collision_Zombien"))
        {
            ZombienBase entity = c.gameObject.GetComponent<ZombienBase>();
            if (entity != null && entity.IsAlive())
            {
                OnTriggered(entity);
            }
        }
    }

    protected virtual bool CanTrigger()
    {
        // A trap has to be both placed and crafted before it can fire, and only once while it is
        // active.
        return !_active && Placed && _crafted;
    }

    private void OnTriggered(ZombienBase entity)
    {
        _tripper = entity;
        _active = true;
        TrapTriggered(entity);

        // Counted when the trap fires, before any damage is applied.
        Account.Instance.PublicData.Stats.Increment("traps_activated");
    }

    protected bool HasActivations
    {
        get
        {
            return _activations < NumberOfActivations;
        }
    }

    /// <summary>
    /// Called by the derived traps upon trigger activation
    /// </summary>
    /// <param name="entity">The entity that tripped the trap</param>
    protected virtual void TrapTriggered(ZombienBase entity)
    {
        // The count goes up before the check, so NumberOfActivations 1 gives isAlive false after
        // the first trigger.
        _activations++;
        this.isAlive = HasActivations;
        // Removing the collider and rigidbody stops more trigger events after the trap has fired.
        Destroy(collider);
        Destroy(rigidbody);

        // play sound
        if (TrapTriggeredSound != null && TrapTriggeredSound.Length > 0)
        {
            // A new System.Random is created on every play; only one sound is picked per call.
            System.Random rand = new System.Random();
            SoundManager.PlaySFX(TrapTriggeredSound[rand.Next(0, TrapTriggeredSound.Length)]);
        }

        // hide the trap
        if (hasAnimation)
        {
            // The coroutine is started before the bool is set, and it waits for the Trigger state
            // to reach normalizedTime 1 before applying damage.
            StartCoroutine(WaitForAnimation());
            anim.SetBool(animBool_Triggered, true);
        }
        else
        {
            Finish();
        }
    }

    private IEnumerator WaitForAnimation()
    {
        int nameHash = Animator.StringToHash("Base Layer.Trigger");
        bool waiting = true;

        while (waiting)
        {
            AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
            // Keeps waiting until the Trigger state is both current and has played through at
            // least once.
            waiting = info.nameHash != nameHash || info.normalizedTime < 1.0f;
            yield return null;
        }

        Finish();
    }

    private void Finish()
    {
        // do damage and maybe destroy the trap
        ApplyDamage();
        if (!isAlive)
        {
            DestroyTrap();
        }
        else if (hasAnimation)
        {
            // Resetting the bool returns the animator to its idle state while the trap still has
            // activations left.
            anim.SetBool(animBool_Triggered, false);
        }
    }

    /// <summary>
    /// Applies damage to a target
    /// </summary>
    private void ApplyDamage()
    {
        if (!TrapSpec.Aoe)
        {
            if (_tripper != null)
            {
                _tripper.TakeDamage(this, ModifiedDamage);
            }
        }
        else
        {
            // Area damage covers heroes and defenses as well as zombiens, so an area trap can hurt
            // the player's own units.
            Collider[] cols =
                Physics.OverlapSphere(transform.position, TrapSpec.AoeRadius,
                                    LayerMask.GetMask("Collision_Hero", "Collision_Zombien", "Collision_Defense"));
            foreach (Collider col in cols)
            {
                IAttackable attackable = col.gameObject.GetInterface<IAttackable>();
                if (attackable != null)
                {
                    float scaledDamage = ModifiedDamage;

                    Vector3 scale = new Vector3(1, 0, 1); // We don't care about distance in the Y axis
                    float distToCenter = Vector3.Distance(transform.position.GetScaled(scale), attackable.transform.position.GetScaled(scale));
                    // Linear falloff on the ground plane: with radius 10 and distance 4 the target
                    // takes 60% of the damage, and at the edge or beyond it takes none.
                    scaledDamage *= (1.0f - Mathf.Clamp01(distToCenter / TrapSpec.AoeRadius));

                    attackable.TakeDamage(this, scaledDamage);
                }
            }
        }
    }

    /// <summary>
    /// Plays the destroy sound and explosion effect and destroys the
    /// actual gameobject.
    /// </summary>
    protected void DestroyTrap()
    {
        // hide the trap from the scene
        foreach (MeshRenderer mesh in this.GetComponentsInChildren<MeshRenderer>())
        {
            // Only the renderers are removed here, so the object stays in the scene until
            // DelayedDestroy runs.
            Destroy(mesh);
        }

        // play sound
        if (TrapDestroyedSound != null && TrapDestroyedSound.Length > 0)
        {
            System.Random rand = new System.Random();
            SoundManager.PlaySFX(TrapDestroyedSound[rand.Next(0, TrapDestroyedSound.Length)]);
        }

        if (explosionEffectPrefab != null)
        {
            explosionEffectPrefab.Instantiate(transform.position, Quaternion.identity, true);
        }

        // destroy actual object on next frame so FX have a chance to complete
        Invoke("DelayedDestroy", 0.1f);
    }

    private void DelayedDestroy()
    {
        Destroy(gameObject);
    }

}
