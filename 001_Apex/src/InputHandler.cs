/*
 * Turns touch gestures into hero selection, orders, camera moves and resource collection. Awake
 * installs a global filter that drops touches while a tutorial is showing or over HUD or dialog
 * layers. Touches over the crafting radial menu still get through and go to the menu. A tap is
 * tried in order as an interactable, then as a selection or attack target, then as a move order
 * for the selected hero or the whole party. Selection state is one active hero plus an AllSelected
 * mode; the SelectedHero getter hides the active hero while all are selected and drops it once it
 * dies. Holding a finger on the level starts a coroutine that collects nearby resources one at a
 * time until the finger lifts.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Extensions;
  
public class InputHandler : MonoSingleton<InputHandler> 
{
    public GameCameraController GameCamera;
    public Camera                      HudCamera;

    public static                      event Action< HeroBase > HeroSelected;

    protected                          HeroBase _activeHero;
    public bool AllSelected { get; protected set; }

    private CraftingMenu _radialMenu;

    private bool _holdingPress;

    /// <summary>
    /// Shared queue for the resource-collecting coroutine; each new press replaces it.
    /// </summary>
    List<Resource> _resources = new List<Resource>();

    bool _active = true;
    public bool Active { get { return _active; } set { _active = value; } }

    void Awake()
    {
        if ( !GameCamera )
        {
            throw new UnityException( "InputHandler doesn't have a GameCamera reference!" );
        }
        if ( !HudCamera )
        {
            throw new UnityException( "InputHandler doesn't have a HudCamera reference!" );
        }

        FingerGestures.GlobalTouchFilter = ShouldProcessFingerGestures;
    }

    bool ShouldProcessFingerGestures( int fingerIndex, Vector2 position )
    {
        if (TutorialRig.Instance.ShowingTutorial) return false;

		Ray ray = HudCamera.ScreenPointToRay( position );
		// The ray uses the HUD camera, because UI and dialog colliders are rendered by that
		// camera, not the game camera.
		bool overHud = Physics.Raycast( ray, float.PositiveInfinity, LayerMask.GetMask( new string[]{ "UI", "Dialogs" } ) );

        if ( overHud )
        {
            // Touches over the radial menu count as not over the HUD, so the menu can receive
            // drags.
            overHud = !OverRadialMenu( position );
        }

		return !overHud;
    }

    bool OverRadialMenu( Vector2 position )
    {
        if ( !_radialMenu )
        {
            // The menu is found lazily and cached; without one, nothing counts as over the menu.
            _radialMenu = FindObjectOfType< CraftingMenu >();
        }
        if ( !_radialMenu )
            return false;

        return _radialMenu.ScreenPositionInsideRadialMenu( position );
    }

    public HeroBase SelectedHero
    {
        get { 
            if ( AllSelected )
                return null;
            // A dead active hero is cleared on read, so callers get null instead of a dead hero.
            if ( _activeHero && !_activeHero.IsAlive() )
                _activeHero = null;

            return _activeHero; 
        }
    }

    public void SelectHero( Constants.Heroes heroType, bool snapTo = false )
    {
        foreach ( var hero in HeroManager.Instance.ActiveParty )
        {
            if ( hero.HeroType == heroType )
            {
                SelectHero( hero, snapTo );
                return;
            }
        }
    }

    public void SelectAllHeroes()
    {
        AllSelected = true;

        foreach( var hero in HeroManager.Instance.ActiveParty )
        {
            hero.OnSelected();
        }
    }

    public void DeselectAll()
    {
        if ( AllSelected )
        {
            AllSelected = false;
            foreach( var hero in HeroManager.Instance.ActiveParty )
            {
                hero.OnDeselected();
            }
            if ( SelectedHero )
            {
                SelectedHero.OnSelected();
                if ( HeroSelected != null )
                {
                    HeroSelected( _activeHero );
                }
            }
        }
    }

    public void SelectHero( HeroBase hero, bool snapTo = false )
    {
        // Heroes outside the party are ignored, which also blocks selecting a hero that died.
        if ( !HeroManager.Instance.InParty( hero.HeroType ) )
            return;

        if ( AllSelected )
        {
            DeselectAll();
        }
        if ( SelectedHero != null )
            SelectedHero.OnDeselected();

        _activeHero = hero;
        _activeHero.OnSelected();

        if ( snapTo )
        {
            GameCamera.SnapToHero( SelectedHero );
        }

        if ( HeroSelected != null )
        {
            HeroSelected(_activeHero);
        }
    }

    void OnTap( TapGesture gesture )
    {
        if ( !Active || OverRadialMenu( gesture.Position ) )
        return;

        bool handledGesture = false;
        bool handledSelection = false;

        // In all-select mode, taps don't trigger interactables. They go straight to selection or
        // orders.
        handledGesture = AllSelected ? false : ItemInteractedWithForTap( gesture );

        if ( !handledGesture )
        {
            handledSelection = CheckForNewSelection( gesture );            
        }

        if ( !handledGesture && !handledSelection )
        {
            if ( SelectedHero != null || AllSelected )
            {
                GiveOrderForTap( gesture );
            }
        }
    }

    bool CheckForNewSelection( TapGesture gesture )
    {
        Ray ray = GameCamera.GameCamera.ScreenPointToRay( gesture.Position );
        RaycastHit hit;
        if ( Physics.Raycast( ray, out hit, float.PositiveInfinity, LayerMask.GetMask( new string[]{ "Input_Targetable" } ) ) )
        {
            Transform selected = hit.transform;
            if ( selected )
            {
                var hero = selected.gameObject.GetComponent< HeroBase >();

                // Tapping the hero that is already selected falls through to the zombie check. If
                // nothing is handled, the tap becomes a move order.
                if ( hero && hero != SelectedHero && HeroManager.Instance.InParty( hero ) )
                {
                    SelectHero( hero );
                    return true;
                }
                else
                {
                    var zomb = selected.gameObject.GetComponent< ZombienBase >();
                    if ( zomb )
                    {
                        if ( AllSelected )
                        {
                            // In all-select mode, every party member is ordered to attack the
                            // tapped zombie.
                            foreach ( var h in HeroManager.Instance.ActiveParty )
                            {
                                h.Order_Attack( zomb );
                            }
                            return true;
                        }
                        else if ( SelectedHero != null )
                        {
                            SelectedHero.Order_Attack( zomb );
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    bool ItemInteractedWithForTap( TapGesture gesture )
    {
        bool handled = false;

        Ray ray = GameCamera.GameCamera.ScreenPointToRay( gesture.Position );
        RaycastHit[] hits = Physics.RaycastAll( ray, float.PositiveInfinity );
        foreach ( var hit in hits )
        {
            var interactable = hit.transform.gameObject.GetInterface< IInteractable >();
            if ( interactable != null )
            {
                // The first interactable that reports the tap handled stops the search. Hits come
                // in the order RaycastAll returns them.
                if ( interactable.OnTap( gesture ) )
                {
                    handled = true;
                    break;
                }
            }
        }

        return handled;
    }

    bool GiveOrderForTap( TapGesture gesture )
    {
        if ( SelectedHero == null && !AllSelected )
            return false;

        bool handled = false;

        Ray ray = GameCamera.GameCamera.ScreenPointToRay( gesture.Position );
        RaycastHit hit;
        if ( Physics.Raycast( ray, out hit, float.PositiveInfinity, LayerMask.GetMask( new string[]{ "Collision_Level" } ) ) )
        {
            if ( AllSelected )
            {
                // Spreads the party on a circle of radius 2 around the tapped point, 2π/4.5 (about
                // 1.4 radians) apart. Three heroes land at 0, 1.4 and 2.8 radians, so they don't
                // share one target spot.
                var angle = Mathf.PI * 2 / 4.5f;
                float p   = 0;
                var radius = 2f;
                foreach ( var h in HeroManager.Instance.ActiveParty )
                {
                    var x = hit.point.x + Mathf.Cos( p ) * radius;
                    var z = hit.point.z + Mathf.Sin( p ) * radius;
                    h.Order_Move( new Vector3( x, hit.point.y, z ) );
                    p += angle;
                }
                handled = true;
            }
            else if ( SelectedHero != null )
            {
                
                SelectedHero.Order_Move( hit.point );
                handled = true;
            }
        }

        return handled;
    }

    void OnLongPress( LongPressGesture gesture )
    {
        if ( !Active )
            return;
    }

    void OnDrag( DragGesture gesture )
    {
        if ( !Active )
            return;

        // Uses the drag's start position, so a drag that begins on the menu stays with the menu
        // even after leaving it.
        if ( OverRadialMenu( gesture.StartPosition ) )
        {
            _radialMenu.OnDrag( gesture );
        }
        else
        {
            GameCamera.OnDrag( gesture );
        }
    }

    void OnPinch( PinchGesture gesture )
    {
        if ( !Active )
            return;

        GameCamera.OnPinch( gesture );
    }
    
    void OnDoubleDrag( DragGesture gesture )
    {
        if ( !Active )
            return;

        GameCamera.OnDoubleDrag( gesture );
    }

    void OnFingerDown( FingerDownEvent fingerEvent )
    {
        if ( !Active )
            return;

        GameCamera.OnFingerDown( fingerEvent );

        // While the tutorial's resources step should still show, holding does not collect
        // resources; the camera still gets the event.
        if ( GameController.Mode == GameController.GameMode.TUTORIAL && Tutorial.Instance.ShouldShow( "resources" ) )
            return;

        _holdingPress = true;

        StartCoroutine( AutoCollectResources( fingerEvent.Position ) );
    }

    void OnFingerUp( FingerUpEvent fingerEvent )
    {
        _holdingPress = false;
    }

    IEnumerator AutoCollectResources( Vector2 screenPosition )
    {
        Ray ray = GameCamera.GameCamera.ScreenPointToRay( screenPosition );
        RaycastHit hit;
        Vector3 worldPos;
        if ( Physics.Raycast( ray, out hit, float.PositiveInfinity, LayerMask.GetMask( new string[]{ "Collision_Level" } ) ) )
        {
            worldPos = hit.point;
        }
        else
        {
            // A press that misses the level clears the hold flag so nothing is collected.
            _holdingPress = false;
            yield break;
        }

        _resources = new List<Resource>();
        // Gathers every resource within 10 units of the touch point, except health resources.
        Collider[] items = Physics.OverlapSphere( worldPos, 10f, LayerMask.GetMask( new string[] { "Collision_Item" } ) );
        foreach ( var item in items )
        {
            var resource = item.gameObject.GetComponent<Resource>();
            if ( resource && !( resource is HealthResource ) )
            {
                _resources.Add( resource );
            }
        }

        while ( _resources.Count > 0 && _holdingPress == true )
        {
            // Collects one resource every 0.1 seconds of scaled time. Lifting the finger stops the
            // loop at the next check.
            yield return new WaitForSeconds( 0.1f );

            if ( !_holdingPress || _resources.Count == 0 )
                break;

            // Resources destroyed while queued are skipped but still removed.
            if ( _resources[ 0 ] != null )
                _resources[ 0 ].AutoCollect( worldPos );
            _resources.RemoveAt( 0 );            
        }
        _resources = new List<Resource>();
    }
}
