/*
 * A placed, crafted barrier that takes damage from weapons, projectiles and traps. It shows the
 * health lost as floating text and hides damage-stage models as its health falls. A selection ring
 * is shown while it is targeted. All damage paths go through Damage, which calls the base
 * Item.Damage and then refreshes the models. Tapping a live defense that is placed and crafted
 * orders the selected hero to clear it.
 */
using UnityEngine;

public class Defense : Craftable, IAttackable, IInteractable
{
    public GameObject[] Models;
    public GameObject PartialDestructionEffect;

    SelectionRing _ring;

    protected override void Awake()
    {
        base.Awake();

        // An empty array lets UpdateModels run with no models assigned.
        if(Models == null) Models = new GameObject[0];

        // The ring starts hidden (type NONE), sits 0.25 above the defense and is switched by
        // SetTargeted.
        _ring = SelectionRing.Create(SelectionRing.Type.NONE);
        _ring.transform.parent = transform;
        _ring.transform.localPosition = Vector3.up * 0.25f;
    }

    protected override void OnLoadedWithLevel()
    {
        // Set before the base call, so defenses that were already in the level count as crafted
        // and can be tapped for clearing.
        _crafted = true; // since you're already in the level, you probably aren't being made as a craft
        base.OnLoadedWithLevel();
    }
    
    public bool OnTap(TapGesture gesture)
    {
        // Any live defense reports the tap as handled, even when no order is given; a destroyed
        // one passes it on.
        if(Health > 0)
        {
            if(Placed && _crafted)
                InputHandler.Instance.SelectedHero.Order_ClearBarrier(this);

            return true;
        }

        return false;
    }

    protected override int GetTag()
    {
        // Written as the cost of every grid cell this defense covers by PlaceableItem.SetPenalty.
        return 20;
    }

    public override void Damage(float amount)
    {
        var oldHealth = Health;
        base.Damage(amount);

        // Compares with the old value because Item.Damage may change nothing (invincible) or clamp
        // at zero; with health 3 and 5 damage, health becomes 0 and the text shows "3".
        if (Health < oldHealth)
        {
            // Rounds up, so a 2.2 loss is shown as "3".
            var dmg = Mathf.CeilToInt(oldHealth - Health).ToString();
            FloatingText.Instance.Display("zombien_damage", dmg, transform.position + (transform.up * 5), false);

            // Counted once, on the hit that takes health to zero, since a dead defense can lose no
            // more.
            if (Health <= 0)
                Account.Instance.PublicData.Stats.Increment("defenses_destroyed");
        }

        UpdateModels();
    }

    protected override void OnWillDie(Item item)
    {
        var random = new System.Random();
        // Next(0, 4) gives 0 to 3, so one of four sounds, "Defense_Demolished_00" to "_03", is
        // picked.
        var index = random.Next(0, 4);
        SoundManager.PlaySFX("Defense_Demolished_0" + index);

        base.OnWillDie(item);
    }

    public Vector3 Center { get { return collider.bounds.center; } }

    public void TakeDamage(Weapon weapon)
    {
        bool critical;
        // The critical flag is not used; only the damage value is applied.
        Damage(weapon.GetDamage(out critical));
    }

    public void TakeDamage(Projectile projectile, float damage)
    {
        Damage(damage);
    }

	public void TakeDamage(Trap trap, float damage)
	{
		Damage(damage);
	}

    public bool IsAlive()
    {
        // Unity's overloaded equality makes this false once the object has been destroyed.
        return this != null && Health > 0;
    }

    public void SetTargeted(bool targeted)
    {
        if(!this || !gameObject || !IsAlive()) return;
        if(targeted)
        {
            _ring.SetType(SelectionRing.Type.ENEMY_SELECTED);
        }
        else
        {
            _ring.SetType(SelectionRing.Type.NONE);
        }
    }
    
    void UpdateModels()
    {
        // Model i stays visible while the health fraction is above i/N; with 4 models at 60%
        // health, thresholds 0, 0.25 and 0.5 pass and model 3 (0.75) is hidden. Only active models
        // are checked, so a hidden model is not shown again.
        float pc = Health / Spec.Health;
        for(int i = 0; i < Models.Length; ++i)
        {
            GameObject model = Models[i];
            if(model && model.activeSelf)
            {
                model.SetActive(pc > (i / (float)Models.Length));

                if(!model.activeSelf && PartialDestructionEffect != null)
                {
                    ObjMgr.Instance.Instantiate(PartialDestructionEffect, transform, model.transform.position);
                }
            }
        }
    }

    // IAttackable
    Transform IAttackable.transform { get { return transform; } }
}
