/*
 * A component whose Start and Update bodies are empty.
 */
using UnityEngine;

public class TextUtils : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	}
}
