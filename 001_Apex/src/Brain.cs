using Apex.Steering;
using UnityEngine;

/// <summary>
/// The AI of a hero or a zombien. It keeps the target it was ordered to attack, or else picks the
/// nearest living enemy within its awareness radius; it walks to the target and fires the equipped
/// weapon once the target is in range. With nothing to fight, a supportive hero stays near its
/// SupportEntity and a zombien goes for the nearest hero of the party. ControlOverride (an order
/// being carried out, a cage) leaves the body alone. A dead zombien drops its loot and is removed.
/// </summary>
public class Brain : BaseScript
{
    /// <summary>
    /// The entity a supportive hero follows when it has nothing to fight.
    /// </summary>
    public Entity SupportEntity;

    public bool ControlOverride;

    /// <summary>
    /// How near to the SupportEntity a supportive hero keeps.
    /// </summary>
    public float SupportDistance = 6f;

    private Entity _entity;
    private Stats _stats;
    private Equipper _equipper;
    private EntityAnimator _animator;
    private Pather _pather;
    private SteerableUnitComponent _steering;

    private IAttackable _target;
    private bool _targetOrdered;
    private float _repathTime;

    void Awake()
    {
        _entity = GetComponent<Entity>();
        _stats = GetComponent<Stats>();
        _equipper = GetComponent<Equipper>();
        _animator = GetComponent<EntityAnimator>();
        _pather = GetComponent<Pather>();
        _steering = GetComponent<SteerableUnitComponent>();

        _stats.EntityDied += OnDied;
    }

    /// <summary>
    /// Pursues this target wherever it is until it dies, and marks it as targeted; null goes back to
    /// picking targets nearby.
    /// </summary>
    public void SetTarget(IAttackable target)
    {
        if (_targetOrdered && IsValid(_target))
        {
            _target.SetTargeted(false);
        }

        _target = target;
        _targetOrdered = target != null;

        if (_targetOrdered)
        {
            target.SetTargeted(true);
        }
    }

    void Update()
    {
        if (_steering && _animator)
        {
            _animator.Speed = _steering.currentSpeed;
        }

        if (ControlOverride || !_entity.IsAlive())
        {
            return;
        }

        if (!IsValid(_target))
        {
            _target = null;
            _targetOrdered = false;
        }
        if (!_targetOrdered)
        {
            _target = FindTarget(_stats.AwarenessRadius);
        }

        Weapon weapon = _equipper.Weapon;
        if (_target != null && weapon)
        {
            Vector3 position = _target.transform.position;
            if (weapon.IsTargetInRange(position))
            {
                Stop();
                Face(position);
                if (weapon.CanFire())
                {
                    weapon.Fire(_target);
                    if (_animator)
                    {
                        _animator.Attack();
                    }
                }
            }
            else
            {
                MoveTo(position);
            }
        }
        else if (SupportEntity && SupportEntity.IsAlive())
        {
            if (Vector3.Distance(transform.position, SupportEntity.transform.position) > SupportDistance)
            {
                MoveTo(SupportEntity.transform.position);
            }
            else
            {
                Stop();
            }
        }
        else if (_entity is ZombienBase)
        {
            IAttackable hero = FindTarget(float.PositiveInfinity);
            if (hero != null)
            {
                MoveTo(hero.transform.position);
            }
        }
        else
        {
            Stop();
        }
    }

    private static bool IsValid(IAttackable target)
    {
        // Equals(null) catches destroyed Unity objects behind the interface.
        return target != null && !target.Equals(null) && target.IsAlive();
    }

    /// <summary>
    /// The nearest living enemy (by the stats' enemy layer) within the radius, or null.
    /// </summary>
    private IAttackable FindTarget(float radius)
    {
        IAttackable nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (Collider c in Physics.OverlapSphere(transform.position, radius, LayerMask.GetMask(_stats.EnemyLayerName)))
        {
            IAttackable attackable = c.gameObject.GetInterface<IAttackable>();
            if (attackable == null || !attackable.IsAlive())
            {
                continue;
            }

            float distance = Vector3.Distance(transform.position, c.transform.position);
            if (distance < nearestDistance)
            {
                nearest = attackable;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    private void MoveTo(Vector3 position)
    {
        if (_steering)
        {
            _steering.MoveTo(position, false);
        }
        // A hero's path is found again every TargetRepathFrequency seconds, as its target moves.
        else if (_pather && (!_pather.IsPathing || Time.time >= _repathTime))
        {
            _pather.PathTo(position, true);
            _repathTime = Time.time + _stats.TargetRepathFrequency;
        }
    }

    private void Stop()
    {
        if (_steering)
        {
            _steering.Stop();
        }
        if (_pather)
        {
            _pather.Forget();
        }
    }

    private void Face(Vector3 position)
    {
        Vector3 direction = position - transform.position;
        direction.y = 0f;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    private void OnDied(Stats stats, Entity[] killers, Item item)
    {
        Stop();

        // A hero's body stays; HeroManager takes it out of the party.
        if (!(_entity is ZombienBase))
        {
            return;
        }

        if (!string.IsNullOrEmpty(stats.LootDropTable) && stats.MaxLootDrops > 0)
        {
            Resource.GenerateDrop(stats.LootDropTable, transform.position, Mathf.Min(stats.MinLootDrops, stats.MaxLootDrops), stats.MaxLootDrops);
        }
        Destroy(gameObject);
    }
}
