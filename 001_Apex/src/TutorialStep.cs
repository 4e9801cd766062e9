/*
 * Tutorial step mapped from JSON. Description returns the steam_description text, or description
 * when that is null. Required defaults to true.
 */
using JsonFx.Json;

public class TutorialStep
{
	[JsonName("description")]
	protected string _mobileDescription;
	[JsonName("steam_description")]
	protected string _standaloneDescription;

	public TutorialStep()
	{
		Required = true;
	}

	public string Id { get; set; }
	public string Title { get; set; }
	[JsonIgnore]
	public string Description { get { return _standaloneDescription ?? _mobileDescription; } }
	public bool Required { get; protected set; }
}
