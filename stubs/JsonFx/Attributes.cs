// Stands in for the JsonFx.Json attributes the game marks its data classes with.
using System;

namespace JsonFx.Json
{
    /// <summary>
    /// Names the member in JSON; a ReadOnly member is only read from JSON, never written to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonNameAttribute : Attribute
    {
        public enum ReadWriteMode
        {
            ReadWrite,
            ReadOnly
        }

        public JsonNameAttribute(string name) : this(name, ReadWriteMode.ReadWrite)
        {
        }

        public JsonNameAttribute(string name, ReadWriteMode mode)
        {
            Name = name;
            Mode = mode;
        }

        public string Name { get; private set; }
        public ReadWriteMode Mode { get; private set; }
    }

    /// <summary>The member is neither written nor read.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    /// <summary>A one-parameter constructor that builds the object from the whole JSON value.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class JsonConstructorAttribute : Attribute
    {
    }

    /// <summary>A static one-parameter method that builds the object from the whole JSON value.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class JsonFactoryMethodAttribute : Attribute
    {
    }

    /// <summary>The property or parameterless method whose value is written in place of the object.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class JsonValueAttribute : Attribute
    {
    }
}
