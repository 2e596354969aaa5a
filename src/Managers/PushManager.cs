/*
 * Schedules Android local notifications for crafting, missions and retention, keeping one pending
 * notification per type. Each reschedule method cancels the id stored in SettingsManager for its
 * type, schedules a new notification and stores the returned id for the next cancellation. Craft
 * and mission notifications use the largest GetTotalTime among workbenches or missions as the
 * delay; retention is scheduled a day ahead, 20 seconds after this component starts.
 */
using com.adjust.sdk;
using LastHero.Network;
using Network.Data.Map;
using SA.Android.Notifications;
using SA.Common.Pattern;
using UnityEngine;
using SA.Common.Util;

namespace Managers
{
    public class PushManager : MonoBehaviour
    {
        private void Start()
        {
            Invoke("RescheduleRetention", 20);
        }

        public static void RescheduleCraft()
        {
            int lastPushId = SettingsManager.GetLastPushId(PushType.Craft);

            // -1 means nothing is stored; CancelLocal would treat -1 as cancel-all, so it is
            // filtered out here.
            if (lastPushId != -1)
            {
                CancelLocal(lastPushId);
            }

            int maxTime = 0;

            // The delay is the largest GetTotalTime, passed in seconds to Schedule.
            foreach (var wb in WorkbenchesStorage.GetAllWorkbenches())
            {
                int t = wb.GetTotalTime();
                maxTime = Mathf.Max(maxTime, t);
            }

            // Below 300 seconds nothing is scheduled and the stored id is left unchanged; e.g. a
            // largest time of 240 schedules nothing, while 600 schedules a notification in 600
            // seconds.
            if (maxTime < 300)
            {
                return;
            }

            lastPushId = Schedule(maxTime, TranslationManager.GetTranslation("push.craftcompleted"));
            SettingsManager.SetLastPushId(PushType.Craft, lastPushId);
        }

        public static void RescheduleMissions()
        {
            int lastPushId = SettingsManager.GetLastPushId(PushType.Missions);

            if (lastPushId != -1)
            {
                CancelLocal(lastPushId);
            }

            int maxTime = 0;

            foreach (var m in Missions.GetAllMissions())
            {
                int t = m.GetTotalTime();
                maxTime = Mathf.Max(maxTime, t);
            }

            if (maxTime < 300)
            {
                return;
            }

            lastPushId = Schedule(maxTime, TranslationManager.GetTranslation("push.missionscompleted"));
            SettingsManager.SetLastPushId(PushType.Missions, lastPushId);
        }

        private void RescheduleRetention()
        {
            int retention = SettingsManager.GetLastPushId(PushType.Retention);

            if (retention != -1)
            {
                CancelLocal(retention);
            }

            // 86400 seconds is 24 hours.
            retention = Schedule(86400, TranslationManager.GetTranslation("push.retention"));
            SettingsManager.SetLastPushId(PushType.Retention, retention);
        }

        static void CancelLocal(int id)
        {
            // An id of -1 cancels every local notification, not just one.
            if (id == -1)
            {
                AndroidNotificationManager.Instance.CancelAllLocalNotifications();
            }
            else
            {
                AndroidNotificationManager.Instance.CancelLocalNotification(id, true);
            }
        }

        static int Schedule(int seconds, string text, bool sound = true)
        {
            // Title is the short app name, and seconds is the delay before it shows.
            var notification = new AndroidNotificationBuilder(IdFactory.NextId,
                TranslationManager.GetTranslation("appname.short"), text, seconds);

            // The notification is not shown while the app is in the foreground.
            notification.ShowIfAppIsForeground(false);

            return AndroidNotificationManager.Instance.ScheduleLocalNotification(notification);
        }

        void OnApplicationPause(bool pause)
        {
        }
    }
}
