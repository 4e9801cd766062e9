/*
 * Runs the wave loop. Init sets the first countdown and starts scanning for spawn points. Update
 * counts down while no zombiens are alive, or while a wave has outlasted TimeToDefeatWave, and
 * then SpawnWave advances the wave and cycle, picks models up to the curve's rating and spawns
 * them a few frames apart. Each spawned zombien's death goes to OnZombienKilled, which pays
 * rewards, drops it from the live list and raises WaveDefeated when that list empties. Spawn
 * points come from unlocked rooms, gated points, and a scan that keeps only children of
 * TeleportationPoints with a complete path to the starting point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Apex.PathFinding;
using Apex.Services;
using UnityEngine;
using Apex.Steering;

public class WaveManager : MonoSingleton<WaveManager> {

    /// <summary>
    /// A gated spawn point becomes usable in cycle 1 once the wave number reaches Wave, and in
    /// every later cycle from its first wave.
    /// </summary>
    [Serializable]
    public class WaveRestrictedTeleporationPoint {
        public Transform Location;
        public int Wave;
    }

    [Tooltip("Represents the difficulty rating of waves over the length of a cycle. Y value is read as the literal difficulty rating.")]
    public AnimationCurve DifficultyRatingCurve;
    public int NumberOfWavesPerCycle;

    public int SecondsUntilFirstWave;
    public int MinTimeBetweenWaves;
    public int MaxTimeBetweenWaves;

    public int TimeToDefeatWave = 120;  // If this many seconds elapses without all zombies in a wave being killed, the next wave is forcefully triggered
    public float WaveSpawnRadius = 5f;

    public Transform TeleportationPoints;   // Root object containing children which mark where zombies can spawn
    public WaveRestrictedTeleporationPoint[] GatedTeleporationPoints;   // A set of spawn points which will not be used in an initial cycle (i.e., they become available on cycle ~1.5 or beyond)

    public GameObject ZombienSpawnEffectPrefab;

    public event Action NewWave;
    public event Action WaveDefeated;

    public int Cycle { get { return _cycleCount; }}
    public int Wave { get { return _waveCount; }}
    /// <summary>
    /// Counts waves across cycles: with 5 waves per cycle, cycle 3 wave 2 gives (3 - 1) * 5 + 2 =
    /// 12.
    /// </summary>
    public int TotalWaves { get { return (_cycleCount - 1) * NumberOfWavesPerCycle + _waveCount; }}
    public int EnemiesRemaining { get { return _zombiens.Count; }}
    public float TimeToNextWave { get { return _timeToNextWave; }}
    public bool CountingDown { get { return _countingDown; } }
    public float WaveRating {
        get {
            // The wave's fraction of the cycle is stretched over the curve's time span. With the
            // last key at time 10 and 5 waves per cycle, wave 2 evaluates the curve at 0.4 * 10 =
            // 4, and the last wave evaluates it at the last key.
            float maxTime = DifficultyRatingCurve.keys[DifficultyRatingCurve.length - 1].time;
            float t = (float) this.Wave / (float) NumberOfWavesPerCycle;
            t *= maxTime;
            return DifficultyRatingCurve.Evaluate(t);
        }
    }

    protected float _timeToNextWave;

    private List<ZombienBase> _zombiens;
    private Transform _zombienContainer;

    private List<Transform> _teleportLocations;

    private int _waveCount;
    private int _cycleCount;

    private bool _paused;

    private float _waveElapsedTime;
    private bool _forceNextWave;
    private bool _countingDown;

    /// <summary>
    /// Starts above 10, so the first whole second seen under the 10-second mark differs from it and
    /// plays a tick.
    /// </summary>
    private int _lastCountdownDigit = 11;

    private Zombien[] _models;
    private Dictionary<Constants.Zombiens, int> _kills;
    private int _totalKills;

    private List<Transform> _teleportCandidates;
    private PathResult _pathResult;
    
    void Awake() {
        _zombiens = new List<ZombienBase>();
        _teleportLocations = new List<Transform>();
        _kills = new Dictionary<Constants.Zombiens, int>();
        _waveElapsedTime = 0f;
        _totalKills = 0;
    }

    public void Init(Zombien[] models) {
        // WaveRating reads the curve's last key, so a curve with no keys is rejected up front.
        if (DifficultyRatingCurve.length == 0) {
            throw new UnityException("Difficulty Rating Curve not defined on Wave Manager!");
        }

        _models = models;

        _zombienContainer = new GameObject("Zombiens").transform;
        _zombienContainer.parent = transform;
        _zombienContainer.localPosition = Vector3.zero;

        _timeToNextWave = SecondsUntilFirstWave;
        if (GameController.Mode == GameController.GameMode.TUTORIAL) {
            _timeToNextWave += 11f;
        }

        _zombiens = new List<ZombienBase>();
        _waveCount = 0;
        _cycleCount = 1;
        _teleportLocations = new List<Transform>();

        // Each unlocked room appends its teleport locations to the live list; Cleanup removes this
        // handler.
        RoomManager.Instance.RoomUnlocked += OnRoomUnlocked;

        StartCoroutine(ScanForTeleportationPoints());
    }

    public void Pause() {
      _paused = true;
    }

    public void Resume() {
      _paused = false;
    }

    public void Cleanup() {
        if (RoomManager.HasInstance) {
            RoomManager.Instance.RoomUnlocked -= OnRoomUnlocked;
        }

        Pause();

        // Death handlers are detached before each zombien is destroyed, and the Pause call above
        // stops Update from starting another wave.
        foreach (var zombien in _zombiens) {
            if (!zombien) continue;

            zombien.Stats.EntityDied -= OnZombienKilled;
            Destroy(zombien.gameObject);
        }
        _zombiens.Clear();
    }

    private void ResetWaveTimer() {
        _timeToNextWave = GameRnd.InRange(MinTimeBetweenWaves, MaxTimeBetweenWaves + 1);  
    }

    void Update() {

      // The countdown only runs when unpaused, with at least one spawn point, and with either no
      // zombiens alive or the current wave forced on; while a wave is being fought the timer holds
      // its value.
      _countingDown = (!_paused && (_zombiens.Count == 0 || _forceNextWave) && _teleportLocations.Count > 0);
      if (_countingDown) {
        _timeToNextWave -= Time.deltaTime;

        // Ticks once per whole second in the last ten. At 9.98 the cast gives 9 and a tick plays,
        // and nothing more plays until the cast reaches 8.
        if (_timeToNextWave <= 10f && (int) _timeToNextWave != _lastCountdownDigit) {
            SoundManagerProxy.PlaySFX("Wave_Countdown_Timer_Tick");
            _lastCountdownDigit = (int) _timeToNextWave;
        }

        // The next interval is drawn before spawning starts, so it is ready as soon as this wave
        // is cleared or forced.
        if (_timeToNextWave <= 0) {
          _countingDown = false;
          _waveElapsedTime = 0f;
          _forceNextWave = false;
          SoundManagerProxy.PlaySFX("Wave_Starting_Effect");
          ResetWaveTimer();
          StartCoroutine(SpawnWave());
        }
      } else if (!_forceNextWave && !_paused && _zombiens.Count > 0) {
        _waveElapsedTime += Time.deltaTime;
        if (_waveElapsedTime >= TimeToDefeatWave) {
          _forceNextWave = true;
          _waveElapsedTime = 0f;
        }
      }
    }

    private void OnRoomUnlocked(Room room) {
        _teleportLocations.AddRange(room.GetTeleportLocations());
    }

    private void OnZombienKilled(Stats stats, Entity[] killers, Item weapon) {
        if (_zombiens.Count > 0) {
            ZombienBase zombien = stats.GetComponent<ZombienBase>();
            if (!zombien) {
              Debug.LogWarning("WaveManager received death event from non-zombien");
              return;
            }

            var zStats = stats as ZombienStats;
            Player.LocalPlayer.EarnCash(zStats.Cash);

            // Null killers are dropped, so the XP loop, the trap count and the voice-line pick
            // below see only non-null killers.
            killers = killers.Where(x => x != null).ToArray();

            foreach (var entity in killers) {
              if (entity.Stats is HeroStats) {
                (entity.Stats as HeroStats).EarnXP(zStats.XP);
              }
            }

            // Achievement tracking
            if (weapon is Trap) {
              AchievementTracker.Record("trap_death_count", killers.Length);
            }

            if (zStats.Score > 0) {
              float scoreMultiplier = 1f;
              // Trap kills scale the score and round down: a score of 25 with a 1.5 multiplier
              // rewards 37.
              if (weapon != null && weapon is Trap) {
                scoreMultiplier = (weapon as Trap).TrapSpec.ScoreMultiplier;
              }
              Player.LocalPlayer.RewardScore(Mathf.FloorToInt(zStats.Score * scoreMultiplier));
            }

            Account.Instance.PublicData.Stats.Increment("zombiens_killed");
            Account.Instance.PublicData.Stats.Increment(zStats.Name + "_killed");

            _zombiens.Remove(zombien);

            HeroVO heroVO = null;
            if (killers != null && killers.Length > 0) {
              heroVO = killers[UnityEngine.Random.Range(0, killers.Length)].GetComponent<HeroVO>();
            }
            if (heroVO) {
              switch (zombien.ZombienType) {
              case Constants.Zombiens.GRUNT:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Grunt);
                break;
              case Constants.Zombiens.BRAIN:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Brain);
                break;
              case Constants.Zombiens.MILITIA:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Militia);
                break;
              case Constants.Zombiens.CARRIER:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Carrier);
                break;
              case Constants.Zombiens.KAMIKAZE:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Kamikazien);
                break;
              case Constants.Zombiens.BRUTE:
                heroVO.PlayTrigger(HeroVO.Trigger.Killed_Brute);
                break;
              }
            }

            // Kills are counted per type for this manager, and the running total is recorded under
            // the lowercased type name, so the third GRUNT kill records 3 for grunt_kills.
            if (!_kills.ContainsKey(zombien.ZombienType)) {
                _kills[zombien.ZombienType] = 0;
            }
            _kills[zombien.ZombienType] += 1;

            // Achievement tracking
            AchievementTracker.Record(zombien.ZombienType.ToString().ToLower() + "_kills", _kills[zombien.ZombienType]);

            // The first time a character id is killed on this account, it is recorded and
            // announced on the HUD.
            if (!Account.Instance.PrivateData.HasSeenCharacter(zStats.Id)) {
              Account.Instance.PrivateData.RecordCharacterSeen(zStats.Id);
              HUD.Instance.AnnounceNewEnemy(zStats.Id);
            }
            
            _totalKills++;
            // _totalKills is only zeroed in Awake, so this tutorial step is considered only on the
            // first kill of the manager's life.
            if (_totalKills == 1 && GameController.Mode == GameController.GameMode.TUTORIAL && MonoSingleton<Tutorial>.Instance.ShouldShow("score_and_money")) {
                var step = MonoSingleton<Tutorial>.Instance.GetStep("score_and_money");
                var screenPos = HUD.Instance.UICamera.WorldToScreenPoint(HUD.Instance.SelectedHero.TutorialAnchor.position);
                StartCoroutine(TutorialRig.Instance.DisplayStepForHudItem(step, HUD.Instance.SelectedHero.ScoreAndCashContainer, screenPos, TutorialBubble.Alignment.RIGHT, false));
            }
            
            // Removing the last live zombien ends the wave: a random hero plays its WaveComplete
            // trigger, TotalWaves is recorded and WaveDefeated is raised.
            if (_zombiens.Count == 0) {
                var hero = HeroManager.Instance.GetRandomHero();
                if (hero) {
                  var heroVO_Random = hero.GetComponent<HeroVO>();
                  if (heroVO_Random) {
                    heroVO_Random.PlayTrigger(HeroVO.Trigger.WaveComplete);
                  }
                }

                // Achievment tracking
                AchievementTracker.Record("waves_survived", TotalWaves);

                if (GameController.Mode == GameController.GameMode.TUTORIAL) {
                    StartCoroutine(ScoreAndCashTutorial());
                }
                
                if (WaveDefeated != null) {
                  WaveDefeated();
                }
            }
        }
    }

    /// <summary>
    /// Both steps are started rather than awaited, so they wait their turn in TutorialRig's queue.
    /// Passing false makes each one wait for any open dialog to close instead of closing it.
    /// </summary>
    IEnumerator ScoreAndCashTutorial() {
        yield return new WaitForSeconds(6f);

        if (MonoSingleton<Tutorial>.Instance.ShouldShow("weapon_dispenser")) {
            var step = MonoSingleton<Tutorial>.Instance.GetStep("weapon_dispenser");
            var target = GameController.Instance.TutorialDispenser;
            StartCoroutine(TutorialRig.Instance.DisplayStepForWorldItem(step, target, false));
            yield return new WaitForSeconds(1f);
        }

        if (MonoSingleton<Tutorial>.Instance.ShouldShow("doors")) {
            var step = MonoSingleton<Tutorial>.Instance.GetStep("doors");
            var target = GameController.Instance.TutorialDoor;
            StartCoroutine(TutorialRig.Instance.DisplayStepForWorldItem(step, target, false));
        }
    }

    IEnumerator SpawnWave() {
        _waveCount += 1;
        // Rolling past the last wave starts a new cycle and shortens the defeat timer by 15
        // seconds, down to a floor of 10: 120, 105, and so on to 15, then 10.
        if (_waveCount > NumberOfWavesPerCycle) {
            _waveCount = 1;
            _cycleCount += 1;
            TimeToDefeatWave = Mathf.Max(10, TimeToDefeatWave - 15);
        }

        List<Zombien> zombiensToSpawn = GetZombiensToSpawn(WaveRating);

        foreach (WaveRestrictedTeleporationPoint point in GatedTeleporationPoints) {
            if (Cycle > 1 || Wave >= point.Wave) {
                if (!_teleportLocations.Contains(point.Location)) {
                    _teleportLocations.Add(point.Location);
                }
            }
        }
        // This is the same list instance as _teleportLocations, and Update only starts a wave when
        // it holds at least one point, so it is non-empty when spawning begins.
        List<Transform> spawnPoints = _teleportLocations;

        yield return StartCoroutine(SpawnZombiens(zombiensToSpawn, spawnPoints));

        if (NewWave != null) {
            NewWave();
        }

        // Rescanning after each wave adds candidates whose path to the starting point now
        // completes; the scan skips points already listed.
        StartCoroutine(ScanForTeleportationPoints());

        var hero = HeroManager.Instance.GetRandomHero();
        if (hero) {
          var heroVO_Random = hero.GetComponent<HeroVO>();
          if (heroVO_Random) {
            heroVO_Random.PlayTrigger(HeroVO.Trigger.WaveIncoming);
          }
        }

        Debug.Log("Spawned a wave of " + _zombiens.Count + " Zombiens to " + spawnPoints.Count + " spawn point(s). Wave difficulty of " + WaveRating);
    }

    public List<Zombien> GetZombiensToSpawn(float rating) {
        // MinWave is compared with the wave within the current cycle, so in cycle 2, wave 1, a
        // model with MinCycle 1 and MinWave 3 is not a candidate.
        var candidates = _models.Where(x => x.MinCycle <= _cycleCount && x.MinWave <= _waveCount).ToList();
        if (candidates.Count == 0) {
            throw new UnityException("No zombiens are defined for use in cycle " + _cycleCount + ", wave " + _waveCount);
        }
        
        var ret = new List<Zombien>();
        float diff = 0f;
        // Models are drawn at random, repeats allowed, until their summed difficulty reaches the
        // rating, so the total can overshoot. With rating 5 and picks rated 2, 2 and 3, the wave
        // holds three zombiens worth 7; a rating of 0 or less gives an empty list.
        while (diff < rating) {
            int index = GameRnd.InRange(0, candidates.Count);
            var model = candidates[index];

            ret.Add(model);

            diff += model.DifficultyRating;
        }
        
        return ret;
    }

    public IEnumerator ScanForTeleportationPoints() {
        if (TeleportationPoints == null) {
            yield break;
        }

        _teleportCandidates = TeleportationPoints.GetComponentsInChildren<Transform>().ToList();
        // GetComponentsInChildren includes the root itself, so it is removed along with points
        // already in use.
        _teleportCandidates.RemoveAll(x => x == TeleportationPoints || _teleportLocations.Contains(x));

        // Check all potential teleportation points and record which ones are within the zombien-reachable area
        foreach (Transform teleportPoint in _teleportCandidates) {
            // Requests are issued one at a time: the loop yields each frame until the callback
            // sets _pathResult, then decides on that point.
            _pathResult = null;
            RequestPath(teleportPoint.position);
            while (_pathResult == null) {
                yield return null;
            }

            // Only points with a complete path to the starting point become spawn locations.
            if (_pathResult.status == PathingStatus.Complete) {
                _teleportLocations.Add(teleportPoint);
            }
        }

        yield break;
    }

    private void RequestPath(Vector3 spawnPoint) {
        var request = new CallbackPathRequest(1f, ConsumePathResult) {
          from = spawnPoint,
          to = GameController.Instance.StartingPoint.position,
          type = RequestType.IntelOnly,
        };
        GameServices.pathService.QueueRequest(request);
    }

    public void ConsumePathResult(PathResult result) {
        _pathResult = result;
    }

    public ZombienBase SpawnZombien(string name) {
        // An unknown name gives a null model and throws ArgumentNullException.
        return SpawnZombien(_models.FirstOrDefault(x => x.Name == name), Vector3.zero);
    }

    /// <summary>
    /// Spawns one zombien the way SpawnZombiens does, minus the random offset and effect. It joins
    /// _zombiens, so it counts toward the current wave.
    /// </summary>
    public ZombienBase SpawnZombien(Zombien model, Vector3 worldPos) {
        if (model == null) {
          throw new ArgumentNullException("model");
        }

        ZombienBase zombien = ObjMgr.InstantiateResource<ZombienBase>("Prefabs/Zombiens/" + model.Prefab);
        if (zombien == null) {
            Debug.LogWarning("Zombien prefab not found for [" + model.Prefab + "]!!");
            return null;
        }

        zombien.transform.parent = null;

        var stats = (ZombienStats) zombien.Stats;

        stats.Init(model);
        stats.EntityDied += OnZombienKilled;
        zombien.transform.position = worldPos;

        zombien.transform.parent = _zombienContainer;

        _zombiens.Add(zombien);
        return zombien;
    }

    IEnumerator SpawnZombiens(List<Zombien> toSpawn, List<Transform> spawnPoints) {

        for (int i = 0; i < toSpawn.Count; i++) {
            var model = toSpawn[i];

            ZombienBase zombien = ObjMgr.InstantiateResource<ZombienBase>("Prefabs/Zombiens/" + model.Prefab);
            if (zombien == null) {
                Debug.LogWarning("Zombien prefab not found for [" + model.Prefab + "]!!");
                continue;
            }

            zombien.transform.parent = null;

            var stats = (ZombienStats) zombien.Stats;

            stats.Init(model);
            stats.EntityDied += OnZombienKilled;
            // Each position is a random spawn point moved up to WaveSpawnRadius along X and Z
            // independently, so a radius of 5 scatters zombiens over a 10 by 10 square centered on
            // the point.
            zombien.transform.position = spawnPoints[GameRnd.InRange(0, spawnPoints.Count)].position;
            zombien.transform.DeltaX(UnityEngine.Random.Range(-1f, 1f) * WaveSpawnRadius);
            zombien.transform.DeltaZ(UnityEngine.Random.Range(-1f, 1f) * WaveSpawnRadius);

            zombien.transform.parent = _zombienContainer;

            if (Quality.IsAtLeast(Quality.GameQuality.MEDIUM)) {
                GameObject effect = ObjMgr.Instance.Instantiate(ZombienSpawnEffectPrefab, null, zombien.transform.position);
                effect.transform.rotation = Quaternion.Euler(270, 0, 0);
            }

            _zombiens.Add(zombien);
            // System.Random.Next excludes its upper bound, so the coroutine waits 5 to 9 frames
            // before the next spawn.
            int frames = new System.Random().Next(5, 10);
            while (frames > 0) {
                frames -= 1;
                yield return null;
            }
        }
    }
}
