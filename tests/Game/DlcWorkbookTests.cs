/*
 * Checks the DLC manager's list of missing packs for a template path after the test app starts,
 * with no pack mandatory.
 */
using System.Linq;
using Game;
using Xunit;

namespace Tests.Game
{
	public class DlcWorkbookTests
	{
		[Fact]
		public void ATemplateOfTheDlcWorkbookNeedsItsPackAndThePacksItDependsOn()
		{
			TestApp.Start();
			var dlc = DlcManager.Instance;

			Assert.Empty(dlc.MandatoryDlc);
			Assert.Equal(new[] { "location_2", "characters_1" }, dlc.GetMissingDlcForTemplate("Templates/Locations/Loc2.tx"));
			// Backslash separators resolve the same as forward slashes, and a template outside
			// every pack needs nothing.
			Assert.Equal(new[] { "characters_1" }, dlc.GetMissingDlcForTemplate("Templates\\Characters\\C_Merlin.tx"));
			Assert.Empty(dlc.GetMissingDlcForTemplate("Templates/NotInAnyPack.tx"));
		}
	}
}
