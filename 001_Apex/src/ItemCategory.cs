/*
 * Serializable item categories, with None as the zero default value.
 */
using System;

[Serializable]
public enum ItemCategory
{
	None,
	Weapon,
	Resource,
	Trap,
	Defense
}
