/*
 * Polls the screen size every 0.3 seconds and calls the static OnScreenSizeChanged callback when
 * the width or height changes. The object survives level loads.
 */
using System;
using System.Collections;
using UnityEngine;

public class ScreenSizeMonitor : MonoBehaviour {

	public static Action OnScreenSizeChanged;
	
	private float _width, _height;
	
	private void Awake() {
		DontDestroyOnLoad(this);
		// Seeding these with the current size keeps the first poll from firing.
		_width = Screen.width;
		_height = Screen.height;
		StartCoroutine(Monitor());
	}
	
	private IEnumerator Monitor() {
		while(true) {
			if (Screen.width != _width || Screen.height != _height) {
				_width = Screen.width;
				_height = Screen.height;
				
				if (OnScreenSizeChanged != null) {
					OnScreenSizeChanged();
				}
			}
			
			yield return new WaitForSeconds(0.3f);
		}
	}
}
