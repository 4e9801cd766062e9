using UnityEngine;

/// <summary>
/// Represents a melee weapon that is primarily used by zombiens when they are 
/// in batter mode.  This weapon can do both healing and infecting to the heroes it
/// comes in contact with.
/// </summary>
public class ZombienVomit : MeleeWeapon
{
    /// <summary>
    /// The damage per second (per infection) for an infected target, healing will be this amount
    /// as well for a zombien with this weapon.
    /// </summary>
    public float DPS;

    /// <summary>
    /// The rate at which infections are applied which is DPS/Rate 
    /// </summary>
    public float Rate;

    /// <summary>
    /// The lifetime of an infection in seconds.
    /// </summary>
    public float Lifetime;

    /// <summary>
    /// The visual emitter that spawns vomit from the mouth.
    /// </summary>
    public GameObject VomitEffectPrefab;

    /// <summary>
    /// The visual emitter that spawns over a heroine that got puked on.
    /// </summary>
    public GameObject InfectionEffectPrefab;

    /// <summary>
    /// This instance of the vomit FX.
    /// </summary>
    private GameObject _vomitInstance;

    protected override void DoAttackDamage()
    {
        // A new attack replaces any vomit effect still showing and cancels its pending timed
        // removal.
        if (_vomitInstance)
        {
            CancelInvoke("DestroyVomit");
            Destroy(_vomitInstance);
            _vomitInstance = null;
        }


        // Spawn the vomit visual as a child of the zombien
        GameObject vomitInstance = (GameObject)Instantiate(this.VomitEffectPrefab);

        // We need to parent it
        vomitInstance.transform.parent = transform;
        vomitInstance.transform.localPosition = Vector3.zero;
        vomitInstance.transform.localRotation = Quaternion.Euler(Vector3.zero);
        _vomitInstance = vomitInstance;

        // Infect the target, if it is still alive and within range
        if (_target != null)
        {
            MonoBehaviour monoTarget = _target as MonoBehaviour;
            if (monoTarget && _target.IsAlive() && IsTargetInRange(monoTarget.transform.position))
            {
                // Destorys the component after Lifetime.
                Infection infection = monoTarget.gameObject.AddComponent<Infection>();
                infection.Infect(this.DPS, this.Rate, this.Lifetime, this.InfectionEffectPrefab);
            }
        }

        // Adjust destroy time
        Invoke("DestroyVomit", 2.5f);

        // Called last, after the infection, which makes the same range and alive checks.
        base.DoAttackDamage();
    }

    private void DestroyVomit()
    {
        if (_vomitInstance)
        {
            Destroy(_vomitInstance);
        }
        _vomitInstance = null;
    }

}
