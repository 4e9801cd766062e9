/*
 * Keeps named stats grouped by value type, with one table per type created on first use. Reading a
 * missing stat gives the type's default, such as 0 or TimeSpan.Zero, and the Increment helpers
 * read, add and write back through the int or float table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StatTracker
{
	/// <summary>
	/// Keyed by typeof(T).ToString(), such as "System.Int32", so the same stat name stored as int
	/// and as float holds two separate values.
	/// </summary>
	protected Dictionary<string, StatTable> _statsTable;

	public StatTracker ()
	{
		_statsTable = new Dictionary<string, StatTable>();
	}

	// Stat Interaction
	public T GetStat<T>(string stat) where T : IComparable
	{
		return GetTable<T>().GetStat(stat);
	}
	public void SetStat<T>(string stat, T value) where T : IComparable
	{
		GetTable<T>().SetStat(stat, value);
	}
	public bool SetStatIfHigher<T>(string stat, T value) where T : IComparable
	{
		return GetTable<T>().SetStatIfHigher(stat, value);
	}
	public bool SetStatIfLower<T>(string stat, T value) where T : IComparable
	{
		return GetTable<T>().SetStatIfLower(stat, value);
	}

	// Stat Interaction (Int)
	public void Increment(string stat)
	{
		IncrementBy(stat, 1);
	}
	/// <summary>
	/// A missing stat starts from 0: IncrementBy("kills", 5) on an empty tracker stores 5, and
	/// Increment then makes it 6.
	/// </summary>
	public void IncrementBy(string stat, int amount)
	{
		StatTableTyped<int> statTable = GetTable<int>();
		int currentStat = statTable.GetStat(stat);

		currentStat += amount;

		statTable.SetStat(stat, currentStat);
	}
	// Stat Interaction (Float)
	public void IncrementBy(string stat, float amount)
	{
		StatTableTyped<float> statTable = GetTable<float>();
		float currentStat = statTable.GetStat(stat);

		currentStat += amount;

		statTable.SetStat(stat, currentStat);
	}


		// Get table for a given type
	private StatTableTyped<T> GetTable<T>() where T : IComparable {
		string typeName = typeof(T).ToString();
		StatTableTyped<T> value = null;

		StatTable table;
		if(_statsTable.TryGetValue(typeName, out table))
		{
			// An entry under this name that is not a StatTableTyped<T> is replaced by a new empty
			// table.
			value = table as StatTableTyped<T>;
		}

		if(value == null)
		{
			value = new StatTableTyped<T>();
			_statsTable[typeName] = value;
		}

		return value;
	}


	protected abstract class StatTable
	{
	}

	protected class StatTableTyped<TStatType> : StatTable where TStatType : IComparable
	{
		protected Dictionary<string, TStatType> _stats;

		public StatTableTyped()
		{
			_stats = new Dictionary<string, TStatType>();
		}

		public bool HasStat(string stat)
		{
			return _stats.ContainsKey(stat);
		}
		public TStatType GetStat(string stat)
		{
			TStatType value;
			if(_stats.TryGetValue(stat, out value))
			{
				return value;
			}

			return default(TStatType);
		}
		public void SetStat(string stat, TStatType value)
		{
			_stats[stat] = value;
		}

		/// <summary>
		/// Returns true only when an existing value is replaced; a first value is stored but
		/// returns false. For example, with 3 stored, 5 is stored and returns true, while 2 returns
		/// false.
		/// </summary>
		public bool SetStatIfHigher(string stat, TStatType value)
		{
			if(HasStat(stat))
			{
				TStatType oldValue = GetStat(stat);
				if(value.CompareTo(oldValue) > 0)
				{
					SetStat(stat, value);
					return true;
				}
			}
			else
			{
				SetStat(stat, value);
			}

			return false;
		}

		/// <summary>
		/// Mirrors SetStatIfHigher with the comparison reversed; a first value is stored and
		/// returns false.
		/// </summary>
		public bool SetStatIfLower(string stat, TStatType value)
		{
			if(HasStat(stat))
			{
				TStatType oldValue = GetStat(stat);
				if(value.CompareTo(oldValue) < 0)
				{
					SetStat(stat, value);
					return true;
				}
			}
			else
			{
				SetStat(stat, value);
			}

			return false;
		}
	}
}
