// Part of the game server stand-in: what it keeps of one credential (Data/Save/Server/profiles/<credential>.json).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Server
{
	public sealed class Profile
	{
		public string Credential { get; set; }
		public JObject Save { get; set; }
		public long TimeToken { get; set; }
		public DateTime FirstLoginDay { get; set; }
		public int LastDailyRewardDay { get; set; } = -1;
		public int Score { get; set; }
		public string DisplayName { get; set; }
		public string Avatar { get; set; }
		public string LotterySetup { get; set; }
		public int PostProgressRound { get; set; }
		public HashSet<string> ClaimedInbox { get; set; } = new HashSet<string>();
		public HashSet<string> RewardedEvents { get; set; } = new HashSet<string>();
		public HashSet<string> SyncedTransactions { get; set; } = new HashSet<string>();
		public HashSet<string> Compensations { get; set; } = new HashSet<string>();
		public List<string> DeepLinks { get; set; } = new List<string>();
	}
}
