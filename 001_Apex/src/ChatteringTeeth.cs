/*
 * A placed trap that slows zombies while they stand on it and removes itself once it has been
 * alive for Lifetime seconds. TrapTriggered puts a speed modifier under the key "chattering_teeth"
 * on each zombie that steps on it and records that zombie. OnTriggerExit takes the modifier off
 * again when the zombie steps away. Update counts the trap's age, and on expiry it clears the
 * modifier from every recorded zombie still alive, stops the looping sound and destroys the trap.
 * A single animation and sound cycle runs at a time, guarded by _running.
 */
using UnityEngine;
using Apex.Steering.Components;
using System.Collections;

public class ChatteringTeeth : Trap
{
    /// <summary>
    /// Passed as the value of the "chattering_teeth" modifier each time a zombie triggers the trap.
    /// </summary>
    public float WalkingSpeedModifier;
    public float Lifetime; // how long the trap lasts 

    /// <summary>
    /// True while WaitForAnimation is running, so a second zombie does not start an overlapping
    /// animation cycle.
    /// </summary>
    bool _running;
    Animator[] _anims;
    float _timeAlive;
    /// <summary>
    /// Zombies that were given the modifier, kept so that expiry can remove it from those still on
    /// the trap.
    /// </summary>
    System.Collections.Generic.List<Entity> _entities;
    /// <summary>
    /// Looping sound started by WaitForAnimation and stopped by it or by Update, whichever comes
    /// first; it is set to null after stopping so the other does not stop it again.
    /// </summary>
    AudioSource _audio;
    
    protected override void Awake()
    {
        base.Awake();
		_anims = this.GetComponentsInChildren<Animator>();
        _timeAlive = 0;
        _entities = new System.Collections.Generic.List<Entity>();
    }

    void Update()
    {
        if(Placed == true && isAlive == true)
        {
            // Age only grows while the trap is placed and alive, so time before placement is not
            // counted; with Lifetime 10 it expires on the first frame after 10 placed seconds.
            _timeAlive += Time.deltaTime;

            if(_timeAlive >= Lifetime)
            {
                // Cleared first so CanTrigger and TrapTriggered reject any zombie that arrives
                // during teardown.
                isAlive = false;
                foreach(Entity entity in _entities)
                {
                    // Unity's null check also catches zombies destroyed since they were recorded.
                    if(entity != null && entity.IsAlive())
                    {
                        HumanoidSpeedComponent speedComponent = entity.gameObject.GetComponent<HumanoidSpeedComponent>();
                        if(speedComponent) speedComponent.RemoveSpeedModifier("chattering_teeth"); // remove all modifications
                    }
                }
                if(_audio != null) // make sure it is still playing
                {
                    _audio.Stop();
                    _audio = null;
                }
                DestroyTrap();
            }    
        }    
    }

    protected override bool CanTrigger() { return isAlive && Placed; }

    protected override void TrapTriggered(ZombienBase entity)
    {
        if(isAlive == false) return;
        
        // if you are not already running, start it
        // else the FPS will drop a frame each time more zombies step on it
        if(_running == false)
        {
            _running = true;
            // Counts animation cycles, not zombies, because it is only reached when no cycle is
            // running.
            _activations++;
            StartCoroutine(WaitForAnimation());
        }
        
        // The slow is applied on every trigger, even mid-cycle; only zombies with a speed
        // component are recorded.
        HumanoidSpeedComponent speedComponent = entity.gameObject.GetComponent<HumanoidSpeedComponent>();
        if(speedComponent)
        {
            speedComponent.AddSpeedModifier("chattering_teeth", WalkingSpeedModifier);
            _entities.Add(entity);
        }
    }

    IEnumerator WaitForAnimation()
    {
        foreach(Animator animator in _anims)
        {
            animator.SetBool(animBool_Triggered, true);
        }
        // Full-path hash of the trigger state, compared below against the layer 0 state of anim.
        int stateHash = Animator.StringToHash("Base Layer.Trigger");
		// A new sound starts only when none is playing; the clip is picked at random from
		// TrapTriggeredSound.
		if(_audio == null && TrapTriggeredSound != null && TrapTriggeredSound.Length > 0) 
		{
			_audio = SoundManager.PlaySFX(TrapTriggeredSound[new System.Random().Next(0, TrapTriggeredSound.Length)], true); // looped
		}
        bool waiting = true;
        while(waiting == true)
        {
            AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
            // Keeps waiting until the animator is in the Trigger state and has played it once
            // through (normalizedTime 1); before the transition the hash differs, so the loop also
            // covers that delay.
            waiting = stateInfo.nameHash != stateHash || stateInfo.normalizedTime < 1;
            yield return null;
        }
        // Update may already have stopped and cleared the sound if the trap expired mid-cycle.
        if(_audio != null) // make sure it is still playing
        {
            _audio.Stop();
            _audio = null;
        }
        foreach(Animator animator in _anims)
        {
            animator.SetBool(animBool_Triggered, false);
        }
        
        // From here a later zombie starts a new cycle and counts a new activation.
        _running = false;
    }

    void OnTriggerExit(Collider c)
    {
        if(Placed)
        {
            // Only zombie colliders lose the modifier; other layers are ignored.
            if(c.gameObject.layer == LayerMask.NameToLayer("Collision_Zombien"))
            {
                ZombienBase entity = c.gameObject.GetComponent<ZombienBase>();
                if(entity != null && entity.IsAlive())
                {
                    // remove modifications
                    HumanoidSpeedComponent speedComponent = entity.gameObject.GetComponent<HumanoidSpeedComponent>();
                    if(speedComponent) speedComponent.RemoveSpeedModifier("chattering_teeth");  
                    
                    if(_entities.Contains(entity)) _entities.Remove(entity);
                }
            }
        }
    }
}
