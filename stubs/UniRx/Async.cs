// Replacement for UniRx.Async: the game imports the namespace but calls nothing in it.
namespace UniRx.Async
{
    internal static class Imported
    {
    }
}
