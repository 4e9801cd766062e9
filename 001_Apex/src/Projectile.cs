/*
 * A projectile that moves in a straight line, at the speed Fire sets, until its life runs out or
 * it has hit enough targets. Collisions and triggers both go through HandleHit, which filters by
 * layer, deals direct damage to IAttackable objects and optionally splash damage. The Destroy
 * coroutine strips physics and visuals, stops particle emission, waits one second and then hands
 * the object to ObjMgr. The alive flag stops Update and HandleHit once teardown has begun.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class Projectile : BaseScript
{
    [HideInInspector]
    public Entity src;

    public RangedWeapon Weapon { get; set; }

    public bool Aoe = false;
    public float AoeRadius;

    public GameObject TrailParticleSystem;

    public string impactSoundEffect;
    public GameObject effectImpactPrefab;

    public bool AllowDefenseCollisions { get; set; }

    [HideInInspector]
    public bool hitObj;

    [HideInInspector]
    public bool crit;


    protected Vector3 direction;
    protected float speed;
    protected IAttackable target;

    /// <summary>
    /// Until Fire runs, life is float.MaxValue and speed is 0, so an unfired projectile neither
    /// expires nor moves.
    /// </summary>
    protected float life = float.MaxValue;
    protected float damage = 25;
    protected int targetHitCount = 1;

    protected bool alive = true;

    protected virtual void Awake()
    { 
        // Disable the trail particle if it exists
        if (TrailParticleSystem != null)
        {
            TrailParticleSystem.SetActive(false);
        }

        AllowDefenseCollisions = false;
    }

    protected virtual void Update()
    {
        if(!alive)
        {
            return;
        }

        life -= Time.deltaTime;

        if (life <= 0)
        {
            StartCoroutine(Destroy());
            return;
        }

        transform.position += direction * speed * Time.deltaTime;
    }

    protected IEnumerator Destroy()
    {
        // Effect spawn
        if (effectImpactPrefab && hitObj)
        {
            ObjMgr.Instance.Instantiate(effectImpactPrefab, null, transform.position);
            SoundManager.PlaySFX(impactSoundEffect);
        }

        alive = false;

        // Destroy the projectile
        Destroy(collider);
        Destroy(rigidbody);

        TrailRenderer[] trs = GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer tr in trs)
        {
            Destroy(tr);
        }

        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in mrs)
        {
            Destroy(mr);
        }

        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        { 
            ps.enableEmission = false;
        }

        // Particles already emitted stay visible during this second, because emission is switched
        // off rather than the systems being destroyed.
        yield return new WaitForSeconds(1.0f);

        ObjMgr.Instance.Destroy(gameObject);
    }

    /// <summary>
    /// _targetHitCount is the number of hits before teardown; the default is 1.
    /// </summary>
    public void Fire(Vector3 _direction, IAttackable _target, float _speed, float _lifetime, float _damage, bool _crit, int _targetHitCount=1)
    {
        direction = _direction;
        target = _target;
        speed = _speed;
        life = _lifetime;
        damage = _damage;
        crit = _crit;
        targetHitCount = _targetHitCount;
        
        if(TrailParticleSystem != null)
        {
            TrailParticleSystem.SetActive(true);
        }

    }

    public void OnHit()
    {
        hitObj = true;
        // With targetHitCount 3, the third hit starts teardown. Every hit sets hitObj, so the
        // impact effect spawns.
        targetHitCount--;

        if (targetHitCount <= 0)
        {
            StartCoroutine(Destroy());
        }
    }

    protected virtual void OnCollisionEnter(Collision c)
    {
        HandleHit(c.gameObject);
    }

    protected virtual void OnTriggerEnter(Collider c)
    { 
        HandleHit(c.gameObject);
    }

    private void HandleHit(GameObject go)
    {
        // Once teardown has started, further contacts in the same physics step do nothing.
        if (!alive)
        {
            return;
        }

        // Objects on these layers are passed through without any effect.
        if (go.layer == LayerMask.NameToLayer("Input_Targetable") ||
            go.layer == LayerMask.NameToLayer("Collision_Item") ||
            go.layer == LayerMask.NameToLayer("Collision_ProjectileHero") ||
            go.layer == LayerMask.NameToLayer("Collision_ProjectileZombien") )
        {
            return;
        }

        if( AllowDefenseCollisions == false && 
            go.layer == LayerMask.NameToLayer("Collision_Defense") )
        {
            return;
        }

        if (go.layer == LayerMask.NameToLayer("Collision_Level") ||
            go.layer == LayerMask.NameToLayer("Collision_Level_Structure") )
        {
            // An AoE shot hitting level geometry splashes with no excluded target and counts as a
            // hit. A plain shot tears down without setting hitObj here.
            if (Aoe)
            {
                SplashDamage(null);

                OnHit();
            }
            else
            {
                StartCoroutine(Destroy());
            }
        }
        else
        {
            IAttackable go_iAttackable = go.GetInterface<IAttackable>();

            // Anything outside the level layers that is not attackable ends the flight.
            if (go_iAttackable == null)
            {
                StartCoroutine(Destroy());
                return;
            }

            if (src == go)
            {
                return;
            }

            // No damage is dealt to objects on the same layer as the shooter.
            if (src != null && src.gameObject.layer == go.layer)
            {
                return;
            }

            go_iAttackable.TakeDamage(this, damage);
            // The direct target takes full damage and is excluded from the splash, so it is not
            // damaged twice.
            if (Aoe)
            {
                SplashDamage(go_iAttackable);
            }
            OnHit();
        }
    }
     
    private void SplashDamage(IAttackable hitTarget=null)
    {
        // Get enemies in range and damage them
        Collider[] aoeEnemies = Physics.OverlapSphere(transform.position, AoeRadius, LayerMask.GetMask("Collision_Hero", "Collision_Zombien", "Collision_Defense"));

        foreach (Collider aoeEnemy in aoeEnemies)
        {
            IAttackable aoeEnemyAttackable = aoeEnemy.gameObject.GetInterface<IAttackable>();

            if (aoeEnemyAttackable != null && aoeEnemyAttackable != hitTarget)
            {
                float aoeDamage = damage;

                // Reduce the splash damage based on the distance of the projectile to the enemy.
                Vector3 ignoreY = new Vector3(1f, 0f, 1f);
                float distance = Vector3.Distance(transform.position.GetScaled(ignoreY), aoeEnemyAttackable.transform.position.GetScaled(ignoreY));
                // Linear falloff in the XZ plane: damage × (1 − d/AoeRadius). For example, damage
                // 25, radius 5 and an enemy 2 units away give 15, while the clamp makes anything
                // at or beyond the radius take 0.
                aoeDamage *= (1f - Mathf.Clamp01(distance / AoeRadius));

                aoeEnemyAttackable.TakeDamage(this, aoeDamage);
            }
        }
    }
}
