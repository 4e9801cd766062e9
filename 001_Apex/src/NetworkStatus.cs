/// <summary>
/// Network connection states, where UNKNOWN is the zero default value.
/// </summary>
public enum NetworkStatus
{
	UNKNOWN,
	OFFLINE,
	ONLINE
}
