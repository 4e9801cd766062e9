using System.Collections.Generic;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Xunit;

namespace Zombiens.Tests
{
    public class ClientSdkTests
    {
        // An account shaped as the game's: state in protected fields, an EncodedObject inside the
        // encrypted public data, and a table of an abstract type that needs its type hint.
        public abstract class Table { }
        public class IntTable : Table { protected Dictionary<string, int> _values = new Dictionary<string, int>(); public int this[string key] { get { return _values[key]; } set { _values[key] = value; } } }
        public class Stats { protected Dictionary<string, Table> _tables = new Dictionary<string, Table> { { "int", new IntTable() } }; public IntTable Ints { get { return (IntTable)_tables["int"]; } } }
        public class PrivateState { protected List<string> _seen = new List<string>(); public List<string> Seen { get { return _seen; } } }
        public class PublicState { protected EncodedObject<Stats> _stats = new EncodedObject<Stats>(); public PublicState() { _stats.Set(new Stats()); } public Stats Stats { get { return _stats.Get(); } } }
        public class Friend { }
        public class TestAccount : BaseAccount<PrivateState, PublicState, Friend> { }

        [Fact]
        public void SavedAccountReadsBackWithItsPrivateAndPublicState()
        {
            Crypto.Init("test key");
            var account = new TestAccount { AuthToken = "token" };
            account.PrivateData.Seen.Add("intro");
            account.PublicData.Stats.Ints["most_waves"] = 12;
            account.Providers.Add(new ProviderEntry<Friend> { Provider = ProviderType.RENREVEL, Uid = "uid" });

            var saved = Json.GetJsonString(account);
            Assert.DoesNotContain("most_waves", saved);
            var loaded = Json.GetObjectFromJson<TestAccount>(saved);

            Assert.Equal(account.Id, loaded.Id);
            Assert.Equal("token", loaded.AuthToken);
            Assert.Equal(ProviderType.RENREVEL, loaded.Providers[0].Provider);
            Assert.Equal(new[] { "intro" }, loaded.PrivateData.Seen);
            Assert.Equal(12, loaded.PublicData.Stats.Ints["most_waves"]);
        }
    }
}
