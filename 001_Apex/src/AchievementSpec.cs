/*
 * Describes one achievement as a data record looked up by key through DataCache; the providers
 * read Id, Incremental, Counter and Story from it when they report progress.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class AchievementSpec : DataObject, IdReferenceable {

	public static AchievementSpec GetSpec(string key) {
		return DataCache.Find<AchievementSpec>(key);
	}

	public string Id { get; set; }
	public string PlayId { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public string Icon { get; set; }
	public GameEventType EventType { get; set; }
	public bool Incremental { get; set; }
	public bool Hidden { get; set; }
	public bool Repeatable { get; set; }
	public string Parent { get; set; }
	public StatCounter.Scope Scope { get; set; }
	/// <summary>
	/// For incremental specs, SteamProvider writes the reported progress to the stat named here.
	/// </summary>
	public string Counter { get; set; }
	public int Value { get; set; }
	public int Goal { get; set; }
	public string Story { get; set; }
	// Custom data
	public Dictionary<string, string> Data { get; set; }

}
