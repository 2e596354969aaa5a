// Stand-in for UnityEngine's Java bridge: off-device it is unavailable, so every use throws (as Unity does outside Android).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args)
        {
            throw Unavailable();
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            throw Unavailable();
        }

        public T GetStatic<T>(string fieldName)
        {
            throw Unavailable();
        }

        internal static Exception Unavailable()
        {
            return new Exception("AndroidJavaObject is only available on Android: Java classes cannot be reached here");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw Unavailable();
        }
    }
}
