/*
 * Bit-flag unit types; Defense takes the lowest bit, so value 1.
 */
using System;

namespace Apex.Examples.Misc
{
	[System.Flags]
	[Apex.Common.EntityAttributesEnum]
	public enum ExampleUnitTypes
	{
		Defense = 1 << 0,
	}
}
