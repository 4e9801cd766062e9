using UnityEngine;

/// <summary>
/// A hero or a zombien: a character whose Stats hold its health. Attacks on it go to its Stats, and a
/// selection ring under it shows when it is targeted.
/// </summary>
public abstract class Entity : BaseScript, IAttackable
{
    private Stats _stats;

    public Stats Stats
    {
        get { return _stats; }
    }

    public SelectionRing SelectionRing { get; private set; }

    /// <summary>
    /// The middle of its collider, where shots are aimed.
    /// </summary>
    public Vector3 Center
    {
        get { return collider ? collider.bounds.center : transform.position; }
    }

    protected virtual void Awake()
    {
        _stats = GetComponent<Stats>();

        SelectionRing = SelectionRing.Create(SelectionRing.Type.NONE);
        SelectionRing.transform.parent = transform;
        SelectionRing.transform.localPosition = Vector3.up * 0.25f;
    }

    /// <summary>
    /// False once its health is gone, and for a destroyed entity.
    /// </summary>
    public bool IsAlive()
    {
        return this != null && _stats != null && _stats.Health > 0;
    }

    public void TakeDamage(Weapon weapon)
    {
        _stats.TakeDamage(weapon);
    }

    public void TakeDamage(Projectile projectile, float damage)
    {
        _stats.TakeDamage(projectile, damage);
    }

    public void TakeDamage(Trap trap, float damage)
    {
        _stats.TakeDamage(trap, damage);
    }

    public virtual void SetTargeted(bool targeted)
    {
        if (!IsAlive()) return;

        SelectionRing.SetType(targeted ? SelectionRing.Type.ENEMY_SELECTED : SelectionRing.Type.NONE);
    }
}
