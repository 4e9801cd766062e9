// Stands in for ManagedSteam (the Steamworks wrapper: Steam, User, Stats, Friends, its exceptions and
// callback structures). Sign-in is not rebuilt: no Steam client is here, so Initialize throws
// SteamInitializeFailedException ("not available"). Only a test's own SignIn call signs a user in:
// Initialize then answers with that user, whose stats and achievements are kept in memory.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.Exceptions;

namespace ManagedSteam
{
    public class Steam
    {
        private static ulong? s_testSteamId;

        private Steam(ulong steamId)
        {
            User = new User(steamId);
            Stats = new Stats();
            Friends = new Friends();
        }

        public event Action<Exception> ExceptionThrown;

        public User User { get; private set; }

        public Stats Stats { get; private set; }

        public Friends Friends { get; private set; }

        /// <summary>For tests: the next Initialize answers with this user; null signs out.</summary>
        public static void SignIn(ulong? steamId)
        {
            s_testSteamId = steamId;
        }

        /// <summary>False: the game was not started by a Steam client that would restart it.</summary>
        public static bool RestartAppIfNecessary(uint appId)
        {
            return false;
        }

        public static Steam Initialize()
        {
            if (!s_testSteamId.HasValue)
            {
                throw new SteamInitializeFailedException("Steam is not available");
            }
            return new Steam(s_testSteamId.Value);
        }
    }

    public struct SteamID
    {
        public SteamID(ulong value)
        {
            AsUInt64 = value;
        }

        public ulong AsUInt64 { get; private set; }
    }

    public class User
    {
        private readonly SteamID _id;

        internal User(ulong steamId)
        {
            _id = new SteamID(steamId);
        }

        public SteamID GetSteamID()
        {
            return _id;
        }
    }

    public struct StatsGetStatIntResult
    {
        public bool Result;
        public int IntValue;
    }

    public class Stats
    {
        private readonly Dictionary<string, int> _stats = new Dictionary<string, int>();
        private readonly HashSet<string> _achievements = new HashSet<string>();

        public StatsGetStatIntResult GetStatInt(string name)
        {
            int value;
            bool found = _stats.TryGetValue(name, out value);
            return new StatsGetStatIntResult { Result = found, IntValue = value };
        }

        public void SetStat(string name, int value)
        {
            _stats[name] = value;
        }

        public void SetAchievement(string name)
        {
            _achievements.Add(name);
        }

        /// <summary>Kept in memory: nothing to send.</summary>
        public void StoreStats()
        {
        }
    }

    public class Friends
    {
        public event Action<GameOverlayActivated> GameOverlayActivated;
    }
}

namespace ManagedSteam.CallbackStructures
{
    public struct GameOverlayActivated
    {
        public bool Active;
    }
}

namespace ManagedSteam.Exceptions
{
    public class AlreadyLoadedException : Exception
    {
        public AlreadyLoadedException(string message) : base(message) { }
    }

    public class SteamInitializeFailedException : Exception
    {
        public SteamInitializeFailedException(string message) : base(message) { }
    }

    public class SteamInterfaceInitializeFailedException : Exception
    {
        public SteamInterfaceInitializeFailedException(string message) : base(message) { }
    }
}
