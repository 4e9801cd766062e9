using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Picks entries with equal probability, from all entries or from those the filter accepts.
/// </summary>
public class UniformSelectionTable<T> : SelectionTable<T>
{
    protected T[] _entries;

    public UniformSelectionTable() { }

    public UniformSelectionTable( T[] entries )
    {
        _entries = entries;
    }

    public T Select( SelectionTableFilter<T> filter )
    {
        var validEntries = new List<T>();
        foreach ( var entry in _entries )
        {
            if ( filter( entry ) )
            {
                validEntries.Add( entry );
            }
        }

        return Select( validEntries.ToArray() );
    }

    public T Select()
    {
        return Select( _entries );
    }

    protected T Select( T[] entries )
    {
        // The upper bound is treated as exclusive, since it is used as an index. An empty array
        // has no entry to pick, so it gives the default, as WeightedSelectionTable does.
        if ( entries.Length == 0 )
        {
            return default( T );
        }
        var i = GameRnd.InRange( 0, entries.Count() );

        return entries[ i ];
    }
}
