/*
 * Shows frames per second in a SpriteText on the same object, averaged over each stretch of at
 * least one second; Awake destroys the object.
 */
using UnityEngine;

public class FPS : MonoBehaviour 
{
	SpriteText _label;
	int _frameCount = 0;
	float _time = 0.0f;

	void Awake()
	{
		Destroy(gameObject);
	}

	void Start()
	{
		_label = GetComponent<SpriteText>();
		if (_label == null)
		{
			Debug.Log("No SpriteText object for FPS");
			Destroy(gameObject);
			return;
		}
		
	}
	
	void Update () 
	{
		_frameCount ++;
		_time += Time.deltaTime;
		
		if (_time >= 1.0f)
		{
			// For example, 45 frames over 1.02 seconds shows as 44.1.
			_label.Text = string.Format("{0:0.0}", (_frameCount / _time));
			_frameCount = 0;
			_time = 0.0f;
		}

	}
}
