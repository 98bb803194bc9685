// Part of the game server stand-in: one game connection. The game sends its credential (UTF-8, NUL-terminated), then
// messages; replies to the game's RPCs carry the request's index as their RPC key, pushes carry key 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Game.Online;
using Newtonsoft.Json.Linq;

namespace Server
{
	public sealed class Session
	{
		readonly GameServer server;
		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly Random random = new Random();
		uint messageIndex;
		string credential = "";
		Profile profile;
		JObject pendingLogin;
		uint pendingTimeTokenIndex;
		long pendingTimeToken;

		public Session(GameServer server, TcpClient client)
		{
			this.server = server;
			this.client = client;
			stream = client.GetStream();
		}

		public void Close() => client.Close();

		public async Task Run()
		{
			try
			{
				credential = await ReadCredential().ConfigureAwait(false) ?? "";
				if (credential == "")
					return;
				server.Write($"connection from {credential}");
				Frame frame;
				while ((frame = await Wire.ReadAsync(stream).ConfigureAwait(false)) != null)
				{
					lock (server.Sync)
						Handle(frame);
				}
			}
			catch (Exception e)
			{
				server.Write($"{credential}: {e.GetType().Name}: {e.Message}");
			}
			finally
			{
				client.Close();
				if (credential != "")
					server.Write($"{credential} disconnected");
			}
		}

		// The credential line; null at the end of the stream or for the game's internet probe (an HTTP GET of EveUrl),
		// which is answered 200 as the federation would.
		async Task<string> ReadCredential()
		{
			var bytes = new List<byte>();
			var one = new byte[1];
			while (true)
			{
				if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0)
					return null;
				if (one[0] == 0)
					return Encoding.UTF8.GetString(bytes.ToArray());
				bytes.Add(one[0]);
				if (bytes.Count >= 4 && Encoding.ASCII.GetString(bytes.ToArray(), 0, 4) == "GET " && Encoding.ASCII.GetString(bytes.ToArray()).EndsWith("\r\n\r\n"))
				{
					var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					await stream.WriteAsync(answer, 0, answer.Length).ConfigureAwait(false);
					server.Write("internet probe answered");
					return null;
				}
			}
		}

		uint Send(ENetworkMessageType type, byte[] payload, uint rpcKey = 0)
		{
			uint index = ++messageIndex;
			var bytes = Wire.Encode(type, index, rpcKey, payload);
			try
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
			}
			server.Write($"-> {type}{(rpcKey != 0 ? $" (reply to #{rpcKey})" : "")} {Describe(Wire.Decode(payload))}");
			return index;
		}

		static string Describe(object value)
		{
			var text = value is JToken token ? token.ToString(Newtonsoft.Json.Formatting.None) : value?.ToString() ?? "";
			return text.Length > 200 ? text.Substring(0, 200) + "..." : text;
		}

		void Handle(Frame frame)
		{
			var value = frame.Value;
			server.Write($"<- {frame.Type} #{frame.Index}{(frame.RpcKey != 0 ? $" (answer to #{frame.RpcKey})" : "")} {Describe(value)}");
			switch (frame.Type)
			{
				case ENetworkMessageType.LOGIN_START:
					Login((JObject)value);
					break;
				case ENetworkMessageType.ACCOUNT_CONFLICT_ANSWER:
					AccountConflictAnswered((long)value);
					break;
				case ENetworkMessageType.TIME_TOKEN_ACK:
					if (frame.RpcKey == pendingTimeTokenIndex && profile != null)
					{
						profile.TimeToken = pendingTimeToken;
						server.SaveProfile(profile);
					}
					break;
				case ENetworkMessageType.USER_SAVE:
					profile.Save = (JObject)value;
					server.SaveProfile(profile);
					server.Write($"{credential}: save stored ({profile.Save.ToString().Length} chars)");
					Send(ENetworkMessageType.USER_SAVE_ACK, Wire.None(), frame.Index);
					break;
				case ENetworkMessageType.HEART_BEAT:
					Send(ENetworkMessageType.HEART_BEAT, Wire.None(), frame.Index);
					break;
				case ENetworkMessageType.APPLY_HESTIA_CONFIG:
					Send(ENetworkMessageType.APPLY_HESTIA_CONFIG_ACK, Wire.Long(0), frame.Index);
					break;
				case ENetworkMessageType.CHECK_DAILY_REWARD:
					// sent by the game as a plain message: its answer is a push
					Send(ENetworkMessageType.CHECK_DAILY_REWARD_ACK, Wire.Json(DailyReward()));
					break;
				case ENetworkMessageType.LEVEL_END:
					LevelEnd((JObject)value);
					Send(ENetworkMessageType.LEVEL_END_ACK, Wire.None(), frame.Index);
					Send(ENetworkMessageType.NEED_OFFLINE_SAVE, Wire.None());
					break;
				case ENetworkMessageType.GET_TOP_LEADERBOARD:
					Send(ENetworkMessageType.GET_TOP_LEADERBOARD_ACK, Wire.Json(Leaderboard((JObject)value)), frame.Index);
					break;
				case ENetworkMessageType.GET_POST_PROGRESS_LEVELS:
					Send(ENetworkMessageType.GET_POST_PROGRESS_LEVELS_ACK, Wire.Json(PostProgressLevels((long)value)), frame.Index);
					break;
				case ENetworkMessageType.SPIN_THE_WHEEL:
					SpinTheWheel(frame.Index);
					break;
				case ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN:
					RandomBooster(frame.Index);
					break;
				case ENetworkMessageType.SYNC_TRANSACTION:
					Send(ENetworkMessageType.SYNC_TRANSACTION_ACK, Wire.Json(SyncTransaction((string)value)), frame.Index);
					break;
				case ENetworkMessageType.SYNC_TRANSACTION_SOURCE:
					Send(ENetworkMessageType.SYNC_TRANSACTION_ACK, Wire.Json(SyncTransactionSource((string)value)), frame.Index);
					break;
				case ENetworkMessageType.REWARD_EVENT:
					Send(ENetworkMessageType.REWARD_EVENT_ACK, Wire.Json(RewardEvent((string)value)), frame.Index);
					break;
				case ENetworkMessageType.ADD_DEEP_LINK_PAYLOAD:
					profile.DeepLinks.Add((string)value);
					server.SaveProfile(profile);
					Send(ENetworkMessageType.ADD_DEEP_LINK_PAYLOAD_ACK, Wire.None(), frame.Index);
					break;
				case ENetworkMessageType.READ_INBOX:
					Send(ENetworkMessageType.READ_INBOX_ACK, Wire.Json(Inbox() ?? new JObject()));
					break;
				case ENetworkMessageType.CLAIM_INBOX_MESSAGE:
					profile.ClaimedInbox.Add((string)value);
					server.SaveProfile(profile);
					break;
				case ENetworkMessageType.SET_USER_DISPLAY_NAME:
					profile.DisplayName = (string)value;
					server.SaveProfile(profile);
					break;
				case ENetworkMessageType.SET_USER_AVATAR:
					profile.Avatar = (string)value;
					server.SaveProfile(profile);
					break;
				case ENetworkMessageType.CHANGE_LANGUAGE:
					Send(ENetworkMessageType.CHANGE_LANGUAGE_ACK, Wire.None(), frame.Index);
					break;
				case ENetworkMessageType.POINTCUT_TRIGGERED:
					foreach (var compensation in Compensations((JObject)value))
						Send(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, Wire.Json(compensation));
					break;
			}
		}

		#region Login
		void Login(JObject login)
		{
			profile = server.LoadProfile(credential, out bool created);
			server.SaveProfile(profile);
			server.Write($"login {credential} ({(created ? "new profile" : "known profile")}, save uuid '{login.Value<string>("save_uuid")}', time token {login.Value<long>("time_token")}, dirtiness {login.Value<long>("dirtiness")})");
			pendingLogin = login;
			if (server.StaticData("account_conflict.json") is JToken question)
			{
				Send(ENetworkMessageType.ACCOUNT_CONFLICT_QUESTION, Wire.Json(question));
				return;
			}
			FinishLogin(null);
		}

		// 2: the game takes the server's save, 3: the game keeps its own.
		void AccountConflictAnswered(long answer)
		{
			if (pendingLogin != null)
				FinishLogin(answer == 2);
		}

		void FinishLogin(bool? takeRemote)
		{
			var login = pendingLogin;
			pendingLogin = null;
			Send(ENetworkMessageType.LOGIN_STATUS, Wire.Long(0));

			var hestia = new JObject
			{
				["config"] = (server.StaticData("hestia_config.json") ?? new JObject()).ToString(Newtonsoft.Json.Formatting.None),
				["slot"] = login.Value<int?>("hestiaSlot") ?? 0,
				["forced"] = false,
			};
			bool sameLine = profile.Save != null && login.Value<long>("time_token") == profile.TimeToken;
			if (profile.Save != null && (takeRemote == true || takeRemote == null && !sameLine))
			{
				// the game's save is not the line the server holds: the server's save wins and the game restarts on it
				var save = (JObject)profile.Save.DeepClone();
				if (save["PlayerSave"] is JObject playerSave)
					playerSave["time_token"] = profile.TimeToken;
				Send(ENetworkMessageType.USER_SAVE, Wire.Json(save));
			}
			else
			{
				pendingTimeToken = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				pendingTimeTokenIndex = Send(ENetworkMessageType.TIME_TOKEN, Wire.Long(pendingTimeToken));
				Send(ENetworkMessageType.HESTIA_CONFIG, Wire.Json(hestia));
				if (profile.Save == null || takeRemote == false || login.Value<long>("dirtiness") > 0)
					Send(ENetworkMessageType.NEED_OFFLINE_SAVE, Wire.None());
			}

			if (server.StaticData("sem_events.json") is JToken events)
				Send(ENetworkMessageType.SEM_EVENTS, Wire.Json(events));
			if (Inbox() is JObject inbox)
				Send(ENetworkMessageType.READ_INBOX_ACK, Wire.Json(inbox));
		}

		// inbox.json without the messages this credential has claimed
		JObject Inbox()
		{
			if (!(server.StaticData("inbox.json") is JObject inbox))
				return null;
			foreach (var box in inbox.Properties().Select(p => p.Value).OfType<JArray>())
				foreach (var mail in box.OfType<JObject>().Where(m => profile.ClaimedInbox.Contains(m.Value<string>("id") ?? "")).ToArray())
					mail.Remove();
			return inbox;
		}
		#endregion

		#region Requests
		// Day counted from the first login; the week's gifts from DailyLogin.xls (DailyRewardsWeekOrder -> week sheet ->
		// the day's Reward pool sheet of Id/Amount rows), once a day.
		JObject DailyReward()
		{
			int dayIndex = (int)(DateTime.UtcNow.Date - profile.FirstLoginDay.Date).TotalDays;
			var answer = new JObject { ["week"] = dayIndex / 7, ["day"] = dayIndex % 7, ["week_type"] = 1 };
			if (profile.LastDailyRewardDay == dayIndex)
				return answer;
			var workbook = server.Design("DailyLogin.xls");
			var weeks = workbook.Sheet("DailyRewardsWeekOrder").Select(r => Workbook.Text(r, "WeekReward")).Where(workbook.HasSheet).ToList();
			if (weeks.Count == 0)
				return answer;
			var week = workbook.Sheet(weeks[Math.Min(dayIndex / 7, weeks.Count - 1)]);
			if (dayIndex % 7 >= week.Count)
				return answer;
			var gifts = new JObject();
			foreach (var row in workbook.Sheet(Workbook.Text(week[dayIndex % 7], "Reward")))
				gifts[Workbook.Text(row, "Id")] = (int)Workbook.Number(row, "Amount");
			answer["gifts"] = gifts;
			profile.LastDailyRewardDay = dayIndex;
			server.SaveProfile(profile);
			return answer;
		}

		void LevelEnd(JObject levelEnd)
		{
			if (levelEnd.Value<int>("level") > 0)
			{
				profile.Score++;
				server.SaveProfile(profile);
			}
		}

		// Every profile's score (levels won), ordered as asked ("asc" or else descending).
		JObject Leaderboard(JObject query)
		{
			string name = query.Value<string>("name") ?? "";
			bool ascending = string.Equals(query.Value<string>("order"), "asc", StringComparison.OrdinalIgnoreCase);
			var profiles = server.AllProfiles().ToList();
			var ordered = ascending ? profiles.OrderBy(p => p.Score) : profiles.OrderByDescending(p => p.Score);
			var entries = ordered.ThenBy(p => p.Credential).Select((p, i) => new JObject
			{
				["id"] = p.Credential,
				["rank"] = i + 1,
				["avatar"] = p.Avatar,
				["display_name"] = p.DisplayName ?? p.Credential,
				["score"] = p.Score,
			}).ToList();
			return new JObject
			{
				["id"] = name,
				["data"] = new JArray(entries.Take(50)),
				["my_entry"] = entries.FirstOrDefault(e => e.Value<string>("id") == credential),
			};
		}

		// For each PostProgressPattern row of Levels.xls, a level of its category among the main line's levels the client has
		// (LevelOrder 1 to mainLevelMax; its post-progress line drops LevelOrder 0), taking the next one on each request.
		JArray PostProgressLevels(long mainLevelMax)
		{
			var workbook = server.Design("Levels.xls");
			var levels = workbook.Sheet("Levels")
				.Where(r => Workbook.Number(r, "LevelOrder") > 0 && Workbook.Number(r, "LevelOrder") <= mainLevelMax)
				.ToList();
			var ids = new JArray();
			foreach (var pattern in workbook.Sheet("PostProgressPattern"))
			{
				var category = Workbook.Text(pattern, "Category");
				var candidates = levels.Where(r => Workbook.Text(r, "PostProgressCategory") == category).Select(r => Workbook.Text(r, "Id")).ToList();
				if (candidates.Count > 0)
					ids.Add(candidates[(profile.PostProgressRound + ids.Count) % candidates.Count]);
			}
			profile.PostProgressRound++;
			server.SaveProfile(profile);
			return ids;
		}

		// A weighted pick among the current setup's rows of RandomRewards.xls/LotteryWheel; the next setup follows in sheet order.
		void SpinTheWheel(uint requestIndex)
		{
			var rows = server.Design("RandomRewards.xls").Sheet("LotteryWheel");
			var setups = rows.Select(r => Workbook.Text(r, "RewardSetup")).Where(s => s != "").Distinct().ToList();
			if (setups.Count == 0)
			{
				// nothing to win: a reply that is not JSON gives the game no reward
				Send(ENetworkMessageType.SPIN_THE_WHEEL, Wire.None(), requestIndex);
				return;
			}
			string setup = setups.Contains(profile.LotterySetup ?? "") ? profile.LotterySetup : setups[0];
			var pick = WeightedPick(rows.Where(r => Workbook.Text(r, "RewardSetup") == setup).ToList(), "RewardChanceWeight");
			profile.LotterySetup = setups[(setups.IndexOf(setup) + 1) % setups.Count];
			server.SaveProfile(profile);
			Send(ENetworkMessageType.SPIN_THE_WHEEL_ACK, Wire.Json(new JObject
			{
				["reward"] = Workbook.Text(pick, "Reward"),
				["amount"] = (int)Workbook.Number(pick, "RewardAmount"),
				["next_setup"] = profile.LotterySetup,
			}), requestIndex);
		}

		// A weighted pick among RandomRewards.xls/RandomBooster rows (Reward, Weight).
		void RandomBooster(uint requestIndex)
		{
			var rows = server.Design("RandomRewards.xls").Sheet("RandomBooster").ToList();
			if (rows.Count == 0)
			{
				Send(ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN, Wire.None(), requestIndex);
				return;
			}
			Send(ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN_ACK, Wire.String(Workbook.Text(WeightedPick(rows, "Weight"), "Reward")), requestIndex);
		}

		Dictionary<string, object> WeightedPick(List<Dictionary<string, object>> rows, string weightColumn)
		{
			double total = rows.Sum(r => Math.Max(0, Workbook.Number(r, weightColumn)));
			double roll = random.NextDouble() * total;
			foreach (var row in rows)
			{
				roll -= Math.Max(0, Workbook.Number(row, weightColumn));
				if (roll < 0)
					return row;
			}
			return rows[rows.Count - 1];
		}

		// The recorded transaction, once per credential; unknown ids answer no items.
		JObject SyncTransaction(string transactionId)
		{
			var recorded = server.Transactions()[transactionId] as JObject;
			if (recorded == null || !profile.SyncedTransactions.Add(transactionId))
				return new JObject();
			server.SaveProfile(profile);
			return recorded;
		}

		// Every recorded transaction of that source not yet synced by this credential, by id.
		JObject SyncTransactionSource(string source)
		{
			var answer = new JObject();
			foreach (var transaction in server.Transactions().Properties())
				if ((transaction.Value as JObject)?.Value<string>("source") == source && profile.SyncedTransactions.Add(transaction.Name))
					answer[transaction.Name] = transaction.Value;
			server.SaveProfile(profile);
			return answer;
		}

		// The "rewards" that sem_events.json gives the event, once; an unknown event answers empty.
		JObject RewardEvent(string eventId)
		{
			var socialEvent = (server.StaticData("sem_events.json") as JArray)?.OfType<JObject>().FirstOrDefault(e => e.Value<string>("id") == eventId);
			if (socialEvent?["rewards"] == null || !profile.RewardedEvents.Add(eventId))
				return new JObject();
			server.SaveProfile(profile);
			return new JObject { ["rewards"] = socialEvent["rewards"] };
		}

		// The compensations of pointcuts.json for the trigger's location ({"<location>": {data}}) whose "data" values the
		// trigger's data holds, each once per credential.
		List<JObject> Compensations(JObject trigger)
		{
			var given = ((server.StaticData("pointcuts.json") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
				.Where(c => trigger[c.Value<string>("location") ?? ""] is JObject data
					&& ((c["data"] as JObject)?.Properties().All(p => JToken.DeepEquals(data[p.Name], p.Value)) ?? true)
					&& profile.Compensations.Add(c.Value<string>("id") ?? ""))
				.ToList();
			if (given.Count > 0)
				server.SaveProfile(profile);
			return given;
		}
		#endregion
	}
}
