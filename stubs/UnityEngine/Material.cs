// Stands in for UnityEngine.Material: how a surface is drawn. Nothing is drawn here; a plain holder.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
