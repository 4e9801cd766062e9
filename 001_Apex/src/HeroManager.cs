/*
 * Owns the heroes of a session, which GameController.Start sets up. Init takes the allowed hero
 * models and shuffles them with GameRnd. CreateHero instantiates at most one hero per type, and
 * AddToParty puts living heroes in the party, up to the size limit. Four lists track state by
 * hero: live party objects, party types, dead types and spawned types. Once a type is spawned or
 * dead it cannot be spawned or joined again. OnHeroDied is attached to every created hero's stats.
 * It removes the hero from the party, then raises PlayerDied or PartyMemberDied, which
 * GameController and InputHandler react to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroManager : MonoSingleton<HeroManager> 
{
    public event Action PlayerDied;
    public event Action<Constants.Heroes> PartyMemberDied;
    public event Action<HeroBase> PartyMemberAdded;

    private List<HeroBase>                  _activeParty;
    private List<Constants.Heroes>          _partyMembers;
    /// <summary>
    /// Types that have died; AddToParty refuses these, so a dead hero can't rejoin.
    /// </summary>
    private List<Constants.Heroes>          _dead;
    /// <summary>
    /// Types already instantiated; CreateHero refuses a second hero of the same type.
    /// </summary>
    private List<Constants.Heroes>          _spawned;

    private Hero[]                          _models;

    void Awake()
    {
        _activeParty  = new List<HeroBase>();
        _partyMembers = new List<Constants.Heroes>();
        _dead         = new List<Constants.Heroes>();
        _spawned      = new List<Constants.Heroes>();
        _models       = new Hero[0];
    }

    public void Init( Hero[] heroes )
    {
        _models = heroes;

        var n = _models.Length;
        // Swaps from the last slot down, each time with a slot at or below it chosen by GameRnd.
        // The roster order then follows the session's seed, and SpawnRandomHero can simply take
        // the first unspawned model.
        while ( n > 1 )
        {
            n--;
            var k        = GameRnd.InRange( 0, n + 1 );
            var value    = _models[k];
            _models[k]   = _models[n];
            _models[n]   = value;
        }
    }

    public void Cleanup()
    {
        // This should be taken care of prior to room manager clean up.  But, if a game over happens in the middle of unlocking a room, for example, it will
        // fail.

        foreach ( var hero in _activeParty )
        {
            if ( !hero )
                continue;

            hero.Stats.EntityDied -= OnHeroDied;
            // Only party heroes are unsubscribed and destroyed; spawned heroes outside the party
            // are not touched here.
            Destroy( hero.gameObject );
        }
    }

    public HeroBase[] ActiveParty
    {
        get { return _activeParty.ToArray(); }
    }

    public Constants.Heroes[] PartyMembers
    {
        get { return _partyMembers.ToArray(); }
    }

    public bool IsPartyFull
    {
        get { return ( _partyMembers.Count >= Constants.MAX_PARTY_SIZE ); }
    }

    public bool InParty( HeroBase hero ) 
    {
        return InParty( hero.HeroType );
    }

    public bool InParty( Constants.Heroes heroType )
    {
        return _partyMembers.Contains( heroType );
    }

    public int NumHerosAvailable
    {
        // Clamped at 0, because a spawned type may be outside the current roster.
        get { return Mathf.Max( _models.Length - _spawned.Count, 0 ); }
    }

    public HeroBase GetPlayerHero()
    {
        return _activeParty.FirstOrDefault(x => x.IsPlayer);
    }

    public HeroBase GetRandomHero( bool includePlayer = true )
    {
        if ( _activeParty.Count > 0 )
        {
            var heroes = _activeParty.GetRange( 0, _activeParty.Count );
            if ( !includePlayer )
            {
                heroes.RemoveAll( x => x.IsPlayer );
            }

            if ( heroes.Count > 0 )
            {
                // Uses System.Random, not GameRnd, so this pick doesn't follow the session seed.
                return heroes[new System.Random().Next( 0, heroes.Count )];
            }
        }

        return null;
    }

    public bool SpawnRandomHero( out HeroBase hero, Vector3 position )
    {
        if ( 0 == NumHerosAvailable )
        {
            Debug.LogWarning( "Trying to spawn a hero after all heroes have been exhausted. Be sure to check HeroManager.Instance.NumHeroesAvailable before attempting to spawn a hero!" );
            hero = null;
            return false;
        }

        var heroes = _models.Where( x => !_spawned.Contains( x.Type ) ).ToList();

        // Once a player hero is assigned, the PLAYER model is excluded so it can't spawn a second
        // time.
        if ( HeroBase.IsPlayerAssigned )
        {
            heroes = heroes.Where( x => x.Type != Constants.Heroes.PLAYER ).ToList();
        }

        Hero modelToSpawn = null;

        if ( heroes.Count > 0 )
        {
            // Takes the first remaining model. Because Init shuffled the models, this is the
            // random part.
            modelToSpawn = heroes[0];
        }

        if ( modelToSpawn != null )
        {
            hero = CreateHero( modelToSpawn.Type );
            hero.transform.position = position;

            return true;
        }

        hero = null;
        return false;
    }

    public bool SpawnRandomHero( out HeroBase hero )
    {
        return SpawnRandomHero( out hero, Vector3.zero );
    }

    public HeroBase AddToParty( Constants.Heroes heroType )
    {
        if ( _spawned.Contains( heroType ) )
        {
            // An already spawned type isn't created again; the existing scene object of that type
            // is found and reused.
            var heroes = FindObjectsOfType<HeroBase>();
            var hero   = heroes.FirstOrDefault( x => x.HeroType == heroType );
            if ( hero != null )
            {
                return AddToParty( hero );
            }
        }
        else
        {
            var hero = CreateHero( heroType );
            return AddToParty( hero );
        }

        // Returns null if the type's hero no longer exists in the scene.
        return null;
    }

    public HeroBase AddToParty( HeroBase hero )
    {
        if ( hero == null || IsPartyFull )
            return null;

        // Dead or already-present types are skipped without error, but the hero is still returned,
        // so a non-null result does not prove the hero joined.
        if ( !_dead.Contains( hero.HeroType ) && !_partyMembers.Contains( hero.HeroType ) )
        {
            hero.SelectionRing.SetType( SelectionRing.Type.HERO_UNSELECTED );

            _activeParty.Add( hero );
            _partyMembers.Add( hero.HeroType );

            AchievementTracker.Record( "party_size", _partyMembers.Count );

            if ( PartyMemberAdded != null )
            {
                PartyMemberAdded( hero );
            }
        }

        return hero;
    }

    private HeroBase CreateHero( Constants.Heroes type )
    {
        if ( _spawned.Contains( type ) )
            return null;

        Hero hero = null;

        if ( type == Constants.Heroes.PLAYER )
        {
            if ( Account.Instance != null && !string.IsNullOrEmpty( Account.Instance.PublicData.HeroId ))
            {
                // For the player, the account's chosen hero id picks the model by id, whatever its
                // type.
                hero = _models.FirstOrDefault( x => x.Id == Account.Instance.PublicData.HeroId );
            }
            else
            {
                hero = _models.FirstOrDefault( x => x.Type == Constants.Heroes.PLAYER );
            }
        }
        else
        {
            hero = _models.FirstOrDefault( x => x.Type == type );
        }

        if ( hero == null ) 
            return null;

        // Create the hero and add it to the list
        var heroObj = ObjMgr.Instance.InstantiateFromResources<HeroBase>( "Prefabs/Heroes/" + hero.Prefab );
        heroObj.transform.parent = null;

        heroObj.Stats.Init( hero );
        heroObj.Stats.EntityDied += OnHeroDied;

        // Supportive heroes follow the player hero. This is null if no party member is marked as
        // the player yet.
        if ( heroObj.Stats.CombatStyle == CombatStyle.Supportive )
        {
            var brain = heroObj.GetComponent<Brain>();
            brain.SupportEntity = GetPlayerHero();
        }

        _spawned.Add( hero.Type );

        return heroObj;
    }

    private void OnHeroDied( Stats stats, Entity[] killers, Item sourceWeapon )
    {
        var hero = stats.GetComponent<HeroBase>();
        if ( !hero )
            return;

        if ( _activeParty.Contains( hero ) )
        {
            _activeParty.Remove( hero );
            _partyMembers.Remove( hero.HeroType );
        }

        // Every death is recorded, even for heroes outside the party.
        _dead.Add( hero.HeroType );

        if ( hero.IsPlayer && PlayerDied != null )
        {
            PlayerDied();
        }
        else if ( !hero.IsPlayer )
        {
            Account.Instance.PublicData.Stats.Increment( "heroes_killed" );

            if ( PartyMemberDied != null )
            {
                PartyMemberDied( hero.HeroType );
            }
        }
    }
}
