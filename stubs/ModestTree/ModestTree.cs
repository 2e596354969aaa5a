// Replacement for ModestTree (Zenject's helpers): the game imports the namespace but uses no helper from it.
namespace ModestTree
{
    internal static class Imported
    {
    }
}
