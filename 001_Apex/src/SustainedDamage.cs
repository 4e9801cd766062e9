using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 * We can us this as a status for an entity, into it which damage is ticking over time
 * We can ue this for fire trap, ect... and our hero damage abilities for a surprise.
 * To add several damage time sources, just add more
 */
public class SustainedDamage : MonoBehaviour
{
    Entity _target;
    bool _hasPrefab;

    public string Name { get; private set; }
    /// <summary>
    /// EXTEND adds to the existing component's Lifetime, which its running loop reads each pass.
    /// </summary>
    public float Lifetime { get; set; }
    
	void Awake () 
    {
        _target = GetComponent<Entity>();
	}
	
    public void Configure(string name, float dps, float rate, float lifetime, StackingBehavior stackBehavior, GameObject effectPrefab = null)
    {
        Name = name;
        Lifetime = lifetime;
        
        // we only need one object to control this status
        // so do not have two instantiated if it already exists
        SustainedDamage[] others = gameObject.GetComponents<SustainedDamage>();
        List<SustainedDamage> dupes = new List<SustainedDamage>();
        foreach(var o in others)
        {
            if(o.Name == Name && o != this)
            {
                dupes.Add(o);
            }
        }

        // STACK keeps every duplicate running, so their damage adds up.
        bool deleteSelf = false;
        if(dupes.Count > 0)
        {
            if(stackBehavior == StackingBehavior.EXTEND)
            {
                dupes[0].Lifetime += Lifetime;
                deleteSelf = true;
            }
            else if(stackBehavior == StackingBehavior.REMOVE)
            {
                deleteSelf = true;
            }
        }
        
        // Also removes itself when the host has no living Entity, so no damage loop starts.
        if(deleteSelf || !_target || !_target.IsAlive())
        {
            DestroyObject(this); //delete the instatiated status
            return; // don't apply damage
        }
        
        StartCoroutine(ApplyDamage(dps, rate));

        // check to see if you need to apply a prefab to the characters
        if(effectPrefab)
        {
            _hasPrefab = true;

            // Only the first component of a name creates the effect object; duplicates share it by
            // name.
            if(dupes.Count == 0)
            {
                GameObject g = (GameObject)Instantiate(effectPrefab);
                g.transform.parent = transform;
                g.transform.localPosition = Vector3.zero;
                g.name = Name + "_effect_prefab"; // so stacking can be cancled, we need to differentiate the names
            }
        }
    }
    
    IEnumerator ApplyDamage(float dps, float interval)
    {
        float timePassed = 0;
        while(timePassed < Lifetime)
        {
            // Damage falls after each wait, so the first tick lands one interval after Configure.
            yield return new WaitForSeconds(interval);
            timePassed += interval;
            if(!_target || !_target.IsAlive()) break; // just in case you are killed, don't try to apply damage
            // Per tick damage is dps * interval, e.g. dps 10 and interval 0.5 gives 5 per tick,
            // still 10 per second.
            _target.Stats.TakeDamage(dps * interval, null); //apply dps damage, but we compute how much it should be based on the interval of the loop and convert back to per seconds so if the interval ends up being 0.5, the damage is still applied a DPS    
        }
        DestroyObject(this);
    }
    
    void OnDestroy()
    {
        // we need to remove the gameobject effect
        if(_hasPrefab)
        {
            // but only do it if it's the last object/script
            SustainedDamage[] others = gameObject.GetComponents<SustainedDamage>();
            int count = 0;
            foreach(var o in others)
            {
                if(o.Name == Name) count++; // count all the duplicates
            }
            if(count <= 1)
            {
                Transform t = transform.FindChild(Name + "_effect_prefab");
                if(t) GameObject.Destroy(t.gameObject);
            }
        }
    }

    public enum StackingBehavior
    {
        STACK, // stack the same types and possibly their effects
        EXTEND, // if the type already exists, add to the lifetime
        REMOVE // destroy if a type already existst
    }
}
