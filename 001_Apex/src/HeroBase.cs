using System.Collections;
using UnityEngine;

/// <summary>
/// A hero of the party. Its Brain fights by itself; the player's orders (walk somewhere, attack an
/// enemy, open a door, buy a weapon, clear a barrier, pick up health) take over from the Brain
/// until they are carried out.
/// </summary>
public class HeroBase : Entity
{
    private static bool s_playerAssigned;

    private bool _isPlayer;
    private Brain _brain;
    private Pather _pather;
    private Equipper _equipper;
    private Coroutine _order;

    /// <summary>
    /// True once a hero of this session has been made the player's hero.
    /// </summary>
    public static bool IsPlayerAssigned
    {
        get { return s_playerAssigned; }
    }

    public static void ResetTrackedPlayer()
    {
        s_playerAssigned = false;
    }

    public bool IsPlayer
    {
        get { return _isPlayer; }
        set
        {
            _isPlayer = value;
            if (value)
            {
                s_playerAssigned = true;
            }
        }
    }

    public Constants.Heroes HeroType
    {
        get { return ((HeroStats) Stats).HeroType; }
    }

    protected override void Awake()
    {
        base.Awake();

        _brain = GetComponent<Brain>();
        _pather = GetComponent<Pather>();
        _equipper = GetComponent<Equipper>();
    }

    public void OnSelected()
    {
        SelectionRing.SetType(SelectionRing.Type.HERO_SELECTED);
    }

    public void OnDeselected()
    {
        SelectionRing.SetType(SelectionRing.Type.HERO_UNSELECTED);
    }

    public void Order_Move(Vector3 position)
    {
        StartOrder(WalkTo(position));
    }

    public void Order_Attack(ZombienBase zombien)
    {
        StopOrder();
        _brain.SetTarget(zombien);
    }

    public void Order_UnlockDoor(Door door)
    {
        StartOrder(UnlockDoor(door));
    }

    public void Order_BuyWeapon(WeaponDispenser dispenser)
    {
        StartOrder(BuyWeapon(dispenser));
    }

    public void Order_ClearBarrier(Defense defense)
    {
        StopOrder();
        _brain.SetTarget(defense);
    }

    public void Order_GetHealth(HealthResource health)
    {
        // HealthResource heals this hero when it walks into it.
        StartOrder(WalkTo(health.transform.position));
    }

    /// <summary>
    /// A new order replaces the one being carried out; the Brain waits until it is done.
    /// </summary>
    private void StartOrder(IEnumerator order)
    {
        StopOrder();
        _brain.SetTarget(null);
        _brain.ControlOverride = true;
        _order = StartCoroutine(RunOrder(order));
    }

    private IEnumerator RunOrder(IEnumerator order)
    {
        yield return order;
        _brain.ControlOverride = false;
    }

    private void StopOrder()
    {
        if (_order != null)
        {
            StopCoroutine(_order);
            _order = null;
        }
        _brain.ControlOverride = false;
    }

    private IEnumerator WalkTo(Vector3 position)
    {
        _pather.PathTo(position, true);
        while (_pather.IsPathing && IsAlive())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Walks to the near side of the door, pays for it and opens it.
    /// </summary>
    private IEnumerator UnlockDoor(Door door)
    {
        Vector3 front = door.transform.position + door.transform.forward * 2f;
        Vector3 back = door.transform.position - door.transform.forward * 2f;
        bool frontIsNearer = Vector3.Distance(transform.position, front) <= Vector3.Distance(transform.position, back);
        yield return WalkTo(frontIsNearer ? front : back);

        int cost = door.GetCost();
        if (!IsAlive() || !Pay(cost))
        {
            yield break;
        }
        door.Open();
    }

    /// <summary>
    /// Walks up to the dispenser, pays for its weapon and equips it.
    /// </summary>
    private IEnumerator BuyWeapon(WeaponDispenser dispenser)
    {
        yield return WalkTo(dispenser.ApproachPosition);

        if (!IsAlive() || !Pay(dispenser.Spec.Cost))
        {
            yield break;
        }
        _equipper.Equip(dispenser.Spec);
        Account.Instance.PublicData.Stats.Increment("weapons_purchased");
    }

    /// <summary>
    /// Spends the player's cash, or says it is not enough and spends nothing.
    /// </summary>
    private bool Pay(int cost)
    {
        if (Player.LocalPlayer.Cash < cost)
        {
            FloatingText.Instance.Display("hero_damage", "I need more cash!", transform.position + transform.up * 10f, false);
            return false;
        }
        Player.LocalPlayer.SpendCash(cost);
        return true;
    }
}
