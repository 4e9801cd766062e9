/*
 * Items that block pathing once placed. Every grid cell under the collider gets the cost returned
 * by GetTag. On death the cells are reset to 0 and the death handler unsubscribes itself.
 */
using Apex.WorldGeometry;

public abstract class PlaceableItem : Item
{
    public bool Placed;

    protected abstract int GetTag();

    protected virtual void Awake()
    {
        // Subscribed in Awake, so subclasses that override Awake must call this base.
        ItemDied += OnWillDie;
    }

	protected override void OnLoadedWithLevel()
	{
        base.OnLoadedWithLevel();
        // Level-loaded items count as placed at once and mark their cells.
        Placed = true;
        SetPenalty();
	}
    
    public void SetPenalty()
    {
        var cells = GridManager.instance.GetGrid(transform.position);
        foreach (Cell cell in cells.GetCoveredCells(collider.bounds))
        {
            cell.cost = GetTag();
        }
    }

    protected virtual void OnWillDie(Item item)
    {
        var cells = GridManager.instance.GetGrid(transform.position);
        foreach (Cell cell in cells.GetCoveredCells(collider.bounds))
        {
            cell.cost = 0;
        }
        ItemDied -= OnWillDie;
    }
}
