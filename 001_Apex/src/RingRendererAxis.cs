/// <summary>
/// Axis choices: three from the transform's local frame, three fixed in world space.
/// </summary>
public enum RingRendererAxis
{
	TransformForward,
	TransformRight,
	TransformUp,
	WorldForward,
	WorldRight,
	WorldUp,
}
