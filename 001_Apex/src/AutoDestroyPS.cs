/*
 * Calls ObjMgr.Instance.Destroy on this object once its particle system, children included, is no
 * longer alive, checking every half second while enabled.
 */
using UnityEngine;
using System.Collections;

public class AutoDestroyPS : MonoBehaviour 
{
	private ParticleSystem _ps;
	
	public void Awake()
	{
		_ps = GetComponent<ParticleSystem>();
	}

	public void OnEnable()
	{
		StartCoroutine("Monitor");
	}

	public void OnDisable()
	{
		// Ends the check, and OnEnable starts a new one.
		StopAllCoroutines();
	}

	public IEnumerator Monitor()
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		while (true)
		{
			yield return wait;
			
			if(!_ps.IsAlive(true)) 
			{
				ObjMgr.Instance.Destroy(gameObject);
			}
		}
	}	
}
