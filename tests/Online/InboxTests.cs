/*
 * Checks that a system gift pushed in a READ_INBOX_ACK lands in the Inbox and is paid into the
 * Economy exactly once when claimed. GoldGift builds that message's JSON: one Gift entry granting
 * the given gold and one hammer booster.
 */
using System.Linq;
using Game;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Newtonsoft.Json.Linq;
using Tests.Save;
using UserInterface.MainMenuCommands;
using Xunit;

namespace Tests.Online
{
	public class InboxTests
	{
		static JObject GoldGift(string id, int gold) => new JObject {
			["system"] = new JArray(new JObject {
				["id"] = id, ["type"] = "Gift", ["message"] = "UI.TunaGiftText",
				["gifts"] = new JObject { ["Add_Gold"] = gold, ["Item_BoosterHammer"] = 1 } }) };

		[Fact]
		public void AGiftPushedByTheServerIsGivenOnceWhenClaimed()
		{
			var (_, save) = SaveTests.LoadedSave();
			var world = TestApp.Start().World;
			var inbox = world.GetGlobalComponent<Inbox>();
			var economy = world.GetGlobalComponent<Economy>();
			// The id is unique on each run, so gifts left in the shared saved profile by earlier
			// runs never match it.
			string id = "gift-" + System.Guid.NewGuid().ToString("N");

			SaveTests.Deliver(ENetworkMessageType.READ_INBOX_ACK, GoldGift(id, 100));
			Assert.Contains(inbox.SystemInbox, m => m.id == id);

			// The start-up popup queue shows it as a compensation popup whose Accept claims it.
			var command = new HandleTunaGiftCompensation();
			Assert.True(command.CanExecute());

			long gold = economy.GetBalance(CurrencyType.Gold);
			// Claiming pays the 100 gold and removes the message; the balance is compared with the
			// value read just before.
			inbox.ClaimMessage(id);
			Assert.Equal(gold + 100, economy.GetBalance(CurrencyType.Gold));
			Assert.DoesNotContain(inbox.SystemInbox, m => m.id == id);

			// A second claim and an empty inbox from the server must both leave the balance at
			// gold + 100.
			inbox.ClaimMessage(id);
			SaveTests.Deliver(ENetworkMessageType.READ_INBOX_ACK, new JObject { ["system"] = new JArray() });
			Assert.Equal(gold + 100, economy.GetBalance(CurrencyType.Gold));
		}
	}
}
