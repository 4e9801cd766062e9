using UnityEngine;

/// <summary>
/// Represents a weapon that shoots projectiles
/// </summary>
public class RangedWeapon : Weapon
{
    /// <summary>
    /// Projectile prefab this weapon will instantiate for its projectiles
    /// </summary>
    public GameObject ProjectilePrefab;

    /// <summary>
    /// Adjust point in space that represents where the weapon fires from.
    /// Useful if the item physics doesn't place the fire at the tip of the weapon.
    /// </summary>
    public Transform ProjectileSpawnLocation;

    /// <summary>
    /// Optional muzzle effect spawned at the spawn point and turned to face the same way as the
    /// weapon.
    /// </summary>
    public GameObject ProjectileBlastPrefab;

    /// <summary>
    /// The projectile speed.
    /// </summary>
    public float ProjectileSpeed = 1.0f;

    /// <summary>
    /// The time the projectile will live in the world unless it hits its target or boundary first.
    /// </summary>
    public float ProjectileTime = 1.0f;

    /// <summary>
    /// Passed to the projectile as the number of targets it may hit.
    /// </summary>
    public int ProjectileTargetHitCount = 1;

    protected void Awake()
    {
        if (ProjectileSpawnLocation == null)
        {
            // Without an assigned spawn point, shots come from the weapon's own transform.
            ProjectileSpawnLocation = transform;
        }
    }

    /// <summary>
    /// Execute the attack on the target spawning projectiles correctly
    /// </summary>
    /// <param name="target">The target of the function</param>
    public override void Fire(IAttackable target)
    {
        if (!CanFire())
        {
            return;
        }

        // Aim the projectile at the target position
        Vector3 projectileAim = (target.Center - ProjectileSpawnLocation.position).normalized;

        Projectile projectile =
            ObjMgr.Instance.Instantiate<Projectile>(ProjectilePrefab, null, ProjectileSpawnLocation.position);
        projectile.src = Owner;
        // Projectiles collide with defenses only when a defense is the target, so shots aimed at
        // zombiens pass through the player's defenses.
        projectile.AllowDefenseCollisions = target is Defense;
        projectile.Weapon = this;
        bool crit;
        // Damage and crit are rolled at fire time and carried by the projectile, so later stat
        // changes do not affect a shot already in flight.
        float damage = GetDamage(out crit);
        projectile.Fire(projectileAim, target,
                        this.ProjectileSpeed, this.ProjectileTime, damage, crit, this.ProjectileTargetHitCount);

        if (ProjectileBlastPrefab)
        {
            GameObject blast = ObjMgr.Instance.Instantiate(ProjectileBlastPrefab, null, ProjectileSpawnLocation.position);
            blast.transform.rotation = this.transform.rotation;
        }

        // fire
        if (this.SoundEffectVariations <= 1)
        {
            SoundManagerProxy.PlaySFX(this.SoundEffectName, false);
        }
        else
        {
            SoundManagerProxy.PlaySFX(this.SoundEffectName + UnityEngine.Random.Range(1, this.SoundEffectVariations + 1), false);
        }

        base.Fire(target);
    }
}
