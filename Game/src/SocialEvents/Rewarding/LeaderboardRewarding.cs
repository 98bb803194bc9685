/*
 * Leaderboard variant of event rewarding: it reads the leaderboard's name, sort order and award
 * table from tournament JSON. It never reports unchecked rewards and copies no progress of its
 * own.
 */
using Game.SocialEvents.Types;
using Newtonsoft.Json.Linq;

namespace Game.SocialEvents.Rewarding
{
    public class LeaderboardRewarding : EventRewarding
    {
        public string LeaderboardName { get; private set; }
        public string LeaderboardOrder { get; private set; }
        public LeaderboardRewards LeaderboardRewards { get; private set; }

        protected override void CopyProgressFrom(EventRewarding other)
        {
        }

        internal override void ReadTournament(JToken tournament)
        {
            JToken leaderboard = tournament["leaderboard"];

            ReadLeaderboard(leaderboard);

            JToken awards = tournament["awards"];
            // The awards token goes to LeaderboardRewards unchanged, including when the key is
            // missing.
            LeaderboardRewards = new LeaderboardRewards(awards);
        }

        public override bool HasUncheckedRewards()
        {
            return false;
        }

        private void ReadLeaderboard(JToken leaderboard)
        {
            LeaderboardName = leaderboard.Value<string>("name");
            LeaderboardOrder = leaderboard.Value<string>("order");
        }
    }
}
