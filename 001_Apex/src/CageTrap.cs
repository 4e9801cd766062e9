/*
 * When the trap extends on a zombien, its pathing, steering and animation are stopped and its
 * brain gets a control override so it stays put; when the trap finishes, that entity is killed at
 * once.
 */
using UnityEngine;
using Behave.Runtime;
using Apex.Steering;

public class CageTrap : SpikeTrap {
    
    public Transform CageContainer;
    public GameObject CageBottom;

    protected override void TrapExtended(ZombienBase entity) {
        CageBottom.transform.parent = CageContainer;

        if (entity) {
            var pather = entity.GetComponent<Pather>();
            if (pather) {
                pather.Forget();
                pather.enabled = false;
            }

            var brain = entity.gameObject.GetComponent<Brain>();
            brain.ControlOverride = true;

            var anim = entity.gameObject.GetComponent<EntityAnimator>();
            anim.Speed = 0f;

            var steering = entity.gameObject.GetComponent<SteerableUnitComponent>();
            if (steering) {
                steering.enabled = false;
            }

            // Parenting under the cage container makes the held entity follow that container's
            // movement.
            entity.transform.parent = CageContainer;
        }
    }

    protected override void TrapFinished(ZombienBase entity) {
        if (entity) {
            entity.Stats.KillImmediate();
        }
    }
}
