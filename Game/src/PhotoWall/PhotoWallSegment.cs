/*
 * Turns one segment row of a location's photo wall table into wall entries. The constructor
 * creates a Story for each POI row in the PhotoWallSegments table with the same segment id, in
 * table order. It also builds a completion reward when the row names a reward pool.
 * ToPhotoWallEntries yields the stories paired into entries, preceded by a name entry or followed
 * by the reward entry.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.PhotoWall
{
    public class PhotoWallSegment
    {
        IReadOnlyList<Story> Stories { get; }
        string SegmentId { get; }
        PhotoWallSegmentReward CompletitionReward { get; }

        public PhotoWallSegment(PhotoWallLocationData photoWallLocationData)
        {
            var progressionComponent = GameApplication.Instance.World.GetGlobalComponent<Progression>();
            // A null or empty pool name means no reward, which makes ToPhotoWallEntries emit a
            // name entry instead.
            CompletitionReward = string.IsNullOrEmpty(photoWallLocationData.RewardPool)
                ? null
                : new PhotoWallSegmentReward(photoWallLocationData.RewardPool);

            SegmentId = photoWallLocationData.SegmentId;
            var photowallDataTable = GameApplication.Instance.World.GetGlobalComponent<PhotoWallDataTable>();
            var photoWallSegmentsDataTable = photowallDataTable
                .GetTable<GenericListTable<PhotoWallSegmentData>>("PhotoWallSegments");

            Stories = photoWallSegmentsDataTable.Table
                .Where(segData => segData.SegmentId == photoWallLocationData.SegmentId)
                .Select(segData => progressionComponent.CreateStory(segData.POI))
                .ToList();
        }

        public IEnumerable<PhotoWallEntry> ToPhotoWallEntries()
        {
            using (var it = Stories.GetEnumerator())
            {
                // The name header appears only for segments without a reward; a rewarded segment
                // ends with its reward entry instead.
                if (CompletitionReward == null)
                    yield return new PhotoWallEntry(SegmentId);

                while (it.MoveNext())
                {
                    var left = it.Current;

                    // Stories are taken two at a time; an odd count leaves the last entry with a
                    // null right side.
                    var hasRight = it.MoveNext();
                    var right = hasRight ? it.Current : null;

                    var isTransport = right != null && right.POIAndCustomization.POI.Type == CampaignDataTable.PoiType.Transport;
                    // A transport story on the right gets its own entry after the left one alone,
                    // so stories A, T give entries (A) and (T) rather than (A, T).
                    if (isTransport)
                    {
                        yield return new PhotoWallEntry(SegmentId, left, null);
                        yield return new PhotoWallEntry(SegmentId, right, null);
                    }
                    else
                    {
                        yield return new PhotoWallEntry(SegmentId, left, right);
                    }
                }

                if (CompletitionReward != null)
                {
                    yield return new PhotoWallEntry(SegmentId, CompletitionReward);
                }
            }
        }
    }

    public class PhotoWallSegmentReward
    {
        public DailyLogin.RewardImageData ImageData { get; }
        public IReadOnlyList<DataTables.RewardPoolData> RewardPoolData { get; }

        /// <summary>
        /// Image data and pool data are both looked up by the pool table name; RewardPoolData is
        /// null when the daily login table component is absent.
        /// </summary>
        public PhotoWallSegmentReward(string rewardPoolTableName)
        {
            ImageData = new DailyLogin.RewardImageData(rewardPoolTableName);
            RewardPoolData =
                GameApplication.Instance.World.GetGlobalComponent<DailyLoginDataTable>()
                    ?.GetRewardPoolData(rewardPoolTableName);
        }
    }
}
