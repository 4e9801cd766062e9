/// <summary>
/// Holds the ordered and unordered tutorial step lists; both start as empty arrays.
/// </summary>
public class TutorialSettings
{
	public TutorialSettings()
	{
		OrderedSteps = new TutorialStep[0];
		UnorderedSteps = new TutorialStep[0];
	}

	public TutorialStep[] OrderedSteps { get; protected set; }
	public TutorialStep[] UnorderedSteps { get; protected set; }
}
