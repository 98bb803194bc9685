/*
 * Runs local notification scheduling: when the app is minimized, it reloads saved preferences,
 * cancels pending local notifications and rebuilds them from the notification table; when the app
 * resumes, it cancels them all. For each row it checks compliance and group preferences, then
 * picks a builder by trigger type. The builder writes an Offset into the row or returns null. The
 * offset is then pushed out of night hours and handed to the native system. Preferences and the
 * daily-login time are persisted through a local storage binder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Components.Notifications.Builders;
using Game.Utils;
using Game.DailyLogin;
using Game.DataTables;
using Game.Online;
using Game.SaveData;
using Newtonsoft.Json.Linq;

namespace Game.Components.Notifications
{
    [Component("Components/PushNotification")]
    public sealed class NotificationController : Component
    {
        public const string kDefaultNotificationSound = "sfx_pn";

        /// <summary>
        /// RefreshCache replaces this object on each scheduling pass, so references held across
        /// passes go stale.
        /// </summary>
        public NotificationControllerSaveData CacheData { get; private set; } = new NotificationControllerSaveData();

        LocalStorageBinder<NotificationController, NotificationControllerSaveData> lsb = new LocalStorageBinder<NotificationController, NotificationControllerSaveData>();

        /// <summary>
        /// Gets called before the local notifications are scheduled
        /// </summary>
        public event Action OnBeforeNotificationsScheduled;

        public NativeNotificationSystem NativeNotificationController => NativeNotificationSystem.Instance;

        public List<NotificationData> NotificationData => World.GetGlobalComponent<NotificationDataTable>().NotificationData;

        public SideProgress.BattlePass.BattlePassDataProvider BattlePassData => World.GetGlobalComponent<SideProgress.BattlePass.BattlePassDataProvider>();

        ConfigDataTable.ConfigData configData => World.GetGlobalComponent<ConfigDataTable>().Config;

        public override void OnPostStart()
        {
            GameApplication.Instance.AppMinimized += ScheduleLocalNotifications;
            GameApplication.Instance.AppResumed += CancelNotifications;
            NativeNotificationController.DeviceTokenReceived += OnDeviceTokenRegistered;
            World.GetGlobalComponent<DailyLoginComponent>().OnRewardAcquired += OnDailyLoginAcquired;
            // The posted call runs once after startup. Scheduling and then cancelling leaves
            // nothing pending in the foreground but still refreshes the cached save data.
            World.Context.Post(() =>
            {
                ScheduleLocalNotifications();
                CancelNotifications();
            });
        }

        public override void OnStop()
        {
            GameApplication.Instance.AppMinimized -= ScheduleLocalNotifications;
            GameApplication.Instance.AppResumed -= CancelNotifications;
            NativeNotificationController.DeviceTokenReceived -= OnDeviceTokenRegistered;
            World.GetGlobalComponent<DailyLoginComponent>().OnRewardAcquired -= OnDailyLoginAcquired;
        }

        public async void RegisterNotification()
        {
            await NativeNotificationController.RegisterAsync();
        }

        public void CancelNotifications()
        {
            NativeNotificationController.CancelAllLocalNotifications();
        }

        public void ScheduleLocalNotifications()
        {
            // Reloaded first because the builders and IsAllowedToScheduleNotification read this
            // cache.
            RefreshCache();

            CancelNotifications();

            OnBeforeNotificationsScheduled?.Invoke();

            foreach (var data in NotificationData)
            {
                if (!IsAllowedToScheduleNotification(data))
                {
                    continue;
                }

                // Builders write Offset into the shared table row and return it, so rows keep the
                // last computed offset. An unknown trigger type throws here and stops the
                // remaining rows.
                var builder = NotificationUtil.FindDataBuilder(data);

                // A null builder or a null result means the row has nothing to schedule on this
                // pass.
                var properData = builder?.GetProperNotificationData(data, this);

                if (properData == null)
                {
                    continue;
                }

                ScheduleLocalNotification(properData);
            }
        }

        public void RegisterNotificationAtStart()
        {
            var playerSaveData = World.GetGlobalComponent<PlayerSave>().SaveData;

            // Acceptance recorded in either storage counts. It is copied into the player save, the
            // server flag is set to 1, and device registration starts without being awaited.
            if (World.GetGlobalComponent<EncryptableLocalStorageComponent>().NotificationPopupAccepted ||
                playerSaveData.NotificationPopupAccepted)
            {
                playerSaveData.NotificationPopupAccepted = true;
                Game.Online.TypedNetworkMessage<long>.Send(Game.Online.ENetworkMessageType.SET_NOTIFICATIONS_FLAG, 1L);
                RegisterNotification();
            }
        }

        /// <summary>
        /// Groups with no saved preference count as enabled.
        /// </summary>
        public bool IsNotificationGroupEnabled(NotificationGroup group)
        {
            if (CacheData.NotificationPreferences.ContainsKey(group))
                return CacheData.NotificationPreferences[group];

            return true;
        }

        /// <summary>
        /// Only groups that appear in the notification table are switched off, and the cache is
        /// saved once per group.
        /// </summary>
        public void DisableAllNotifications()
        {
            foreach (var group in NotificationData.Select(data => data.NotificationGroup).Distinct())
            {
                SetNotificationGroupAbility(group, false);
            }
        }

        public void SetNotificationGroupAbility(NotificationGroup group, bool enabled)
        {
            CacheData.NotificationPreferences[group] = enabled;
            lsb.SaveCache(CacheData);
        }

        void OnDailyLoginAcquired(object sender, EventArgs e)
        {
            // The gift reminder time becomes one day after the claim; DailyLoginBuilder reads it,
            // and RefreshCache clears it once it has passed.
            CacheData.DailyLoginNotificationTime = DateTime.Now.AddDays(1);
            lsb.SaveCache(CacheData);
        }

        async void OnDeviceTokenRegistered(object sender, string token)
        {
            // A blank token skips the internet check through short-circuiting, and no endpoint is
            // registered when either condition fails.
            var registerEndpoint = !String.IsNullOrWhiteSpace(token) && await EasyOnlineComponent.IsInternetAvailable();
            
            if (registerEndpoint)
            {
                GameApplication.Instance.GetSystem<CaptainPlanet>().RegisterEndPoint(token);
            }
        }

        void RefreshCache ()
        {
            CacheData = lsb.GetCache();
            // An expired time is reset to DateTimeOffset.MinValue, which equals an unset
            // property's default. DailyLoginBuilder treats that value as no reminder.
            if (DateTime.Now > CacheData.DailyLoginNotificationTime)
            {
                CacheData.DailyLoginNotificationTime = DateTimeOffset.MinValue;
                lsb.SaveCache(CacheData);
            }
        }
        
        /// <summary>
        /// Check if the specific notification is allowed to be scheduled
        /// </summary>
        bool IsAllowedToScheduleNotification(NotificationData data)
        {
            // A FORBID_LOCAL_NOTIFICATIONS compliance restriction blocks every row before group
            // preferences are consulted.
            if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.FORBID_LOCAL_NOTIFICATIONS))
            {
                return false;
            }
            //Check if the group is not disabled 
            if (CacheData.NotificationPreferences.ContainsKey(data.NotificationGroup))
                return CacheData.NotificationPreferences[data.NotificationGroup];
            
            return true;
        }

        void ScheduleLocalNotification(NotificationData properData)
        {
            // Shifts the builder's offset so the notification does not land in the quiet window
            // between the configured stop and start hours.
            var offset = NotificationUtil.OffsetNightlyHours(properData.Offset,
                configData.LocalNotificationStopTime,
                configData.LocalNotificationStartTime);

            // With the ten-second cheat on, the shifted offset is ignored and each notification
            // fires ten seconds after scheduling.
            var args = new NotificationArgs
            {
                Key = properData.Id,
                Message = properData.GetLocalizedID(),
                Offset = NotificationCheats.TriggerAvailableNotificationsAfter10Sec
                    ? TimeSpan.FromSeconds(10)
                    : offset,
                SoundName = kDefaultNotificationSound
            };
            
            NativeNotificationController.ScheduleLocalNotification(args);
        }
    }

    public class NotificationControllerSaveData
    {
        /// <summary>
        /// Only preferences are checked, so a stored daily-login time does not make the data
        /// non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return NotificationPreferences.Count == 0;
        }

        public Dictionary<NotificationGroup, bool> NotificationPreferences { get; set; } = new Dictionary<NotificationGroup, bool>();

        public DateTimeOffset DailyLoginNotificationTime { get; set; }
    }

    public class NotificationUtil
    {
        public static INotificationDataBuilder FindDataBuilder(NotificationData data)
        {
            switch (data.TriggerType)
            {
                case NotificationType.Time:
                    return new BasicBuilder();
                case NotificationType.Code:
                    return new LifeBuilder();
                case NotificationType.TLECode:
                    return new TLEDayLeftBuilder();
                case NotificationType.TLETime:
                    return new TLEComeBackBuilder();
                case NotificationType.TLCLifeBuilder:
                    return new TLCLifeBuilder();
                case NotificationType.TLCCode:
                    return new TLCDayLeftBuilder();
                case NotificationType.TLCTime:
                    return new TLCComeBackBuilder();
                case NotificationType.Daily:
                    return new DailyLoginBuilder();
                default:
                    throw new ArgumentOutOfRangeException($"{data.TriggerType} is not supported!");
            }
        }

        public static TimeSpan? GetNotificationOffsetFromNow(DateTimeOffset now, DateTimeOffset end, NotificationData data)
        {
            // With TimeToTrigger 24 and the end 30 hours away, this gives 24 hours. With the end
            // 10 hours away, the trigger falls after the end and null is returned.
            var triggerTime = now.AddHours(data.TimeToTrigger);
            
            if (triggerTime < end)
            {
                return triggerTime - now;
            }
            
            return null;
        }

        public static TimeSpan? GetNotificationOffsetFromEnd(DateTimeOffset now, DateTimeOffset end, NotificationData data)
        {
            // Counts back from the end: TimeToTrigger 24 with the end 30 hours away yields 6
            // hours. An end 20 hours away puts the trigger in the past and gives null.
            var triggerTime = end.AddHours(-data.TimeToTrigger);

            if (triggerTime > now)
            {
                return triggerTime - now;
            }

            return null;
        }

        /// <summary>
        /// Compares the clock hour of now plus offset, ignoring whole days, against the last
        /// allowed hour (sleepingHours) and the first allowed hour (wakingHours).
        /// </summary>
        public static TimeSpan OffsetNightlyHours(TimeSpan offset, int sleepingHours, int wakingHours)
        {
            var timeOffset = 0;
            var nextTime = DateTime.Now.ToLocalTime().TimeOfDay + offset;

            if (nextTime.Hours < wakingHours)
            {
                timeOffset = wakingHours - nextTime.Hours;
            }
            else if (nextTime.Hours > sleepingHours)
            {
                // At 20:30, an offset of 3 hours lands at 23:30. With sleeping hour 22 and waking
                // hour 9, this adds 24 - 23 + 9 = 10 hours, so the notification fires at 09:30.
                timeOffset = 24 - nextTime.Hours + wakingHours;
            }

            if (timeOffset != 0)
            {
                // Rebuilding from days and hours drops the offset's minutes and seconds whenever a
                // shift occurs.
                offset = new TimeSpan(offset.Days, offset.Hours + timeOffset, 0, 0);
            }

            return offset;
        }
    }
}
