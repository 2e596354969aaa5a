// Replacement for UniRx: Unit, the value of a stream that only says "it happened".
namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }
}
