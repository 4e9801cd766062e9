/*
 * A trap that puts a stacking damage-over-time effect on each zombie that triggers it. It re-arms
 * after each dose and destroys itself once NumberOfActivations doses have been given.
 */
using UnityEngine;

public class HeadlightFluidTrap : Trap 
{
    public float DPS;
    public float Rate;
    public float Lifetime;

    public GameObject EffectPrefab;

    protected override bool CanTrigger()
    {
        return base.CanTrigger() && _activations < NumberOfActivations;
    }

    protected override void TrapTriggered(ZombienBase entity)
    {
        _activations++;
        SustainedDamage damage = entity.gameObject.AddComponent<SustainedDamage>();
        // With STACK a repeated dose runs alongside earlier ones, and only the first dose adds the
        // effect prefab.
        damage.Configure("headlight_fluid", DPS, Rate, Lifetime, SustainedDamage.StackingBehavior.STACK, EffectPrefab);

        if(TrapTriggeredSound != null && TrapTriggeredSound.Length > 0)
        {
            SoundManager.PlaySFX(TrapTriggeredSound[new System.Random().Next(0, TrapTriggeredSound.Length)]);
        }
        
        // The dose is given at once, so the trap is ready again while activations remain.
        _active = false;

        // With NumberOfActivations 3, the third trigger raises the count to 3, CanTrigger fails
        // and the trap is destroyed.
        if(CanTrigger() == false)
        {
            DestroyTrap();
        }
    }
}
