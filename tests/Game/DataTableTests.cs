/*
 * Checks tables the game reads from its design workbooks after the app starts: the main level
 * line, currency and campaign rows with blank and list cells, and settings given to global
 * components created on first request.
 */
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Game.Tutorials;
using Xunit;

namespace Tests.Game
{
	public class DataTableTests
	{
		[Fact]
		public void LevelsWorkbookBuildsTheMainLineInLevelOrderWithTutorialRows()
		{
			var world = TestApp.Start().World;
			// The tutorial rows follow the saved A/B version (the save storage is there from the start).
			world.GetGlobalComponent<PlayerSaveStorage>();
			// A/B version A is set before Reload, so the rebuilt line takes that version's
			// tutorial row and puts Tutorial_001 first.
			world.GetGlobalComponent<TutorialManager>().SaveData.ABVersion = TutorialABTestVersion.A;
			world.GetGlobalComponent<LevelDataTable>().Reload();
			var line = world.GetGlobalComponent<LevelManager>().MainLevelLine;

			Assert.Equal(new[] { "Levels/Tutorial_001", "Levels/Level_002", "Levels/Level_003", "Levels/Level_004" }, line.Levels.Select(l => l.Id));
		}

		[Fact]
		public void BlankCellsKeepTheirDefaultAndListCellsSplit()
		{
			var world = TestApp.Start().World;
			var currencies = world.GetGlobalComponent<EconomyDataTable>().CurrenciesData;
			var pois = world.GetGlobalComponent<CampaignDataTable>().POIs;

			// A blank max-limit cell keeps long.MaxValue. UnlockBy splits a list cell into names,
			// and a blank cell gives an empty list.
			Assert.Equal(long.MaxValue, currencies[CurrencyType.Gold].MaxLimit);
			Assert.Equal(5, currencies[CurrencyType.Life].MaxLimit);
			Assert.Equal(1800, currencies[CurrencyType.Life].GenerationTime);
			Assert.Equal(new[] { "Loc1_Building1", "Loc1_Building2" }, pois["Loc2_Building1"].UnlockBy);
			Assert.Empty(pois["Loc1_Building1"].UnlockBy);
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
