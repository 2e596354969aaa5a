// Stand-in for UnityEngine (engine core): Application, SystemInfo and Screen of an Android phone in the machine's language; the data path is the host's setting.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Belarusian = 3,
        English = 10,
        Russian = 30,
        Ukrainian = 37
    }

    public enum DeviceType
    {
        Handheld = 1
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        // The machine's own UI language (LANG), English for any the game has no texts for.
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "be": return SystemLanguage.Belarusian;
                    case "ru": return SystemLanguage.Russian;
                    case "uk": return SystemLanguage.Ukrainian;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static string persistentDataPath
        {
            get { return PlayerLoop.DataPath; }
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, where Unity hands it to the system to open.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            // Unity ends the player here; this stub only logs and sets PlayerLoop.QuitRequested.
            Debug.Log("Application.Quit");
            PlayerLoop.QuitRequested = true;
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers(condition, stackTrace ?? Environment.StackTrace, type);
            }
            catch (Exception e)
            {
                Console.WriteLine("[Exception] in Application.logMessageReceived: " + e);
            }
        }
    }

    public static class SystemInfo
    {
        private static string _deviceUniqueIdentifier;

        // A stable id, kept in the data path.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_deviceUniqueIdentifier == null)
                {
                    var file = Path.Combine(PlayerLoop.DataPath, "device_id");
                    if (File.Exists(file))
                    {
                        _deviceUniqueIdentifier = File.ReadAllText(file).Trim();
                    }
                    if (string.IsNullOrEmpty(_deviceUniqueIdentifier))
                    {
                        _deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
                        Directory.CreateDirectory(PlayerLoop.DataPath);
                        File.WriteAllText(file, _deviceUniqueIdentifier);
                    }
                }
                return _deviceUniqueIdentifier;
            }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Handheld; }
        }

        public static string operatingSystem
        {
            // A fixed string here, unlike Unity, which reports the device's real system.
            get { return "Android OS 10 / API-29"; }
        }

        public static int systemMemorySize
        {
            get { return 4096; }
        }

        internal static void Reset()
        {
            _deviceUniqueIdentifier = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Starts at 1080 by 1920 and changes only through HostSetSize, while Unity reports the
        /// real screen size.
        /// </summary>
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        // Host side: the size of the screen in pixels.
        public static void HostSetSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
