/*
 * Plain serializable exception type with an empty constructor and a message constructor.
 */
using System;

namespace Exceptions
{
    [Serializable]
    public class ConditionAssetrionException : Exception
    {
        public ConditionAssetrionException()
        {
        }

        public ConditionAssetrionException(string message) : base(message)
        {
        }
    }
}
