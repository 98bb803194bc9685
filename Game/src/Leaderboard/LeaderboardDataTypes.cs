/*
 * Data types for leaderboards as read from server JSON: a user row, a leaderboard of rows plus the
 * client's own entry, and a save form keyed by leaderboard name. LeaderboardData can take a live
 * score for the client and reorder its rows locally, renumbering ranks from one, without asking
 * the server.
 */
using Game.DataTables;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Game.Leaderboard
{
    public class UserData
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("rank")]
        public int Rank { get; set; }

        [JsonProperty("avatar")]
        public string AvatarId { get; private set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; private set; } = string.Empty;

        [JsonProperty("score")]
        public int Score { get; set; }

        public string GetAvatarFilePath(IEnumerable<AvatarData> avatarDatas)
        {
            // Falls back to the first avatar when none matches; with an empty avatar list, First
            // throws.
            AvatarData data = avatarDatas.Where((ad) => ad.UIID == AvatarId).FirstOrDefault();

            if (data == null)
            {
                // Use default avatar
                data = avatarDatas.First();
            }
            return $"Menus/images/Avatars/{data.FileName}";
        }

    }

    public class LeaderboardData
    {
        [JsonProperty]
        public UserData ClientData { get; private set; }

        [JsonProperty]
        public List<UserData> Leaderboard { get; private set; }

        public LeaderboardData()
        {
            Leaderboard = new List<UserData>();
            ClientData = new UserData();
        }

        public LeaderboardData(List<UserData> leaderboardUserData, UserData clientData)
        {
            // Copies the list, so later changes to the caller's list do not reach this
            // leaderboard.
            Leaderboard = leaderboardUserData.ToList();
            ClientData = clientData;
        }

        public bool IsEmpty()
        {
            return Leaderboard.Count == 0;
        }

        public void CacheClientScore(int newScore)
        {
            ClientData.Score = newScore;
            // Matches by id, so a client row that is already listed is updated in place and the
            // list is re-sorted.
            var clientLeaderboardData = Leaderboard.Find((user) => user.Id == ClientData.Id);
            if (clientLeaderboardData != null)
            {
                clientLeaderboardData.Score = newScore;
                ReorderLeaderboardByScore();
                return;
            }

            // Example: with rows scoring 50, 30 and 20 and a new client score of 25, the client is
            // added and sorted to third, and the row with 20 is removed, so the count stays at
            // three. A score that is not above any row leaves the list unchanged.
            if(Leaderboard.Any((ud) => ud.Score < ClientData.Score))
            {
                // This is bad but, we dont have the offline leaderboard and high scores for everyone.
                // This method will be used anyway to try to detect when the clients leadboard position changes.
                // But it does not add that much value while playing.
                Leaderboard.Add(ClientData);
                ReorderLeaderboardByScore();
                Leaderboard.Remove(Leaderboard.Last());
                return;
            }
        }

        private void ReorderLeaderboardByScore()
        {
            // Sorts by score, highest first. List.Sort is not stable, so tied rows may swap
            // places; ranks are then renumbered from one by position.
            Leaderboard.Sort((x, y) => y.Score.CompareTo(x.Score));
            for (int i = 0; i < Leaderboard.Count; i++)
            {
                Leaderboard[i].Rank = i + 1;
            }
        }
    }


    public class LeaderboardSaveData
    {
        [JsonProperty]
        public Dictionary<string, LeaderboardData> LeaderboardsById { get; } = new Dictionary<string, LeaderboardData>();
    }
}
