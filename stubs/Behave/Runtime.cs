// Stands in for the Behave behaviour-tree library: the game's files import its namespace and use none of
// it, so it holds only a marker for the namespace to exist.
namespace Behave.Runtime
{
    internal static class Namespace
    {
    }
}
