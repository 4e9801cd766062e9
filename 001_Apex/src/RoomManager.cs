using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;

/// <summary>
/// Picks which rooms can be unlocked this wave, what each one releases when opened, and what weapon
/// each dispenser holds.
/// </summary>
public class RoomManager : MonoSingleton<RoomManager>
{
	/// <summary>
	/// This value also caps how many rooms may be assigned a hero in ShouldSpawnHero.
	/// </summary>
	private const int ROOMS_UNAVAILABLE = 3; // The number of rooms to pull from the end of the room list and render as unavailable

	private const float CHANCE_FOR_ENEMIES = 0.25f;

	public event Action<Room> RoomUnlocked;

	private Room[] _rooms;
	private List<Room> _roomsThatSpawnHeroes;
	private List<Room> _roomsThatSpawnEnemies;

	void Awake ()
	{
		_rooms = FindObjectsOfType<Room>();
		_roomsThatSpawnHeroes = new List<Room>();
		_roomsThatSpawnEnemies = new List<Room>();
	}

	public void Init()
	{
		// Decide which rooms will be unlockable this initial wave
		Dictionary<Room, int> builder = new Dictionary<Room, int>();
		foreach (Room room in _rooms)
		{
			builder.Add(room, room.Weight);
		}
		WeightedSelectionTable<Room> roomsTable = new WeightedSelectionTable<Room>(builder);
		List<Room> unlockableRooms = new List<Room>();
		// With 10 rooms and 3 held back, at most 7 draws are made; a draw that finds nothing
		// leaves that slot empty, so fewer rooms may unlock.
		for (int i = 0; i < _rooms.Length - ROOMS_UNAVAILABLE; i++)
		{
			// Rooms with zero weight and rooms already picked are excluded, so no room is drawn
			// twice.
			Room room = roomsTable.Select(delegate(Room x) { return x.Weight > 0 && !unlockableRooms.Contains(x); });
			if (room)
			{
				unlockableRooms.Add(room);

				// Decide if the room has something special in it
				if (ShouldSpawnHero(room, i))
				{
					Debug.Log("Hero assigned to spawn in " + room.Name);
					_roomsThatSpawnHeroes.Add(room);
				}
				if (ShouldSpawnEnemies(room))
				{
					_roomsThatSpawnEnemies.Add(room);
				}
			}
		}

		// Only unlockable rooms subscribe to Unlocked; every other room is initialised as
		// unavailable.
		foreach (Room room in _rooms)
		{
			if (unlockableRooms.Contains(room))
			{
				room.Init(Constants.RoomType.Locked);
				room.Unlocked += OnRoomUnlocked;
			}
			else
			{
				room.Init(Constants.RoomType.Unavailable);
			}
		}

		// Randomly initialize each weapon dispenser
		List<WeaponSpec> weaponSpecs = DataCache.Find<WeaponSpec>().ToList();
		Dictionary<WeaponSpec, int> weaponBuilder = new Dictionary<WeaponSpec, int>();
		foreach (WeaponSpec spec in weaponSpecs)
		{
			// Weapons with zero or negative cost are left out of the dispenser pool.
			if (spec.Cost > 0)
			{
				weaponBuilder[spec] = spec.Weight;
			}
		}
		WeightedSelectionTable<WeaponSpec> weaponTable = new WeightedSelectionTable<WeaponSpec>(weaponBuilder);
		WeaponDispenser[] dispensers = FindObjectsOfType<WeaponDispenser>();
		foreach (WeaponDispenser dispenser in dispensers)
		{
			// Each dispenser draws only from weapons whose tier is at or below its own.
			dispenser.Init(weaponTable.Select( delegate(WeaponSpec x) { return x.Tier <= dispenser.Tier; } ));
		}
	}

	void OnRoomUnlocked(Room room)
	{
		// Spawn the hero, loot and/or enemies
		HeroBase hero;
		// A room marked for a hero releases nobody once the party is full or no hero could be
		// spawned.
		if (_roomsThatSpawnHeroes.Contains(room) && !MonoSingleton<HeroManager>.Instance.IsPartyFull
		    && MonoSingleton<HeroManager>.Instance.SpawnRandomHero(out hero, room.HeroSpawnPoint.position))
		{
			MonoSingleton<HeroManager>.Instance.AddToParty(hero);

			// Find the hero's banter component, if any, and play a 'casual introduction' line
			HeroVO vo = hero.GetComponent<HeroVO>();
			if (vo)
			{
				vo.PlayTrigger(HeroVO.Trigger.InitialEncounter_Casual);
			}

			if (MonoSingleton<Tutorial>.Instance.ShouldShow("hero", false))
			{
				TutorialStep step = MonoSingleton<Tutorial>.Instance.GetStep("hero");
				StartCoroutine(MonoSingleton<TutorialRig>.Instance.DisplayStepForWorldItem(step, hero.gameObject, false, 10f, 3f));
			}

			Account.Instance.PrivateData.RecordCharacterSeen(hero.Stats.Id);
			Account.Instance.PublicData.Stats.Increment("heroes_saved");
		}

		if (!string.IsNullOrEmpty(room.LootTable) && room.MaxLootDrops > 0)
		{
			// Min is clamped to Max so a room authored with min above max still drops a valid
			// range.
			Resource.GenerateDrop(room.LootTable, room.LootDropPosition.position, Mathf.Min(room.MinLootDrops, room.MaxLootDrops), room.MaxLootDrops);
		}

		if (_roomsThatSpawnEnemies.Contains(room))
		{
			StartCoroutine(StaggeredEnemySpawn(room));
		}

		Account.Instance.PublicData.Stats.Increment("rooms_opened");

		// Listeners are told only after heroes, loot, enemies and stats have been handled.
		if (RoomUnlocked != null)
		{
			RoomUnlocked(room);
		}
	}

	IEnumerator StaggeredEnemySpawn(Room room)
	{
		List<Zombien> zombiens = MonoSingleton<WaveManager>.Instance.GetZombiensToSpawn(MonoSingleton<WaveManager>.Instance.WaveRating);
		Transform[] spawnPoints = room.GetEnemySpawnLocations();
		// Stops at whichever runs out first, spawn points or zombiens, so extra zombiens are
		// dropped.
		for (int i = 0; i < spawnPoints.Length && i < zombiens.Count; ++i)
		{
			MonoSingleton<WaveManager>.Instance.SpawnZombien(zombiens[i], spawnPoints[i].position);

			// Allow between 5-10 frames to pass before continuing to spawn the next zombien
			// This will prevent the entire pack all from standing up at once (or at least
			// the same frame) if a boss type or spawner picks up a pack and holds it till
			// the player enters the room.
			int frames = new System.Random().Next(5, 10);
			while (frames > 0)
			{
				--frames;
				yield return null;
			}
		}
	}

	bool ShouldSpawnHero(Room room, int index)
	{
		if (AdminFlags.IsSet("fullParty")) { return false; }

		// Allow no more than the maximum number of heroes to spawn
		if (_roomsThatSpawnHeroes.Count >= ROOMS_UNAVAILABLE) { return false; }

		// Make sure that if we're not going to spawn a hero here, there are still
		// enough rooms left to spawn all of the remaining heroes
		bool shouldSpawn = GameRnd.InRange(0f, 0.99f) < room.ChanceForHeroToSpawn;
		if (shouldSpawn) { return true; }
		// Example: 10 rooms, 3 held back, index 5 leaves 2 rooms; with 1 hero already assigned,
		// heroesLeft is 2, so the hero is forced here.
		int roomsLeft = _rooms.Length - ROOMS_UNAVAILABLE - index;
		// The fixed 4 and the minus one count the hero this room would take.
		int heroesLeft = 4 - _roomsThatSpawnHeroes.Count - 1;
		return roomsLeft <= heroesLeft;
	}

	bool ShouldSpawnEnemies(Room room)
	{
		// Rooms without enemy spawn points never spawn enemies, whatever the roll.
		return room.GetEnemySpawnLocations().Length > 0 && GameRnd.InRange(0f, 1f) <= CHANCE_FOR_ENEMIES;
	}
}
