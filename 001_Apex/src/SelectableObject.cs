/*
 * Tracks whether a component is selected, and keeps one list of the selected GameObjects that
 * every instance shares.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectableObject : MonoBehaviour
{
	protected bool isSelected = false;
	protected static List<GameObject> selectedObjects = new List<GameObject>();
	
	protected virtual void OnSelected()
	{
		isSelected = true;
		selectedObjects.Add(this.gameObject);
	}

	protected virtual void OnUnselected()
	{
		isSelected = false;
		foreach(GameObject go in selectedObjects)
		{
			if(go == this.gameObject)
				selectedObjects.Remove(this.gameObject);
			else
				continue;
			// Stops after removing the first match, so the list is not enumerated again after it
			// has changed.
			break;
		}
	}
}
