using ClientSDK.Renrevel;
using UnityEngine;

/// <summary>
/// Holds the character's weapon: it equips the starting weapon, puts a new weapon in the hand the
/// weapon attaches to and makes the character its owner. A weapon that wears out is dropped for the
/// starting weapon.
/// </summary>
public class Equipper : BaseScript
{
    /// <summary>
    /// The WeaponSpec id of the weapon the character starts with and falls back to.
    /// </summary>
    public string StartingWeapon;

    public Transform RightHand;
    public Transform LeftHand;

    public Weapon Weapon { get; private set; }

    void Start()
    {
        if (!Weapon && !string.IsNullOrEmpty(StartingWeapon))
        {
            Equip(DataCache.Find<WeaponSpec>(StartingWeapon));
        }
    }

    /// <summary>
    /// Makes a weapon of the spec and equips it.
    /// </summary>
    public Weapon Equip(WeaponSpec spec)
    {
        Weapon weapon = (Weapon) Item.Instantiate(spec, transform, transform.position);
        Equip(weapon);
        return weapon;
    }

    /// <summary>
    /// Replaces the weapon in hand; the old one is thrown away.
    /// </summary>
    public void Equip(Weapon weapon)
    {
        if (Weapon)
        {
            Weapon old = Weapon;
            old.ItemDied -= OnWeaponDied;
            old.Owner = null;
            old.Destroy();
        }

        Weapon = weapon;
        weapon.Pickup();

        Transform hand = weapon.WeaponAttachHand == WeaponAttachHand.Left ? LeftHand : RightHand;
        weapon.transform.parent = hand ? hand : transform;
        weapon.transform.localPosition = weapon.equipOffset;
        weapon.transform.localRotation = Quaternion.Euler(weapon.equipRotation);

        weapon.ItemDied += OnWeaponDied;
        weapon.Owner = GetComponent<Entity>();

        HeroAnimator animator = GetComponent<HeroAnimator>();
        if (animator)
        {
            animator.SetWeapon(weapon.AnimationSubState);
        }
    }

    private void OnWeaponDied(Item item)
    {
        // Dropping a worn-out weapon destroys it (Weapon.OnOwnerSet).
        item.ItemDied -= OnWeaponDied;
        item.Owner = null;
        Weapon = null;

        if (!string.IsNullOrEmpty(StartingWeapon))
        {
            Equip(DataCache.Find<WeaponSpec>(StartingWeapon));
        }
    }
}
