// Stand-in for Stan's Assets common helpers: IdFactory hands out notification ids; SA.Common.Pattern is imported only.
namespace SA.Common.Util
{
    public static class IdFactory
    {
        private static int _lastId;

        public static int NextId
        {
            get { return ++_lastId; }
        }
    }
}

namespace SA.Common.Pattern
{
    internal static class Imported
    {
    }
}
