using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Ixtarex.CaptainPlanet;
using Newtonsoft.Json.Linq;
using Tests.Save;
using UserInterface.MainMenuCommands;
using Xunit;

namespace Tests.Online
{
	public class RemoteConfigTests
	{
		[Fact]
		public void ACompensationPointcutGivesItsGiftsAndIsShownAsAPopup()
		{
			SaveTests.LoadedSave();
			var world = TestApp.Start().World;
			var economy = world.GetGlobalComponent<Economy>();
			var command = new ShowSavedPointcuts();
			long gold = economy.GetBalance(CurrencyType.Gold);

			SaveTests.Deliver(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, new JObject {
				["announcement"] = false, ["msg"] = "UI.CompensationTitle|UI.CompensationText",
				["gifts"] = new JArray(new JObject { ["item"] = "Gold", ["quantity"] = 50 }) });

			Assert.Equal(gold + 50, economy.GetBalance(CurrencyType.Gold));
			Assert.True(command.CanExecute());
			var pointcut = world.GetGlobalComponent<PointcutHandler>().GetSavedPointcut();
			command.Dispose();
			Assert.Equal(PointcutType.COMPENSATION, pointcut.pointcutType);
			Assert.Equal(50, pointcut.rewards.Single().Amount);
			Assert.False(command.CanExecute());
		}

		[Fact]
		public void AnAnnouncementPointcutIsShownAsAnAnnouncement()
		{
			var world = TestApp.Start().World;
			var handler = world.GetGlobalComponent<PointcutHandler>();

			SaveTests.Deliver(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, new JObject { ["announcement"] = true, ["msg"] = "UI.News" });

			var pointcut = handler.GetSavedPointcut();
			Assert.Equal(PointcutType.ANNOUNCEMENT, pointcut.pointcutType);
			Assert.Null(pointcut.rewards);
			Assert.Equal("UI.News", pointcut.message);
		}
	}
}
