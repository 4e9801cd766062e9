/// <summary>
/// Generic contract that picks one entry, plus a delegate testing each entry as a filter.
/// </summary>
public interface SelectionTable<T>
{
	T Select();
}

public delegate bool SelectionTableFilter<T>( T entry );
