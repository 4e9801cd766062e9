/*
 * Plays the attached particle system at one chosen callback (Awake, Enable or Start) instead of on
 * its own play-on-awake.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class AutoPlayPS : MonoBehaviour
{
	public enum AutoPlayTrigger
	{
		Start,
		Awake,
		Enable,
	}

	public AutoPlayTrigger Trigger = AutoPlayTrigger.Enable;

	private ParticleSystem _ps;
	
	public void Awake()
	{
		_ps = GetComponent<ParticleSystem>();
		// Turned off so the system plays only at the chosen trigger.
		_ps.playOnAwake = false;
		
		if (Trigger == AutoPlayTrigger.Awake)
		{ 
			_ps.Play(); 
		}
	}

	public void OnEnable()
	{
		if (Trigger == AutoPlayTrigger.Enable)
		{ 
			_ps.Play(); 
		}
	}

	public void Start()
	{
		if (Trigger == AutoPlayTrigger.Start)
		{
			_ps.Play();
		}
	}
}
