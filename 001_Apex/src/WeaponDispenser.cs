using UnityEngine;
using System.Collections;

/// <summary>
/// Represents a source for weapons
/// </summary>
public class WeaponDispenser : BaseScript, IInteractable
{
    /// <summary>
    /// The tier that this weapon dispenser will allow purchases from
    /// </summary>
    public int Tier;

    /// <summary>
    /// The spec applied to this dispenser
    /// </summary>
    public WeaponSpec Spec { get; private set; }

    /// <summary>
    /// The position to send the hero that has the weapon picked
    /// </summary>
    public Vector3 ApproachPosition
    {
        // A point 4 units in front of the dispenser along its forward axis.
        get { return transform.position + transform.forward * 4; }
    }

    private GameObject _floater;

    /// <summary>
    /// Blocks repeated taps while an accessibility check is running; it is cleared in the callback.
    /// </summary>
    private bool _showing;

    /// <summary>
    /// Initializes the dispenser by attaching the projection of the
    /// current weapon and its aura to the dispenser mesh
    /// </summary>
    /// <param name="spec">The spec to use to load the mesh</param>
    public void Init(WeaponSpec spec)
    {
        if (spec == null)
        {
            // A dispenser with no spec removes itself instead of showing an empty display.
            Destroy(this.gameObject);
            return;
        }
        Spec = spec;

        // The projection is attached under the first child MeshRenderer, so the dispenser prefab
        // must have one.
        GameObject meshHolder = GetComponentInChildren<MeshRenderer>().gameObject;

        // The projection prefab is found by spec Id, so every dispensable weapon needs a matching
        // "projection_<Id>" prefab.
        GameObject projectionPrefab = 
            Resources.Load<GameObject>("Prefabs/Projections/projection_" + spec.Id);
        GameObject projection = projectionPrefab.Instantiate(true);
        projection.transform.parent = meshHolder.transform;
        projection.transform.localPosition = new Vector3(0,0.1f,0);
        projection.transform.localRotation = Quaternion.Euler(Vector3.zero);

        projectionPrefab = Resources.Load<GameObject>("Prefabs/Projections/effect_projection_aura");
        GameObject projectionAura = projectionPrefab.Instantiate(true);
        projectionAura.transform.parent = projection.transform;
        projectionAura.transform.localPosition = new Vector3(0, 0.1f, 0);
        projectionAura.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    public bool OnTap(TapGesture gesture)
    {
        // Tapping with no hero selected is still reported as handled, so the tap does not pass
        // through to other objects.
        if(InputHandler.Instance.SelectedHero == null)
            return true;

        if (_showing)
        {
            return true;
        }

        _showing = true;
        PathfindingUtils.Instance.CheckAccessibility(
            InputHandler.Instance.SelectedHero.transform.position, 
            ApproachPosition, 
            OnAccessibilityCalculated);
        return true;
    }

    /// <summary>
    /// Called after the pathfinding routine determines if the destination
    /// is accessible
    /// </summary>
    /// <param name="canPath">Whether the hero can get to the destination or not</param>
    private void OnAccessibilityCalculated(bool canPath)
    {
        /* if accessible, display the buy form
         * otherwise show a floating message above the dispenser */
        if (canPath)
        {
            StartCoroutine(ShowPurchaseDialog());
        } 
        else
        {
            FloatingText.Instance.Display("hero_damage", "I can't get to that!",
                transform.position + (transform.up * 10.0f));
        }

        // Cleared once the check completes, whatever its result.
        _showing = false;
    }

    private IEnumerator ShowPurchaseDialog()
    {
        // display the upgrade popup for the weapon spec that was tapped
        var tracker = DialogManager.Instance.Display<WeaponSpec, bool>(DialogManagerViews.WEAPON_DISPENSER_DIALOG, Spec);
        yield return tracker.Routine;

        if (tracker.Output)
        {
            // The selection is read again after the dialog closes, since the player may have
            // deselected the hero while it was open.
            if(InputHandler.Instance.SelectedHero)
                InputHandler.Instance.SelectedHero.Order_BuyWeapon(this);
        }
    }

}
