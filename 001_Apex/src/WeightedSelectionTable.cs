/*
 * Picks a key at random, with a chance proportional to its integer weight, optionally after a
 * filter has kept only some keys.
 */
using System.Collections.Generic;

public class WeightedSelectionTable<T> : SelectionTable<T>
{
    protected Dictionary<T, int> _entries;

    public WeightedSelectionTable() { }

    public WeightedSelectionTable( Dictionary<T, int> entries )
    {
        _entries = entries;
    }

    public T Select()
    {
        return Select( _entries );
    }

    public T Select( SelectionTableFilter<T> filter )
    {
        var validEntries = new Dictionary<T, int>();
        foreach ( var entry in _entries )
        {
            if ( filter( entry.Key ) )
            {
                validEntries.Add( entry.Key, entry.Value );
            }
        }

        return Select( validEntries );
    }

    protected T Select( Dictionary<T, int> entries )
    {
        var totalWeight = 0;
        foreach ( var weight in entries.Values )
        {
            totalWeight += weight;
        }

        // Walks running totals in enumeration order: weights a=1 and b=3 give a total of 4, so
        // rndVal 0 picks a and 1, 2 or 3 pick b.
        var rndVal = GameRnd.InRange( 0, totalWeight );
        var threshold = 0;
        foreach ( var entry in entries )
        {
            threshold += entry.Value;
            if ( rndVal < threshold )
            {
                return entry.Key;
            }
        }

        // Reached when no running total exceeds rndVal, which includes the case of no entries.
        return default( T );
    }


}
