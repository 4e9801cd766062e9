/// <summary>
/// Resource kinds numbered 0 to 12 by order; UNKNOWN is zero.
/// </summary>
public enum ResourceType
{
	UNKNOWN,
	ScrapMetal,
	Battery,
	Wood,
	Spring,
	Rope,
	Gasoline,
	Brick,
	Chemical,
	Beer,
	Whiskey,
	Pizza,
	FirstAidKit
}
