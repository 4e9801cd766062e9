/*
 * A Defense turret that fires at zombies. Each frame it finds the nearest zombie within
 * AwarenessRadius and turns its turret toward it. It fires a projectile when the cooldown has
 * passed and its aim is within FiringTolerance degrees. After MAX_FIRES shots it tears itself
 * down.
 */
using UnityEngine;

public class ShotgunSurprise : Defense 
{
    const int MAX_FIRES = 10;
    
    public Transform Turret;
    public float AwarenessRadius;
    public float RotationSmoothing = 5;
    public float FireRate; // how many seconds between shots
    public float FiringTolerance = 3; // angles
    public float DamageGiven;

    public GameObject ProjectilePrefab;
    public GameObject ProjectileBlastPrefab;
    public Transform ProjectileSpawnLocation;
    public float ProjectileSpeed;
    public float ProjectileTime;
    public int ProjectileTargetHitCount;

    float _elapsedTimeSinceFiring;
    int _fires;

	void Update () 
    {
        // Once the shot limit is reached the turret does nothing more, even before destruction
        // finishes.
        if(!IsAlive() || !Placed || _fires >= MAX_FIRES) return;

        // The cooldown keeps counting with no target, so after a quiet spell the turret can fire
        // as soon as it is aimed.
        _elapsedTimeSinceFiring += Time.deltaTime;
        
        Collider[] nearby = Physics.OverlapSphere(transform.position, AwarenessRadius, LayerMask.GetMask("Collision_Zombien"));
        Collider closest = null;
        float closestDist = 0;
        foreach(Collider c in nearby)
        {
            ZombienBase z = c.gameObject.GetComponent<ZombienBase>();
            if(z)
            {
                bool isNewClosest = (closest == null);
                // Distance runs to the nearest point of the zombie's collider bounds, not to its
                // centre, so a larger zombie can win over a nearer small one.
                Vector3 closestPoint = c.ClosestPointOnBounds(transform.position);
                float dist = Vector3.Distance(closestPoint, transform.position);
                if(!isNewClosest && dist < closestDist) isNewClosest = true;

                if(isNewClosest)
                {
                    closest = c;
                    closestDist = dist;
                }
            }
        }
        
        if(closest)
        {
            // The aim runs from the defense's own position, not the turret pivot, to the target's
            // origin.
            Vector3 direction = (closest.gameObject.transform.position - this.transform.position).normalized;
            
            Quaternion currentRotation = Turret.transform.rotation;
            Quaternion newRotation = Quaternion.LookRotation(direction);
            // The fraction moved per frame is RotationSmoothing × deltaTime: 5 × 0.02 turns the
            // turret 10% of the remaining angle.
            Turret.transform.rotation = Quaternion.Slerp(currentRotation, newRotation, RotationSmoothing * Time.deltaTime);

            // The angle checked is the one before this frame's turn.
            if(_elapsedTimeSinceFiring >= FireRate && Quaternion.Angle(currentRotation, newRotation) < FiringTolerance)
            {
                // Fire
                _elapsedTimeSinceFiring = 0;
                Projectile p = ObjMgr.Instance.Instantiate<Projectile>(ProjectilePrefab, null, ProjectileSpawnLocation.position);
    		    // Credits the hit to the item's owner.
    		    p.src = Owner;
    		    p.Fire(direction, closest.gameObject.GetInterface<IAttackable>(), ProjectileSpeed, ProjectileTime, DamageGiven, false, ProjectileTargetHitCount);
                _fires++;
                
                SoundManager.PlaySFX("Weapon_Shotgun_01");
                if(ProjectileBlastPrefab)
                {
                    ProjectileBlastPrefab.Instantiate(ProjectileSpawnLocation.position, ProjectileSpawnLocation.rotation, true);
                }

                if(_fires >= MAX_FIRES)
                {
                    // Destroy does not go through Damage, so ItemDied never fires here; calling
                    // OnWillDie directly plays the demolish sound and resets the grid cells.
                    OnWillDie(this);
                    Destroy();
                }
            }
        }
	}
}
