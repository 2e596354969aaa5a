// Stand-in for Firebase Analytics: each event the game logs is written with Debug.Log instead of being sent.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLevelUp = "level_up";
        public const string EventLogin = "login";
        public const string EventSignUp = "sign_up";
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";
        public const string ParameterLevel = "level";
        public const string ParameterSignUpMethod = "sign_up_method";

        /// <summary>
        /// Unlike Firebase, which drops an event whose name breaks its naming rules, this stub
        /// writes out any name unchecked.
        /// </summary>
        public static void LogEvent(string name)
        {
            Debug.Log("FirebaseAnalytics.LogEvent: " + name);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Debug.Log("FirebaseAnalytics.LogEvent: " + name + " (" + parameterName + " = " + parameterValue + ")");
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            Debug.Log("FirebaseAnalytics.LogEvent: " + name + " (" + parameterName + " = " + parameterValue + ")");
        }
    }
}
