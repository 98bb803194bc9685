/*
 * Holds one notification row and turns its localization key into display text. Each LocParameters
 * entry is localized first, the results are passed as format arguments to the LocID string, and
 * HTML is stripped from the final text.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Ixtarex.Engine;
using Game.Components.Notifications;
using Game.Utils;
using Game.SideProgress.BattlePass;

namespace Game.DataTables
{
    public class NotificationData
    {
        public string Id { get; set; }
        public NotificationType TriggerType { get; set; }
        public int TimeToTrigger { get; set; }
        public string LocID { get; set; }
        public NotificationGroup NotificationGroup { get; set; }
        public TimeSpan Offset { get; set; }
        
        public List<string> LocParameters 
        { 
            get
            {
                return locParameters;
            }
            set
            {
                // An assignment is ignored if any element is null or empty, so the previous list
                // stays. An empty list is accepted, because All is true on an empty sequence.
                if (value.All(x => !string.IsNullOrEmpty(x)))
                {
                    locParameters = value;
                }
            }
        }

        List<string> locParameters = new List<string>();

        public string GetLocalizedID()
        {
            LocalizationComponent localization = GameApplication.Instance.World.GetLocalization();
            string localizedText;
            // With no parameters, LocID is formatted with no arguments.
            if (LocParameters.Any())
            {
                List<string> localizedIds = new List<string>();

                LocParameters.ForEach(
                    param => localizedIds.Add(
                        localization.FormatString((LocId)param)));

                localizedText = StringExtension.StripHTML(localization.FormatString((LocId)LocID, localizedIds.ToArray()));
            }
            else
            {
                localizedText = StringExtension.StripHTML(localization.FormatString((LocId)LocID));
            }
            return localizedText;
        }
        
    }
}
