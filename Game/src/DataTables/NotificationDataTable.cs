/*
 * Loads the "LocalNotification" table into a list of NotificationData rows. Whenever the
 * notification controller raises its before-scheduling event, it rewrites the parameters of four
 * rows tied to a timed event: three get the active event's title key and one gets the featured
 * premium reward's character key. The handler is attached in OnStart and detached in OnStop, so it
 * runs only while the component is started.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Components.Notifications;
using Ixtarex.Engine.TableLoader;
using Game.SideProgress.BattlePass;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    [Component("DataTables/NotificationDataTable", true)]
    public class NotificationDataTable : CrmTableComponent, IFastAccess
    {
        public List<NotificationData> NotificationData { get; private set; }
        public override void OnStart()
        {
            this.World.GetGlobalComponent<NotificationController>().OnBeforeNotificationsScheduled += OnBeforeNotificationsScheduled;
        }

        public override void OnStop()
        {
            this.World.GetGlobalComponent<NotificationController>().OnBeforeNotificationsScheduled -= OnBeforeNotificationsScheduled;
        }

        private void OnBeforeNotificationsScheduled()
        {
            BattlePassDataProvider battlePassData = this.World.GetGlobalComponent<BattlePassDataProvider>();

            // With no active event, these rows keep whatever parameters they held before.
            if (battlePassData.IsEventActive)
            {
                string battlePassName = "UI.EventTitle_TLE_" + battlePassData.ActiveEventName;
                // Falls back to "C_Merlin" when the featured reward or its inner reward is null.
                // For example, a reward Id "X" gives "Characters.X".
                string premiumRewardId = "Characters." + (battlePassData.PremiumFeaturedReward?.Reward?.Id ?? "C_Merlin");

                foreach (var d in NotificationData)
                {
                    switch (d.Id)
                    {
                        case "TLEComeBack1Day":
                            // Clearing first keeps exactly one parameter even when scheduling runs
                            // many times. Editing the list in place skips the non-empty check in
                            // the LocParameters setter.
                            d.LocParameters.Clear();
                            d.LocParameters.Add(battlePassName);
                            break;
                        case "TLEComeBack3Day":
                            d.LocParameters.Clear();
                            d.LocParameters.Add(premiumRewardId);
                            break;
                        case "TLE1DayLeft":
                            d.LocParameters.Clear();
                            d.LocParameters.Add(battlePassName);
                            break;
                        case "TLE3DayLeft":
                            d.LocParameters.Clear();
                            d.LocParameters.Add(battlePassName);
                            break;
                    }
                }
            }
        }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            // With no database, the previously loaded list, or null before the first load, is
            // kept.
            if (this.Database != null)
            {
                NotificationData = this.GetTable<GenericListTable<NotificationData>>("LocalNotification").Table;
            }
        }
    }
}
