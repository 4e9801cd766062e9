/*
 * Tracks which tutorial steps exist and decides whether one should be shown. Init merges the
 * ordered and unordered step lists from StaticData. Each ordered step is chained to the step
 * before it as its parent. ShouldShow and CheckForCompletion read the account's record of seen
 * steps. MarkStepAsSeen writes to that record and saves it. Init must run before Refresh has any
 * effect, and before the parent chain can gate any step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Tutorial : MonoSingleton<Tutorial>
{
	Dictionary<string, TutorialStep> _steps;
	/// <summary>
	/// Maps a step id to the id of the previous ordered step. With ordered steps A, B, C this holds
	/// B→A and C→B. Unordered steps and the first ordered step have no entry.
	/// </summary>
	Dictionary<string, string> _stepParents;
	List<string> _seenThisSession;

	bool _initialized;

	public bool SeenThisSession(string stepId)
	{
		return _seenThisSession.Contains(stepId);
	}

	public bool HasSeenTutorial { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		_steps = new Dictionary<string, TutorialStep>();
		_stepParents = new Dictionary<string, string>();
		_seenThisSession = new List<string>();

		HasSeenTutorial = false;
		_initialized = false;
	}

	public void Init()
	{
		if (_initialized) { return; }

		TutorialStep[] steps = StaticData.TutorialSettings.OrderedSteps;
		// A later step with the same id overwrites the earlier one, including an id reused from
		// the ordered list.
		for (int i = 0; i < steps.Length; ++i)
		{
			_steps[steps[i].Id] = steps[i];
			if (i > 0)
			{
				_stepParents[steps[i].Id] = steps[i - 1].Id;
			}
		}

		steps = StaticData.TutorialSettings.UnorderedSteps;
		foreach (TutorialStep step in steps)
		{
			_steps[step.Id] = step;
		}

		HasSeenTutorial = CheckForCompletion();

		_initialized = true;
	}

	public bool ShouldShow(string tutorialStepId, bool sessionSpecific = false)
	{
		// Protect against scenes played directly from the editor
		if (Account.Instance == null) { return false; }

		// If the local player has already seen the entire tutorial, skip
		if (HasSeenTutorial) { return false; }

		// An unseen step is only shown once the step before it has been seen
		bool showStep = !Account.Instance.PrivateData.HasSeenTutorialStep(tutorialStepId);
		if (showStep)
		{
			if (_stepParents.ContainsKey(tutorialStepId) && !string.IsNullOrEmpty(_stepParents[tutorialStepId]))
			{
				showStep = Account.Instance.PrivateData.HasSeenTutorialStep(_stepParents[tutorialStepId]);
			}
		}
		// If session specific, simply don't show the same step twice in a session
		else if (sessionSpecific)
		{
			// This branch is reached only for steps the account has already seen. Such a step is
			// shown again if it has not been marked during this session.
			showStep = !_seenThisSession.Contains(tutorialStepId);
		}

		return showStep;
	}

	public TutorialStep GetStep(string tutorialStepId)
	{
		TutorialStep step;
		// An unknown id leaves step at its default, so the method returns null.
		_steps.TryGetValue(tutorialStepId, out step);
		return step;
	}

	public void MarkStepAsSeen(string tutorialStepId)
	{
		// Repeated calls add duplicate entries to the list. This does not change the result of
		// SeenThisSession.
		_seenThisSession.Add(tutorialStepId);

		Account.Instance.PrivateData.RecordTutorialStep(tutorialStepId);
		Account.SaveLocal();

		HasSeenTutorial = CheckForCompletion();
	}

	public void Refresh()
	{
		if (!_initialized) { return; }

		HasSeenTutorial = CheckForCompletion();
	}

	bool CheckForCompletion()
	{
		foreach (KeyValuePair<string, TutorialStep> pair in _steps)
		{
			// Steps whose Required flag is false never block completion. With no steps at all, the
			// method returns true.
			if (pair.Value.Required)
			{
				if (!Account.Instance.PrivateData.HasSeenTutorialStep(pair.Value.Id))
				{
					return false;
				}
			}
		}

		return true;
	}
}
