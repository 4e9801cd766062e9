// Stands in for the Apex library types that the Apex files copied into the game use: unit attribute masks
// and their attributes, and patrol points.
using System;
using UnityEngine;

namespace Apex.Common
{
    /// <summary>A set of unit attributes as bits; the game's enums marked EntityAttributesEnum name them.</summary>
    [Flags]
    public enum AttributeMask
    {
        None = 0
    }

    /// <summary>Marks an enum whose members name unit attributes.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class EntityAttributesEnumAttribute : Attribute
    {
    }

    /// <summary>Marks an int field that holds an AttributeMask.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AttributePropertyAttribute : Attribute
    {
    }

    /// <summary>A component that carries a unit's attributes.</summary>
    public class AttributedComponent : MonoBehaviour
    {
        public AttributeMask attributes;
    }
}

namespace Apex.Steering.Props
{
    /// <summary>One point of a PatrolRoute; routes visit them by orderIndex.</summary>
    public class PatrolPoint : MonoBehaviour
    {
        public int orderIndex;
    }
}
