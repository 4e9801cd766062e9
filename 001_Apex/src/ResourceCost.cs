/// <summary>
/// How many of one resource a craft takes.
/// </summary>
public class ResourceCost
{
	public ResourceType Type { get; set; }
	public int Quantity { get; set; }
}
