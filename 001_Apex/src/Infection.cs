using UnityEngine;

/// <summary>
/// The sickness a zombien's vomit gives a hero: damage over time that ends by itself after its
/// lifetime. Infections stack, each dealing its own damage.
/// </summary>
public class Infection : SustainedDamage
{
    public void Infect(float dps, float rate, float lifetime, GameObject effectPrefab)
    {
        Configure("infection", dps, rate, lifetime, StackingBehavior.STACK, effectPrefab);
    }
}
