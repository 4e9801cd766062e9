using System;
using UnityEngine;

/// <summary>
/// Sits on the character model beside its Animator and passes the animation's events on to the
/// character's components, such as the moment a melee swing lands.
/// </summary>
public class AnimationEventForwarder : MonoBehaviour
{
    public event Action DoAttackDamage;

    /// <summary>
    /// Animation event of the attack clips.
    /// </summary>
    private void AttackDamage()
    {
        if (DoAttackDamage != null)
        {
            DoAttackDamage();
        }
    }
}
