using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// An enumeration made of class instances, each with a key and a name. Every instance built is
/// registered by its type, so it can be found again from its key (JSON keeps only the key).
/// </summary>
public abstract class GenericEnum<TKey>
{
	private static readonly Dictionary<Type, List<GenericEnum<TKey>>> _registry = new Dictionary<Type, List<GenericEnum<TKey>>>();

	protected GenericEnum(TKey key, string name)
	{
		Key = key;
		Name = name;

		List<GenericEnum<TKey>> values;
		if (!_registry.TryGetValue(GetType(), out values))
		{
			values = new List<GenericEnum<TKey>>();
			_registry[GetType()] = values;
		}
		values.Add(this);
	}

	[JsonFx.Json.JsonValue]
	public TKey Key { get; private set; }

	public string Name { get; private set; }

	public override string ToString()
	{
		return Name;
	}

	/// <summary>
	/// Returns null when no value of T has the key.
	/// </summary>
	public static T FindByKey<T>(TKey key) where T : GenericEnum<TKey>
	{
		return GetEnumValues<T>().FirstOrDefault(value => EqualityComparer<TKey>.Default.Equals(value.Key, key));
	}

	/// <summary>
	/// The values of T in the order they were declared.
	/// </summary>
	public static T[] GetEnumValues<T>() where T : GenericEnum<TKey>
	{
		// The values are T's static fields, which are built only when T is first initialised.
		RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);

		List<GenericEnum<TKey>> values;
		return _registry.TryGetValue(typeof(T), out values) ? values.Cast<T>().ToArray() : new T[0];
	}
}

public abstract class StringEnum : GenericEnum<string>
{
	protected StringEnum(string key, string name) : base(key, name)
	{
	}
}

public abstract class IntegerEnum : GenericEnum<int>
{
	protected IntegerEnum(int key, string name) : base(key, name)
	{
	}
}
