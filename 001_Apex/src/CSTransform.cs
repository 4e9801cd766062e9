/*
 * Extension methods that move a Transform along one axis while keeping the other two coordinates,
 * either setting that coordinate or adding to it, in world space (position) or in parent space
 * (localPosition).
 */
using UnityEngine;



public static class CSTransform {

	////////////////////////
	//		Static		  //
	////////////////////////
	public static void SetX(this Transform transform, float x)
	{
		// Vector3 is a struct and position returns a copy, so a single axis cannot be assigned in
		// place; the whole vector is rebuilt from the current values and written back.
		var newPosition = new Vector3(x, transform.position.y, transform.position.z);
		transform.position = newPosition;
	}

	public static void SetY(this Transform transform, float y)
	{
		var newPosition = new Vector3(transform.position.x, y, transform.position.z);
		transform.position = newPosition;
	}

	public static void SetZ(this Transform transform, float z)
	{
		var newPosition = new Vector3(transform.position.x, transform.position.y, z);
		transform.position = newPosition;
	}

	public static void DeltaX(this Transform transform, float delta)
	{
		// Adds to the current world coordinate rather than replacing it: a position of (1, 2, 3)
		// with a delta of 0.5 becomes (1.5, 2, 3).
		var newPosition = new Vector3(transform.position.x + delta, transform.position.y, transform.position.z);
		transform.position = newPosition;
	}
	
	public static void DeltaY(this Transform transform, float delta)
	{
		var newPosition = new Vector3(transform.position.x, transform.position.y + delta, transform.position.z);
		transform.position = newPosition;
	}
	
	public static void DeltaZ(this Transform transform, float delta)
	{
		var newPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z + delta);
		transform.position = newPosition;
	}

	////////////////////////
	//		Local		  //
	////////////////////////
	public static void SetLocalX(this Transform transform, float x)
	{
		// The local variants work in the parent's space; for a Transform without a parent,
		// localPosition and position are the same, so these match the world versions.
		var newPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
		transform.localPosition = newPosition;
	}

	public static void SetLocalY(this Transform transform, float y)
	{
		var newPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
		transform.localPosition = newPosition;
	}

	public static void SetLocalZ(this Transform transform, float z)
	{
		var newPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
		transform.localPosition = newPosition;
	}

	public static void DeltaLocalX(this Transform transform, float delta)
	{
		// Same offset as DeltaX, applied to localPosition, so moving a child this way leaves its
		// parent where it is.
		var newPosition = new Vector3(transform.localPosition.x + delta, transform.localPosition.y, transform.localPosition.z);
		transform.localPosition = newPosition;
	}
	
	public static void DeltaLocalY(this Transform transform, float delta)
	{
		var newPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + delta, transform.localPosition.z);
		transform.localPosition = newPosition;
	}
	
	public static void DeltaLocalZ(this Transform transform, float delta)
	{
		var newPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z + delta);
		transform.localPosition = newPosition;
	}
}
