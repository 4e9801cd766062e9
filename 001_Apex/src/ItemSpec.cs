using ClientSDK.Renrevel;

/// <summary>
/// The data of one kind of item; its prefabs are under Prefabs/Items/&lt;Category&gt;/.
/// </summary>
public class ItemSpec : DataObject, IdReferenceable
{
	public string Id { get; set; }
	public string Name { get; set; }
	public ItemCategory Category { get; set; }
	public string[] Prefabs { get; set; }
	public float Health { get; set; }
}
