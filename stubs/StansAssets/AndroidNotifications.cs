// Stand-in for Stan's Assets Android local notifications: scheduled notifications are recorded in AndroidNotificationManager.Instance.Scheduled
// and written with Debug.Log, as the device would show them.
using System.Collections.Generic;
using UnityEngine;

namespace SA.Android.Notifications
{
    public class AndroidNotificationManager
    {
        private static AndroidNotificationManager _instance;

        public static AndroidNotificationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidNotificationManager();
                }

                return _instance;
            }
        }

        // What is scheduled now, in scheduling order.
        public List<AndroidNotificationBuilder> Scheduled { get; } = new List<AndroidNotificationBuilder>();

        public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
        {
            Scheduled.Add(builder);
            Debug.Log("AndroidNotificationManager: scheduled #" + builder.Id + " \"" + builder.Title + "\": \"" + builder.Message + "\" in " + builder.Time + " s");
            return builder.Id;
        }

        public void CancelLocalNotification(int id, bool clearFromPrefs)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Debug.Log("AndroidNotificationManager: cancelled #" + id);
        }

        public void CancelAllLocalNotifications()
        {
            Scheduled.Clear();
            Debug.Log("AndroidNotificationManager: cancelled all");
        }
    }

    public class AndroidNotificationBuilder
    {
        public AndroidNotificationBuilder(int id, string title, string message, int time)
        {
            Id = id;
            Title = title;
            Message = message;
            Time = time;
        }

        public int Id { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }

        // Seconds from scheduling until it shows.
        public int Time { get; private set; }

        public bool ShowsIfAppIsForeground { get; private set; }

        public void ShowIfAppIsForeground(bool value)
        {
            ShowsIfAppIsForeground = value;
        }
    }
}
