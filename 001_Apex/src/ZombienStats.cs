/*
 * Zombien health and damage that scale with the WaveManager's Cycle, plus the cash, score and XP
 * that a kill awards. On death, it also records trap kills and the distinct weapon types that have
 * scored kills.
 */
#region

using System.Linq;
using UnityEngine;

#endregion

public class ZombienStats : Stats
{
    public override string EnemyLayerName
    {
        get { return Constants.Layers.Hero; }
    }

    private float _healthMultiplier;
    private float _damageMultiplier;
    public int Cash { get; private set; }
    public int Score { get; private set; }
    public int XP { get; private set; }

    protected void Awake()
    {
        _healthMultiplier = 0f;
        _damageMultiplier = 0f;
    }

    public override void Init(CharacterModel model)
    {
        base.Init(model);

        // The model is expected to be a Zombien.
        Zombien z = model as Zombien;
        XP = z.Xp;
        Score = z.Score;
        Cash = z.Cash;

        _healthMultiplier = z.CycleHealthPercentIncrease;
        _damageMultiplier = z.CycleDamagePercentIncrease;

        // update starting health
        StartingHealth = StartingHealth + StartingHealth*_healthMultiplier*MonoSingleton<WaveManager>.Instance.Cycle;
        _health = StartingHealth;
    }

    public override float GetDamageGivenModifier(Item item)
    {
        // The increase is added, not multiplied: a base of 1.0 with 0.05 × cycle 3 gives 1.15.
        return base.GetDamageGivenModifier(item) + _damageMultiplier*MonoSingleton<WaveManager>.Instance.Cycle;
    }


    protected override void HandleDeath(DamageRecord deathBlow)
    {
        base.HandleDeath(deathBlow);

        if (deathBlow.SourceItem == null)
        {
            return;
        }

        if (deathBlow.SourceItem is Trap && Account.Instance != null)
        {
            Account.Instance.PublicData.Stats.Increment("trap_kills");
        }

        // Each weapon id is added once, and the achievement gets the count of distinct ids.
        if (Account.Instance != null && !Account.Instance.PublicData.WeaponsThatKilled.Contains(deathBlow.SourceItem.Spec.Id))
        {
            Account.Instance.PublicData.WeaponsThatKilled.Add(deathBlow.SourceItem.Spec.Id);
            AchievementTracker.Record("weapon_types_kills", Account.Instance.PublicData.WeaponsThatKilled.Count);
        }
    }
}
