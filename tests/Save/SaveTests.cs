using System.IO;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Online;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Save
{
	public class SaveTests
	{
		static string SaveFile => Path.Combine(GlfStream.SavePath, "PlayerSave");

		// The start loads the save and marks it loaded after every post-start; the server's HESTIA_CONFIG then stamps the
		// client version, without which nothing is written.
		internal static (PlayerSaveStorage storage, PlayerSave save) LoadedSave()
		{
			var world = TestApp.Start().World;
			var storage = world.GetGlobalComponent<PlayerSaveStorage>();
			var save = world.GetGlobalComponent<PlayerSave>();
			TestApp.Tick(2);
			if (!storage.IsLoaded)
				storage.OnSaveLoaded.Invoke();
			save.UpdateClientId();
			return (storage, save);
		}

		// Tests that clear the profile put it back as the next start would load it, so that the tests after them run on it.
		internal static void RestoreProfile(PlayerSaveStorage storage, JToken snapshot)
		{
			File.WriteAllText(SaveFile, snapshot.ToString());
			storage.Load();
			if (!storage.IsLoaded)
				storage.OnSaveLoaded.Invoke();
			foreach (var component in TestApp.Start().World.Root.AllComponents.OfType<IPermanentComponent>().ToList())
				storage.Deserialize(component);
		}

		internal static void Deliver(ENetworkMessageType type, JToken value, int frames = 3)
		{
			var dispatcher = TestApp.Start().World.GetGlobalComponent<MessageDispatcherComponent>();
			TestApp.Tick();
			var msg = (MessageJsonParam)dispatcher.CreateMessage(type);
			msg.Value = value;
			dispatcher.IncommingMessages.Enqueue(msg);
			TestApp.Tick(frames);
		}

		[Fact]
		public void ProgressSerializedToThePlayerSaveFileIsThereAgainOnTheNextLoad()
		{
			var (storage, save) = LoadedSave();
			save.SaveData.ConsecutiveWins++;
			int wins = save.SaveData.ConsecutiveWins;

			Assert.True(storage.SerializeAll());
			Assert.Contains("PlayerSave", File.ReadAllText(SaveFile));

			save.Clear();
			Assert.True(storage.Load());
			storage.Deserialize(save);
			Assert.Equal(wins, save.SaveData.ConsecutiveWins);
		}

		[Fact]
		public void ACorruptSaveLoadsAsAnEmptySave()
		{
			var (storage, _) = LoadedSave();
			storage.SerializeAll();
			File.WriteAllText(SaveFile, "{ not a save");

			// The next start's storage reads the file when it is created.
			var next = TestApp.Start().World.CreateObject(name: "nextStart").AddComponent<PlayerSaveStorage>();
			try
			{
				Assert.True(next.Empty);
			}
			finally
			{
				next.GameObject.Destroy();
			}

			Assert.True(storage.SerializeAll());
			Assert.True(storage.Load());
			Assert.False(storage.Empty);
		}

		[Fact]
		public void TheServersSaveReplacesTheLocalOneAndRestartsTheProfile()
		{
			var (storage, save) = LoadedSave();
			var profile = storage.GetSaveSnapshot();
			var world = TestApp.Start().World;
			GameRestartEventArgs restart = null;
			System.Action<GameRestartEventArgs> onRestart = args => restart = args;
			var events = world.GetGlobalComponent<EventManager>();
			// Only the request is checked: the UI's restart of the one application would disturb the other tests.
			var handlers = events.OnGameRestart;
			events.OnGameRestart = onRestart;
			try
			{
				var remote = new JObject { ["PlayerSave"] = new JObject {
					["uuid"] = (string)storage.GetToken("PlayerSave.uuid"),
					["client_id"] = world.GetGlobalComponent<PlayerSave>().SaveData.ClientId,
					["ConsecutiveWins"] = 42 } };
				Deliver(ENetworkMessageType.USER_SAVE, remote);

				Assert.Equal(EventManager.GameRestartCause.ProfileReload, restart?.RestartCause);
				Assert.Equal(42, (int)storage.GetToken("PlayerSave.ConsecutiveWins"));
				Assert.Contains("42", File.ReadAllText(SaveFile));

				// The restart loads the main menu, whose start loads the profile again.
				var load = world.GetGlobalComponent<global::Game.Levels.LevelManager>().LoadMainMenu();
				for (int i = 0; i < 10 && !(load.IsCompleted && storage.IsLoaded); i++)
					TestApp.Tick();
				Assert.True(storage.IsLoaded);
				Assert.Equal(42, save.SaveData.ConsecutiveWins);
			}
			finally
			{
				events.OnGameRestart = handlers;
				RestoreProfile(storage, profile);
			}
		}

		[Fact]
		public void AProfileThatUsedUpItsItemsGetsNoStartingItemsWhenItStartsAgain()
		{
			var (storage, _) = LoadedSave();
			var world = TestApp.Start().World;
			var inventory = world.GetGlobalComponent<Inventory>();
			var profile = storage.GetSaveSnapshot();
			var events = world.GetGlobalComponent<EventManager>();
			var handlers = events.OnGameRestart;
			events.OnGameRestart = args => { };
			// a starting stock in the economy workbook (the shipped one lists none)
			var tables = world.GetGlobalComponent<EconomyDataTable>().Database.Tables;
			tables["StartingInventory"] = new Database.Table("StartingInventory", new[] { "Id", "Amount" }, new[] { new object[] { "BoosterHammer", 2 } });
			// the server's copy of the profile, then the main menu's load starts the profile again
			void StartAgain(JObject save)
			{
				save["PlayerSave"] = new JObject { ["uuid"] = (string)storage.GetToken("PlayerSave.uuid"), ["client_id"] = world.GetGlobalComponent<PlayerSave>().SaveData.ClientId };
				Deliver(ENetworkMessageType.USER_SAVE, save);
				var load = world.GetGlobalComponent<global::Game.Levels.LevelManager>().LoadMainMenu();
				for (int i = 0; i < 10 && !(load.IsCompleted && storage.IsLoaded); i++)
					TestApp.Tick();
				Assert.True(storage.IsLoaded);
			}
			try
			{
				StartAgain(new JObject { ["Inventory"] = new JObject { ["items"] = new JObject() } });
				Assert.Empty(inventory.Items);
				// a profile that never had an inventory gets the starting stock
				StartAgain(new JObject());
				Assert.Equal(2, inventory.AmountOf(InventoryItemParser.FromStr("BoosterHammer")));
			}
			finally
			{
				tables.Remove("StartingInventory");
				events.OnGameRestart = handlers;
				RestoreProfile(storage, profile);
			}
		}

		[Fact]
		public void DeleteProgressRemovesTheFileAndTheDataInMemory()
		{
			var (storage, save) = LoadedSave();
			save.SaveData.ConsecutiveWins++;
			var profile = storage.GetSaveSnapshot();
			Assert.True(File.Exists(SaveFile));

			storage.DeleteProgress();

			Assert.False(File.Exists(SaveFile));
			Assert.True(storage.Empty);
			Assert.Equal(0, save.SaveData.ConsecutiveWins);
			Assert.False(storage.IsLoaded);
			RestoreProfile(storage, profile);
		}
	}
}
