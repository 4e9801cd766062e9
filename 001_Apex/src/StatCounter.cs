/*
 * Defines the scopes a stat counter can cover.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using JsonFx.Json;

public class StatCounter
{
	#region Enums
	public enum Scope { NONE, LIFE, GAME, MOVE };
	#endregion
}
