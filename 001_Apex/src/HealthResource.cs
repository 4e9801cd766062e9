/*
 * A health pickup that heals only the hero who was ordered to collect it. Tapping it sets the
 * selected hero as TargetedOwner and orders that hero to go to it. Trigger contact with that hero
 * applies health scaled from the hero's StartingHealth and destroys the pickup. While the health
 * tutorial step is pending, one pickup waits until it has landed and then shows that step.
 */
using System.Collections;
using UnityEngine;

public class HealthResource : Resource
{
    public HeroBase TargetedOwner
    { get; set; }

    /// <summary>
    /// Shared by all instances, so only one pickup shows the tutorial at a time; once it is
    /// destroyed, Unity's null check lets a later pickup take over while the step is still pending.
    /// </summary>
    static HealthResource _tutorialHealth;
    
    protected override void Start()
    {
        // Item.Start is not called from here, so the collider is made a trigger directly.
        collider.isTrigger = true;

        bool showingHealth = Tutorial.Instance.ShouldShow("health", false);
        if(showingHealth && _tutorialHealth == null)
        {
            _tutorialHealth = this;
            StartCoroutine(WaitForDrop());
        }
	}

    IEnumerator WaitForDrop()
    {
        // Waits for Model to exist and for Dropper to remove itself, so the marker points at the
        // resting position.
        while(Model == null || gameObject.GetComponent<Dropper>() != null)
        {
            yield return null;
        }

        var step = Tutorial.Instance.GetStep("health");
        StartCoroutine(TutorialRig.Instance.DisplayStepForWorldItem(step, gameObject, false, 7f, 2f));
    }

    public override bool OnTap(TapGesture tap)
    {
        if(InputHandler.Instance.SelectedHero != null)
        {
            TargetedOwner = InputHandler.Instance.SelectedHero;
            TargetedOwner.Order_GetHealth(this);
            return true;
        }

        return false;
    }

    protected void OnTriggerStay(Collider c)
    {
        // A hero already standing on the pickup when it gets targeted still collects it, because
        // stay events go the same way as enter events.
        OnTriggerEnter(c);
    }

    protected virtual void OnTriggerEnter(Collider c)
    {
        // Pickups nobody was ordered to collect ignore every collider.
        if (!TargetedOwner) return;

        if (c.gameObject.layer == LayerMask.NameToLayer("Collision_Hero"))
        {
            var hero = c.gameObject.GetComponent<HeroBase>();
            if (hero && hero == TargetedOwner)
            {
                hero.Stats.ApplyHealth(GetHealth(hero));
                // Cleared before destruction, so any further trigger call before the object is
                // gone finds no owner and returns.
                TargetedOwner = null;
                ObjMgr.Instance.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Empty, so automatic collection does not apply to health pickups.
    /// </summary>
    public override void AutoCollect(Vector3 position)
    {

    }

    float GetHealth(HeroBase target)
    {
        float health = 0;

        var baseHealth = target.Stats.StartingHealth;

        // With StartingHealth 200: Beer gives 20, Whiskey 50, Pizza 100 and FirstAidKit 200; any
        // other type gives 0 and plays no sound.
        switch (Type)
        {
            case ResourceType.Beer:
                health = baseHealth * 0.1f;
                SoundManagerProxy.PlaySFX("Health_Pickup_Small");
                break;
            case ResourceType.Whiskey:
                health = baseHealth * 0.25f;
                SoundManagerProxy.PlaySFX("Health_Pickup_Medium");
                break;
            case ResourceType.Pizza:
                health = baseHealth * 0.5f;
                SoundManagerProxy.PlaySFX("Health_Pickup_Large");
                break;
            case ResourceType.FirstAidKit:
                health = baseHealth;
                SoundManagerProxy.PlaySFX("Health_Pickup_Full");
                break;
        }

        return health;
    }
}
