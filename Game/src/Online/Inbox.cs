/*
 * Keeps the user and system inbox lists in persistent save data and applies the gifts that mails
 * carry. ReadInboxHandler takes a JSON network message with "user" and "system" arrays, turns each
 * entry into an InboxMessage, and ignores it if its id is already in that list. Immediate mails
 * are claimed on arrival, and the rest are stored until ClaimMessage(id) is called. Claiming
 * applies an unprocessed mail's effects by type, which can change the level, currencies,
 * inventory, the age-gate flag or the saved data center. It then sends CLAIM_INBOX_MESSAGE with
 * the id, and the save is serialized after each change.
 */
using Game.Boosters;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Items.AdTokens;
using Game.Levels;
using Game.Rewards;
using Game.SaveData;
using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Online
{
	[Component("Online/Inbox", false)]
	public class Inbox : PermanentComponent<InboxSaveData>
	{
		public List<InboxMessage> SystemInbox { get => SaveData.SystemInbox; }

		/// <summary>
		/// Returns the number of array entries, including duplicates and entries that produce no
		/// message. For example, 2 user mails and 1 system mail return 3 even if all three are
		/// already known. It serializes the save whenever inboxJson is non-null.
		/// </summary>
		private int AdditiveLoad(JObject inboxJson)
		{
			if (inboxJson == null)
				return 0;
			int result = 0;
			if (inboxJson.GetValue("user") is JArray userMailbox)
			{
				result += userMailbox.Count;
				foreach (var mail in userMailbox)
				{
					HandleMail(mail, SaveData.UserInbox);
				}
			}

			if (inboxJson.GetValue("system") is JArray systemMailbox)
			{
				result += systemMailbox.Count;
				foreach (var mail in systemMailbox)
				{
					HandleMail(mail, SaveData.SystemInbox);
				}
			}
			World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
			return result;
		}

		private void HandleMail(JToken mail, List<InboxMessage> inbox)
		{
			// ProcessMessage later casts with "as", so a message that is not the expected subtype
			// reaches its handler as null and is ignored.
			InboxMessage msg = mail.ToObject<InboxMessage>();
			if (msg == null)
			{
				return;
			}
			// Duplicates are detected by id within the target list only.
			if (!inbox.Any(m => m.id == msg.id))
			{
				if (msg.Immediate)
				{
					ClaimMessage(msg);
					World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
				}
				else
					inbox.Add(msg);
			}
		}

		public void ReadInboxHandler(NetworkMessage msg)
		{
			JToken value = ((MessageJsonParam)msg).Value;
			// A value that is not a JObject gives null, and AdditiveLoad then returns 0.
			int count = AdditiveLoad(value as JObject);

			if (count > 0)
			{
				// The dirtiness counter is bumped only when the payload contained at least one
				// entry.
				GameApplication.Instance.World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
			}
		}
		public void ClaimMessage(String id)
		{
			// The system inbox is searched before the user inbox. Only the first match is claimed,
			// and an unknown id does nothing.
			for (int i = 0; i < SaveData.SystemInbox.Count; i++)
			{
				if (SaveData.SystemInbox[i].id == id)
				{
					ClaimMessage(SaveData.SystemInbox[i]);
					SaveData.SystemInbox.RemoveAt(i);
					World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
					return;
				}
			}

			for (int i = 0; i < SaveData.UserInbox.Count; i++)
			{
				if (SaveData.UserInbox[i].id == id)
				{
					ClaimMessage(SaveData.UserInbox[i]);
					SaveData.UserInbox.RemoveAt(i);
					World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
					return;
				}
			}
		}
		private void ClaimMessage(InboxMessage msg)
		{
			// The processed flag skips the local effects, but the claim is still sent to the
			// server.
			if (!msg.processed)
			{
				ProcessMessage(msg);
			}
			TypedNetworkMessage<String>.Send(ENetworkMessageType.CLAIM_INBOX_MESSAGE, msg.id);
		}
		private void ProcessMessage(InboxMessage msg)
		{
			if (msg.msgType == InboxMessageType.TunaGift)
			{
				ProcessTunaGift(msg as TunaInboxMessage);
			}
			else if (msg.msgType == InboxMessageType.AlterDataCenter)
			{
				ProcessDataCenterGift(msg as DataCenterMessage);
			}
		}

		private void ProcessDataCenterGift(DataCenterMessage msg)
		{
			if (msg == null)
				return;

			if (msg.action == DataCenterMessage.DataCenterMessageAction.Switch)
			{
				GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().Gaia_SetSavedDataCenter(msg.dataCenterName);
			}
			else if (msg.action == DataCenterMessage.DataCenterMessageAction.Reset)
			{
				GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().Gaia_ResetSavedDataCenter();
			}
		}

		private void ProcessTunaGift(TunaInboxMessage msg)
		{
			if (msg == null) return;

			// A ResetProgress key anywhere in the gift stops the whole gift, so none of its other
			// entries are applied.
			if (msg.gifts.ContainsKey(TunaGiftCommand.ResetProgress.ToString()))
			{
				return;
				// unsupported for now
			}

			foreach (var gift in msg.gifts)
			{
				// Keys are split at the first underscore: "Add_Gold" gives command "Add" and param
				// "Gold", and "Add_C_x" gives "Add" and "C_x". A key with no underscore becomes
				// the command with an empty param.
				int separator = gift.Key.IndexOf('_');
				string command = gift.Key;
				string param = "";
				if (separator != -1)
				{
					command = gift.Key.Substring(0, separator);
					param = gift.Key.Substring(separator + 1);
				}

				TunaGiftCommand commandEnum = TunaGiftCommand.Unknown;
				// TryParse is case-sensitive here. On failure it overwrites commandEnum with the
				// enum's zero value rather than leaving Unknown in place.
				System.Enum.TryParse<TunaGiftCommand>(command, out commandEnum);

				switch (commandEnum)
				{
					case TunaGiftCommand.ResetProgress:
						// unsupported, we have 0 information about anything here...
						break;
					case TunaGiftCommand.SetLevel:
						// The long gift value is cast to int to use as the level.
						int level = (int)gift.Value;
						World.GetGlobalComponent<LevelManager>().ForceSetLevelsCompleted(level);
						World.GetGlobalComponent<EventManager>().OnLevelChanged?.Invoke(level);
						break;
					case TunaGiftCommand.Unknown:
						break;
					case TunaGiftCommand.Add:
						HandleTunaAdd(gift, param);
						break;
					case TunaGiftCommand.Reset:
						var currency = World.GetGlobalComponent<Components.Economy>();
						if (currency == null)
							break;
						// Reset spends the whole balance or removes every item of that booster
						// type. An unrecognised param changes nothing, but tracking below still
						// fires.
						switch (param)
						{
							case "Gold":
								currency.Spend(CurrencyType.Gold, currency.GetBalance(CurrencyType.Gold));
								break;
							case "ActionPoint":
								currency.Spend(CurrencyType.ActionPoint, currency.GetBalance(CurrencyType.ActionPoint));
								break;
							case "BoosterRocket":
								World.GetGlobalComponent<Inventory>()?.RemoveAllItem(new BoosterRocket());
								break;
							case "BoosterBomb":
								World.GetGlobalComponent<Inventory>()?.RemoveAllItem(new BoosterBomb());
								break;
							case "BoosterDiscoBall":
								World.GetGlobalComponent<Inventory>()?.RemoveAllItem(new BoosterDiscoBall());
								break;
							case "BoosterHammer":
								World.GetGlobalComponent<Inventory>()?.RemoveAllItem(new BoosterHammer());
								break;
							default:
								break;
						}
						World.GetGlobalComponent<Tracking.GameTrackingComponent>().OnInventoryStatusChanged(Tracking.GameTrackingComponent.InventoryTrigger.CC_MESSAGE);
						break;
					case TunaGiftCommand.ResetAgeGate:
						var localStorage = World.GetGlobalComponent<EncryptableLocalStorageComponent>();
						// Only sets the flag; the reset itself happens wherever the flag is read.
						localStorage.ForceResetAgeGate = true;
						break;
				}
			}
		}

		private void HandleTunaAdd(KeyValuePair<string, long> gift, string param)
		{
			var inventory = World.GetGlobalComponent<Inventory>();
			// A "C_" param is matched against character ids as the full string. A found character
			// is added once, whatever the gift value.
			if (param.StartsWith("C_"))
			{
				var rewardFacade = World.GetGlobalComponent<RewardFacade>();
				var characters = World.GetGlobalComponent<CharacterDataTable>().Characters.Values;
				var character = characters.Where(c => c.Id == param).FirstOrDefault();
				if (character != null)
				{
					inventory.AddItem(character);
				}
			}
			else
			{
				switch (param)
				{
					case "Gold":
						World.GetGlobalComponent<Components.Economy>()?.Gain(CurrencyType.Gold, gift.Value);
						break;
					case "ActionPoint":
						World.GetGlobalComponent<Components.Economy>()?.Gain(CurrencyType.ActionPoint, gift.Value);
						break;
					case "InfiniteLife1":
					case "InfiniteLife2":
					case "InfiniteLife3":
					case "InfiniteLife4":
					case "InfiniteLife5":
					case "InfiniteLife6":
					case "TLEInfiniteLife1":
					case "TLEInfiniteLife2":
					case "TLEInfiniteLife3":
					case "TLEInfiniteLife4":
					case "TLEInfiniteLife5":
					case "TLEInfiniteLife6":
						var lifeMan = World.GetGlobalComponent<Components.LifeManager>();
						// The life reward is parsed from the param name and added with the gift
						// value cast to int.
						IReward r = lifeMan?.Parse(param);
						lifeMan?.Add(r, (int)gift.Value);
						break;
					case "BoosterRocket":
						inventory.AddItem(new BoosterRocket(), (int)gift.Value);
						break;
					case "BoosterBomb":
						inventory.AddItem(new BoosterBomb(), (int)gift.Value);
						break;
					case "BoosterDiscoBall":
						inventory.AddItem(new BoosterDiscoBall(), (int)gift.Value);
						break;
					case "BoosterHammer":
						inventory.AddItem(new BoosterHammer(), (int)gift.Value);
						break;
					case "lottery_token":
						inventory.AddItem(new LotteryToken(), (int)gift.Value);
						break;
					case "random_booster_token":
						inventory.AddItem(new RandomBoosterToken(), (int)gift.Value);
						break;
					case "BoosterSkillCharge":
						inventory.AddItem(new BoosterSkillCharge(), (int)gift.Value);
						break;
					case "BoosterRearrange":
						inventory.AddItem(new BoosterRearrange(), (int)gift.Value);
						break;
					case "BoosterRowClearer":
						inventory.AddItem(new BoosterRowClearer(), (int)gift.Value);
						break;
					case "BoosterColumnClearer":
						inventory.AddItem(new BoosterColumnClearer(), (int)gift.Value);
						break;
					default:
						break;
				}
			}

			// Tracking fires for every Add, including params that matched nothing.
			World.GetGlobalComponent<Tracking.GameTrackingComponent>().OnInventoryStatusChanged(Tracking.GameTrackingComponent.InventoryTrigger.CC_MESSAGE);
		}
	}
}
