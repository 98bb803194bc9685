/*
 * Builds the ordered list of photo wall entries for one campaign location and answers queries over
 * it. The constructor picks a data table for the location and keeps the segments whose events are
 * visible. It then flattens each segment's entries in order and numbers them. EnumerateStories and
 * GetStoryByNarrativeId search that list. EnumerateTemplates yields one template path per entry,
 * in the same order, for the view to instantiate.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.PhotoWall
{
    public class PhotoWallPage
    {
        public string LocationId { get; set; }
        public IReadOnlyList<IndexedValue<int, PhotoWallEntry>> Entries { get; }
        public List<string> RopeTemplates { get; private set; } = new List<string>
        {
            "Templates/PhotoWall/Rope1.tx",
            "Templates/PhotoWall/Rope2.tx",
            "Templates/PhotoWall/Rope3.tx",
        };
        public string RewardTemplate { get; private set; } = "Templates/PhotoWall/Reward.tx";
        public string SegmentNameTemplate { get; private set; } = "Templates/PhotoWall/SegmentName.tx";

        public PhotoWallPage(CampaignDataTable.LocationData location)
        {
            // Every TLE location reads the shared table named from the type, PhotoWall_TLE; any
            // other location reads a table named after its own id.
            var locationType = string.Empty;
            if (location.Type == CampaignDataTable.LocationType.TLE)
            {
                locationType = location.Type.ToString();
            }
            else
            {
                locationType = location.Id;
            }

            LocationId = location.Id;
            var segments = new List<PhotoWallSegment>();
            var photoWallTable = GameApplication.Instance.World.GetGlobalComponent<PhotoWallDataTable>()
                .GetTable<GenericListTable<PhotoWallLocationData>>($"PhotoWall_{locationType}");
            // A missing table leaves the page with no entries instead of failing.
            if (photoWallTable != null)
            {
                foreach (var photoWallLocationData in photoWallTable.Table)
                {
                    if (CanShowSegment(photoWallLocationData.SegmentId))
                    {
                        segments.Add(new PhotoWallSegment(photoWallLocationData));
                    }
                }
            }

            // Each entry is paired with an int index from Indexed; this list order is the wall
            // order that EnumerateTemplates follows.
            Entries = segments
                .SelectMany(segment => segment.ToPhotoWallEntries())
                .Indexed()
                .ToList();
        }

        /// <summary>
        /// Returns the first story whose NarrativeId matches, checking left before right in each
        /// entry; a null or empty id, or no match, gives null.
        /// </summary>
        public Story GetStoryByNarrativeId(string narrativeId)
        {
            Story targetStory = null;

            if (!string.IsNullOrEmpty(narrativeId))
            {
                foreach (var storyEntry in Entries)
                {
                    if (storyEntry.Value.Left?.NarrativeId == narrativeId)
                    {
                        targetStory = storyEntry.Value.Left;
                    }
                    else if (storyEntry.Value.Right?.NarrativeId == narrativeId)
                    {
                        targetStory = storyEntry.Value.Right;
                    }

                    if (targetStory != null)
                        break;
                }
            }

            return targetStory;
        }

        public IEnumerable<Story> EnumerateStories()
        {
            return Entries.SelectMany(e => e.Value.EnumerateStories());
        }

        public IEnumerable<string> EnumerateTemplates()
        {
            // Story entries take rope templates in turn, wrapping after the last, so with three
            // ropes the fourth story entry gets Rope1 again. Name and reward entries do not
            // advance the cycle.
            var it = RopeTemplates.GetEnumerator();
            foreach (var indexedEntry in Entries)
            {
                if (indexedEntry.Value.IsSegmentName)
                {
                    yield return SegmentNameTemplate;
                }
                else if (indexedEntry.Value.IsReward)
                {
                    yield return RewardTemplate;
                }
                else
                {
                    // When the rope list runs out, a fresh enumerator restarts the cycle; an empty
                    // list is logged as an error.
                    if (!it.MoveNext())
                    {
                        it = RopeTemplates.GetEnumerator();
                        var ok = it.MoveNext();
                        Ixtarex.Log.ErrorWhen(!ok, "RopeTemplates has no value!");
                    }

                    yield return it.Current;
                }
            }
        }

        /// <summary>
        /// A segment whose id is not a campaign location is always shown. A location segment is
        /// hidden only when its event is neither active now nor one the player took part in.
        /// </summary>
        private bool CanShowSegment(string segmentId)
        {
            var sideProgressManager = GameApplication.Instance.World.GetGlobalComponent<SideProgress.SideProgressManager>();
            var campaignDataTable = GameApplication.Instance.World.GetGlobalComponent<CampaignDataTable>();

            if (campaignDataTable.LocationsByID.TryGetValue(segmentId, out var locationData))
            {
                var eventName = locationData.GetEventName();
                if (!sideProgressManager.IsEventActiveNow(eventName) && !sideProgressManager.HasParticipatedInEvent(eventName))
                    return false;
            }

            return true;
        }
    }
}
