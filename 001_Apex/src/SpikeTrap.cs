/*
 * A trap that, on trigger, damages every hero, zombie and defense within the spec's AoE radius at
 * once. It then raises and lowers its spikes, optionally fading them out as they go down. _running
 * blocks a new trigger until the cycle ends. After NumberOfActivations cycles the trap is
 * destroyed; otherwise it is re-armed.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;


public class SpikeTrap : Trap 
{
    public GameObject Spikes;
    public Vector3 TargetLocalPosition;
    public float RaiseTime;
    public float LowerTime;

    public bool FadeIn;

    bool _running;
    Vector3 _startingLocalPosition;

    protected override void Awake()
    {
        base.Awake();
        // The resting position is stored so lowering can tween back to it; the spikes stay hidden
        // until the first trigger.
        _startingLocalPosition = Spikes.transform.localPosition;
        Spikes.SetActive(false);
    }

    protected override bool CanTrigger()
    {
        // Also rejects triggers while a raise or lower cycle is still running.
        return base.CanTrigger() && _activations < NumberOfActivations && _running == false;
    }

    protected override void TrapTriggered(ZombienBase entity)
    {
        _running = true;
        _activations++;
        
        if(TrapTriggeredSound != null && TrapTriggeredSound.Length > 0)
        {
            SoundManager.PlaySFX(TrapTriggeredSound[new System.Random().Next(0, TrapTriggeredSound.Length)]);
        }

        StartCoroutine(WaitForAnimation(entity));

        // Damage lands on the trigger frame, before the spikes finish rising.
        ApplyDamage();
    }

    IEnumerator WaitForAnimation(ZombienBase entity)
    {
        this.Spikes.SetActive(true);

        if(FadeIn)
        {
            MeshRenderer[] renderers = Spikes.GetComponentsInChildren<MeshRenderer>();
            foreach(MeshRenderer renderer in renderers)
            {
                if(renderer.material.HasProperty("_Color")) 
                {
                    // Resets the alpha to full, since the previous fade-out left the spikes
                    // transparent.
                    renderer.material.SetColor("_Color", new Color(1, 1, 1, 1)); // reset alpha
                }
            }
        }
        // animate to extend
        Tweener tween = HOTween.To(Spikes.transform, RaiseTime, new TweenParms().Prop("localPosition", TargetLocalPosition).Ease(EaseType.Linear));
        // Waits for the raise to finish before the extended callback.
        yield return StartCoroutine(tween.WaitForCompletion());
        
        TrapExtended(entity);

        // animate to collapse
        tween = HOTween.To(Spikes.transform, LowerTime, new TweenParms().Prop("localPosition", _startingLocalPosition).Ease(EaseType.Linear));
        if(FadeIn)
        {
            float timePassed = 0;
            MeshRenderer[] renderers = Spikes.GetComponentsInChildren<MeshRenderer>();
            // Alpha goes from 1 to 0 over LowerTime while the lowering tween runs at the same
            // time.
            TweenVar tweener = new TweenVar(1, 0, LowerTime, EaseType.EaseOutSine);
            while(timePassed < LowerTime)
            {
                yield return null;
                timePassed += Time.deltaTime;
                // Eased alpha for the time passed: at 0.25 s of a 0.5 s lower it is partway, past
                // 0.5 on the sine-out curve.
                float value = tweener.Update(timePassed);
                foreach(MeshRenderer renderer in renderers)
                {
                    if(renderer.material.HasProperty("_Color")) 
                    {
                        renderer.material.SetColor("_Color", new Color(1, 1, 1, value));
                    }
                }
            }
        }
        else
        {
            yield return StartCoroutine(tween.WaitForCompletion());
        }
        
        if(FadeIn)
        {
            // Spikes are only hidden after fading; without fading they stay visible at rest.
            Spikes.SetActive(false);                    
        }

        // The last cycle ends the trap; TrapFinished runs before teardown.
        if(_activations >= NumberOfActivations)
        {
            TrapFinished(entity);
            isAlive = false;
            DestroyTrap();
        }
        
        _running = false;
        _active = false; // turn off so player can re-activate it
    }

    protected virtual void TrapExtended(ZombienBase entity) { } // callback for when the trap is fully extended

    protected virtual void TrapFinished(ZombienBase entity) { }

    void ApplyDamage()
    {
        // Heroes and defenses are caught too, not only zombies.
        Collider[] nearby = Physics.OverlapSphere(transform.position, TrapSpec.AoeRadius, LayerMask.GetMask("Collision_Hero", "Collision_Zombien", "Collision_Defense"));
        foreach(var c in nearby)
        {
            IAttackable attackable = c.gameObject.GetInterface<IAttackable>();
            if(attackable != null)
            {
                // Uses the trap overload of TakeDamage, so each target handles trap damage in its
                // own way.
                attackable.TakeDamage(this, ModifiedDamage);
            }
        }
    }
}
