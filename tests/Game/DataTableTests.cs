using System.Linq;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Xunit;

namespace Tests.Game
{
	public class DataTableTests
	{
		[Fact]
		public void LevelsWorkbookBuildsTheMainLineInLevelOrderWithTutorialRows()
		{
			var world = TestApp.Start().World;
			world.GetGlobalComponent<LevelDataTable>().Reload();
			var line = world.GetGlobalComponent<LevelManager>().MainLevelLine;

			Assert.Equal(new[] { "Levels/Tutorial_001", "Levels/Level_002", "Levels/Level_003", "Levels/Level_004" }, line.Levels.Select(l => l.Id));
		}

		[Fact]
		public void BlankCellsKeepTheirDefaultAndListCellsSplit()
		{
			var world = TestApp.Start().World;
			var currencies = world.GetGlobalComponent<EconomyDataTable>().CurrenciesData;
			var config = world.GetGlobalComponent<ConfigDataTable>().Config;

			Assert.Equal(long.MaxValue, currencies[CurrencyType.Gold].MaxLimit);
			Assert.Equal(5, currencies[CurrencyType.Life].MaxLimit);
			Assert.Equal(1800, currencies[CurrencyType.Life].GenerationTime);
			Assert.Equal(new[] { "C_Minnie", "C_Mickey" }, config.NotificationPopUpAfterCharacterUnlock);
		}

		[Fact]
		public void GlobalComponentsCreatedOnDemandGetTheirSettings()
		{
			var world = TestApp.Start().World;

			Assert.Equal("Design/Credits.xls", world.GetGlobalComponent<CreditsDataTable>().DatabasePath);
			Assert.Equal("127.0.0.1", world.GetGlobalComponent<EasyOnlineComponent>().LocalHost);
		}
	}
}
