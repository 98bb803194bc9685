/*
 * Models one slot on the photo wall, whose kind is fixed by the constructor used: a pair of
 * stories, a segment reward, or a segment-name header. Every kind carries its segment id. Kinds
 * are told apart by IsReward and IsSegmentName, and a story slot is one where both are false.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Rewards;

namespace Game.PhotoWall
{
    public class PhotoWallEntry
    {
        public readonly Story Left;
        public readonly Story Right;
        public readonly PhotoWallSegmentReward Reward;
        public readonly string SegmentId;

        public bool IsReward => Reward != null;
        public bool IsSegmentName { get; private set; }

        public PhotoWallEntry(string segmentId, Story left, Story right)
        {
            Left = left;
            Right = right;
            Reward = null;
            SegmentId = segmentId;
        }

        public PhotoWallEntry(string segmentId, PhotoWallSegmentReward reward)
        {
            Left = null;
            Right = null;
            Reward = reward;
            SegmentId = segmentId;
        }

        public PhotoWallEntry(string segmentId)
        {
            Left = null;
            Right = null;
            Reward = null;
            SegmentId = segmentId;
            IsSegmentName = true;
        }

        /// <summary>
        /// Yields Left then Right, skipping nulls, so a story slot gives one or two stories and the
        /// other kinds give none.
        /// </summary>
        public IEnumerable<Story> EnumerateStories()
        {
            if (Left != null)
            {
                yield return Left;
            }

            if (Right != null)
            {
                yield return Right;
            }
        }

        /// <summary>
        /// Reads Reward directly, so it is meant for entries where IsReward is true.
        /// </summary>
        public IEnumerable<QuantifiedReward> GetQuantifiedRewards()
        {
            return Reward.RewardPoolData.Select(poolData => QuantifiedReward.Convert(poolData));
        }
    }
}
