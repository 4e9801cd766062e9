using UnityEngine;


/// <summary>
/// Represents a weapon that the zombien primes before exploding in the middle of heroes
/// </summary>
public class KamikazeWeapon : MeleeWeapon
{
    /// <summary>
    /// Explosion prefab
    /// </summary>
    public GameObject ExplosionEffectPrefab;

    /// <summary>
    /// Range of explosion
    /// </summary>
    public float Radius;

    /// <summary>
    /// Called from the animation event; the owner kills itself once the blast has been applied.
    /// </summary>
    protected override void DoAttackDamage()
    {
        // spawn prefab, spawn sound
        GameObject fx = (GameObject)Instantiate(this.ExplosionEffectPrefab);
        fx.transform.position = Owner.transform.position;
        SoundManager.PlaySFX("Trap_Activate_Mine");

        // calculate zombien damage
        bool crit;
        float damage = GetDamage(out crit);
        // The blast hits both heroes and zombiens, so nearby zombiens also take damage.
        Collider[] cols =
            Physics.OverlapSphere(Owner.transform.position, Radius,
                LayerMask.GetMask("Collision_Hero", "Collision_Zombien"));
        foreach (Collider col in cols)
        {
            Stats stats = col.gameObject.GetComponent<Stats>();
            if (stats != null)
            {
                Vector3 scale = new Vector3(1, 0, 1); // We don't care about distance in the Y axis
                float dist =
                    Vector3.Distance(Owner.transform.position.GetScaled(scale), stats.transform.position.GetScaled(scale));
                // Example: radius 5 and distance 2 give 60% of the rolled damage.
                float scaledDamage = damage * (1.0f - Mathf.Clamp01(dist / Radius));
                stats.TakeDamage(scaledDamage, this);
            }
        }

        // The owner dies even if nothing was in the blast radius.
        Owner.Stats.KillImmediate();
    }

}
