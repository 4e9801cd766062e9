/*
 * Abstract health and damage model for a character, filled from a CharacterModel by Init. Every
 * TakeDamage overload negates its amount, scales it by the damage-taken modifier where one
 * applies, and passes it to AdjustHealth. AdjustHealth logs a DamageRecord, clamps health at 0,
 * raises EntityDamaged while the character lives, shows floating text, updates account stats for
 * hero sources, and calls HandleDeath once on the drop to zero. HandleDeath raises EntityDied with
 * the distinct non-null sources in the damage log. ApplyHealth heals up to StartingHealth and
 * clears the log at full health.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

public abstract class Stats : BaseScript
{
    public bool Invincible;
    protected float _health;
    protected CharacterModel _model;

    public List<DamageRecord> DamageRecords;

    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<Stats, Entity[], Item> EntityDied = (sim, k, i) => { };
    public event Action<Stats, float, bool> EntityDamaged = (sim, f, b) => { };
    public event Action<Stats, float> EntityHealed = (sim, f) => { };
    public abstract string EnemyLayerName { get; }

    public string Id
    {
        get { return _model.Id; }
    }

    public string Name
    {
        get { return _model.Name; }
    }

    public string Description
    {
        get { return _model.Description; }
    }

    public float StartingHealth { get; protected set; }

    public float AwarenessRadius
    {
        get { return _model.AwarenessRadius; }
    }

    public CombatStyle CombatStyle
    {
        get { return _model.CombatStyle; }
    }

    public float TargetRepathFrequency
    {
        get { return _model.TargetRepathFrequency; }
    }

    public bool FriendlyFire
    {
        get { return _model.FriendlyFire; }
    }

    public string LootDropTable
    {
        get { return _model.LootDropTable; }
    }

    public int MinLootDrops
    {
        get { return _model.MinLootDrops; }
    }

    public int MaxLootDrops
    {
        get { return _model.MaxLootDrops; }
    }

    public float Health
    {
        get { return _health; }
    }

    public virtual void Init(CharacterModel model)
    {
        _model = model;
        StartingHealth = _model.StartingHealth;
        _health = StartingHealth;
        DamageRecords = new List<DamageRecord>();
    }

    public virtual float TakeDamage(float amount, Item sourceWeapon)
    {
        // Positive amounts are negated and negative ones pass through, so both lower health; no
        // damage-taken modifier is applied here.
        if (amount > 0f)
        {
            amount = -amount;
        }

        return AdjustHealth(amount, null, sourceWeapon);
    }

    public virtual float TakeDamage(Weapon weapon)
    {
        Entity source = weapon.Owner;
        bool crit;
        float damage = weapon.GetDamage(out crit);
        float modifier = GetDamageTakenModifier(weapon);
        float amount = damage*modifier;
        return AdjustHealth(-amount, source, weapon, crit);
    }

    public virtual float TakeDamage(Projectile projectile, float damage)
    {
        Entity source = null;
        if (projectile.src)
        {
            source = projectile.src.GetComponent<Entity>();
        }
        if (projectile.Weapon)
        {
            damage *= GetDamageTakenModifier(projectile.Weapon);
        }

        return AdjustHealth(-damage, source, projectile.Weapon, projectile.crit);
    }

    public virtual float TakeDamage(Trap trap, float damage)
    {
        damage *= GetDamageTakenModifier(trap);
        return AdjustHealth(-damage, trap.Owner, trap);
    }

    public virtual void ApplyHealth(float amount)
    {
        if (amount <= 0f)
        {
            return;
        }

        // The floating text shows the requested amount, not the amount gained: at 90 of 100,
        // healing 25 shows "+25" for a gain of 10.
        _health = Mathf.Min(_health + amount, StartingHealth);

        if (_health >= StartingHealth)
        {
            // Full health forgets past attackers, so they no longer count as killers.
            DamageRecords.Clear();
        }

        if (EntityHealed != null)
        {
            EntityHealed(this, amount);
        }

        MonoSingleton<FloatingText>.Instance.Display("health", "+" + Mathf.FloorToInt(amount), transform.position + transform.up*10, false);
    }

    public void KillImmediate()
    {
        // Raises EntityDied with no killers and no item. It does not call HandleDeath, so no sound
        // plays and the damage log is left as it is.
        if (_health > 0)
        {
            _health = 0;
            EntityDied(this, new Entity[0], null);
        }
    }

    private float AdjustHealth(float amount, Entity entity = null, Item item = null, bool critical = false)
    {
        return AdjustHealth(new DamageRecord {Amount = amount, SourceEntity = entity, SourceItem = item, Critical = critical});
    }

    protected virtual float AdjustHealth(DamageRecord record)
    {
        record.Timestamp = DateTime.Now;
        DamageRecords.Add(record);

        float old = _health;
        // Example: health 30 and an amount of -50 gives 0. EntityDamaged does not fire, because
        // health is no longer above 0.
        _health = Mathf.Max(_health + record.Amount, 0);

        if (_health > 0 && _health < old)
        {
            EntityDamaged(this, old - _health, record.Critical);
        }

        ShowFloatingText(record);

        // ignore damage done achievement for losing health
        if (Account.Instance != null && record.SourceEntity is HeroBase)
        {
            // Counts the full amount, even past the target's remaining health.
            Account.Instance.PublicData.Stats.IncrementBy("damage_done", Mathf.Abs(record.Amount));
            if (record.Critical && ((HeroBase) record.SourceEntity).IsPlayer)
            {
                Account.Instance.PublicData.Stats.Increment("critical_hits");
            }
        }

        // The check on old > 0 makes damage to a dead character not trigger a second death.
        if (_health <= 0f && old > 0f)
        {
            // DamageRecord is a struct, so the flag is set on the copy passed to HandleDeath.
            record.DeathBlow = true;
            HandleDeath(record);
        }

        return _health;
    }

    protected virtual void HandleDeath(DamageRecord deathBlow)
    {
        AudioClip clip = SoundManager.LoadFromGroup("gib");
        if (clip)
        {
            SoundManager.PlaySFX(clip);
        }

        // Duplicates and damage without a source are removed, leaving each contributing entity
        // once.
        Entity[] killers = DamageRecords.Select(x => x.SourceEntity).Distinct().ToArray();
        killers = killers.Where(x => x != null).ToArray();

        EntityDied(this, killers, deathBlow.SourceItem);
    }

    private void ShowFloatingText(DamageRecord record)
    {
        string amount = Mathf.CeilToInt(Mathf.Abs(record.Amount)).ToString();
        string category = this is HeroStats ? "hero_damage" : "zombien_damage";
        MonoSingleton<FloatingText>.Instance.Display(category, amount, transform.position + transform.up*10, record.Critical);
    }

    public virtual float GetDamageGivenModifier(Item item)
    {
        return _model.GetModifierForDamageGiven(item.Spec.Id);
    }

    public virtual float GetDamageTakenModifier(Item item)
    {
        return _model.GetModifierForDamageTaken(item.Spec.Id);
    }

    public struct DamageRecord
    {
        public bool Critical;
        public bool DeathBlow;
        public DateTime Timestamp;
        public Entity SourceEntity;
        public Item SourceItem;
        public float Amount;
    }
}
