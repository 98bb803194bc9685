/*
 * Represents a side-progress event with a name, a time window and a level line whose
 * completed-level count it reports. When marked active, it looks up the event's mandatory
 * downloadable content, plus dependencies, that is not yet present and starts downloading it in
 * the background. The content identifiers come from the event name, both through the interface
 * properties and through a static helper.
 */
using Game.Levels;
using Game.SocialEvents;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.SideProgress
{
    public class SideProgressEvent : IDownloadableContent
    {
        public string Name { get; }
        public DateTimeOffset StartTime { get; }
        public DateTimeOffset EndTime { get; }

        /// <summary>
        /// Setting true always re-checks for missing content, even if the event was already active;
        /// setting false only records the flag.
        /// </summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;

                if (isActive)
                {
                    try
                    {
                        var missingDlcs = DlcManager.Instance.GetMissingDlcWithDependencies((((IDownloadableContent)this).MandatoryDlcs).ToArray());

                        foreach (var dlc in missingDlcs)
                        {
                            // Each download is started without awaiting, so the setter returns
                            // before any content arrives.
                            DlcManager.Instance.Download(dlc, false).FireAndForget();
                        }
                    }
                    catch (DlcManager.DlcException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Read through the current level line, so after UpdateLevelLine it reflects the
        /// replacement.
        /// </summary>
        public int LevelsCompleted { get => levelLine.LevelsCompleted; }

        public string NameWithTLEPrefix { get => "TLE_" + Name; }

        private LevelLine levelLine;
        private bool isActive;

        public SideProgressEvent(LevelLine levelLine, string name, DateTimeOffset startTime, DateTimeOffset endTime, bool isActive)
        {
            this.levelLine = levelLine ?? throw new ArgumentNullException(nameof(levelLine));
            Name           = name      ?? throw new ArgumentNullException(nameof(name));
            StartTime      = startTime;
            EndTime        = endTime;
            // Assigned through the property and after Name, because activation builds content
            // identifiers from Name.
            IsActive       = isActive;
        }

        public void UpdateLevelLine(LevelLine levelLine)
        {
            this.levelLine = levelLine ?? throw new ArgumentNullException(nameof(levelLine));
        }

        IEnumerable<string> IDownloadableContent.MandatoryDlcs
        {
            get
            {
                // Lowercased, so Name "Spring" yields "dlc_spring_character".
                yield return $"DLC_{Name}_Character".ToLower();
            }
        }

        IEnumerable<string> IDownloadableContent.AdditionalDlcs
        {
            get
            {
                yield return $"DLC_{Name}_Content".ToLower();
            }
        }

        /// <summary>
        /// Needs no instance: builds the same two identifiers as the interface properties,
        /// character first and then content.
        /// </summary>
        public static IEnumerable<string> GetEventDLCsForEventName(string eventName)
        {
            List<string> downloadableContentPaths = new List<string>();
            downloadableContentPaths.Add($"DLC_{eventName}_Character".ToLower());
            downloadableContentPaths.Add($"DLC_{eventName}_Content".ToLower());
            return downloadableContentPaths;
        }
    }
}
