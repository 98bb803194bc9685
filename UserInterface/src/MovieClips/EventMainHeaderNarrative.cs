/*
 * Two updaters that fill an EventMainHeader. One reads the battle pass data provider. The other
 * reads the side-progress manager and the narrative state of the current map location. Both show
 * frame 1 and stop when no event applies, and both show frame 0 with the tier count when the event
 * is not completed. The side-progress one switches to frame 1 with completion texts once the
 * location's narratives are all done. Both then set the check button label and the purchase tick,
 * and rewire the unlock tap through the header.
 */
using System.Linq;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Scripts;
using Game.SideProgress;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
    public class EventMainHeaderForCollection : IEventMainHeaderUpdater
    {
        public EventMainHeader header { get; set; }

        public void UpdateHeader()
        {
            var bpDataProvider = Root.GetGlobalComponent<Game.SideProgress.BattlePass.BattlePassDataProvider>();
            // An inactive event leaves the header on frame 1 and returns before any reward data is
            // read.
            if (!bpDataProvider.IsEventActive)
            {
                header.GotoAndStop(1);
                return;
            }

            bool isBattlePassCompleted = false;
            if (isBattlePassCompleted == false)
            {
                header.GotoAndStop(0);
                // The label is the tier count minus one, so a pass with 31 tiers shows 30.
                header.tier.Label = Root.Instance.Localization.FormatNumber(bpDataProvider.GetBattlePassTierCount() - 1);
                var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
                var id = bpDataProvider.FreeFeaturedReward.Reward.Id;
                // The free featured reward's id is used as the key into the character table, so
                // that reward has to name a character.
                var data = characterDataTable.Characters[id];
                var character = FlashTools.LoadCharacter(header.renderFreeReward, data);
                // The null-conditional skips the pose when the loaded character has no animation
                // controller.
                character.GetComponent<Game.Characters.Animators.CharacterAnimationController>()?.DisableAnimatorWithClip("pose_curious");
            }
            else
            {
                header.GotoAndStop(1);

                header.textEventCompletedDesc.AntiSpillType = header.textEventCompletedTitle.AntiSpillType = AntiSpillType.H;

                header.textEventCompletedTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventCompletedTitle");

                var id = bpDataProvider.PremiumFeaturedReward.Reward.Id;
                var characterName = Root.Instance.Localization.FormatString("Characters." + id);
                header.textEventCompletedDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventCompletedBottom", characterName);

                header.iconNotification.Visible = !GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.BattlePass_Notifications);
            }

            header.btnCheck.LabelID = "UI.Check";
            header.battlePassButton.UpdateRender();

            // Purchase state drives both the tick and the tap wiring: when the pass is bought the
            // tick shows and no unlock handler is attached.
            bool _isBattlePassPurchased = bpDataProvider.IsBattlePassPurchased;
            header.battlePassButton.iconTick.Visible = _isBattlePassPurchased;
            header.Update_BattlePassButton_TouchTap(_isBattlePassPurchased);
        }
    }

    public class EventMainHeaderForSideprogress : IEventMainHeaderUpdater
    {
        public EventMainHeader header { get; set; }
        public void UpdateHeader()
        {
            var sideProgressManager = Root.GetGlobalComponent<SideProgressManager>();
            var sideProgressNarrative = Root.GetGlobalComponent<SideProgressNarrative>();
            Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
            // Without a current location or an active event the header falls back to frame 1, and
            // this check also guards the LocationData read below.
            if(map.CurrentLocation == null || sideProgressManager.ActiveEvent == null)
            {
                header.GotoAndStop(1);
                return;
            }

            var locationData = map.CurrentLocation.LocationData;
            // Here completion means every narrative of the current location is done, not the pass
            // itself.
            bool isBattlePassCompleted=sideProgressNarrative.AllNarrativesCompleted(locationData);

            if (isBattlePassCompleted == false)
            {
                header.GotoAndStop(0);
                // The tiers are counted through LINQ, and the label again shows the count minus
                // one.
                header.tier.Label = Root.Instance.Localization.FormatNumber(sideProgressManager.BattlePass.Tiers.Count() - 1);
                var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            }
            else
            {
                header.GotoAndStop(1);

                header.textEventCompletedDesc.AntiSpillType = header.textEventCompletedTitle.AntiSpillType = AntiSpillType.H;

                header.textEventCompletedTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventCompletedTitle");

                var id = sideProgressManager.PremiumFeaturedReward.Reward.Id;
                // The premium reward's display name comes from the localization key "Characters."
                // plus its id, and it is passed as the argument of the completion text.
                var characterName = Root.Instance.Localization.FormatString("Characters." + id);
                header.textEventCompletedDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventCompletedBottom", characterName);

                // The notification icon is hidden whenever the battle pass notification compliance
                // restriction is present.
                header.iconNotification.Visible = !GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.BattlePass_Notifications);
            }

            header.btnCheck.LabelID = "UI.Check";

            // Side progress never reports a purchase, so the tick stays hidden and the unlock tap
            // is always wired.
            bool _isBattlePassPurchased = false;
            header.battlePassButton.iconTick.Visible = false;
            header.Update_BattlePassButton_TouchTap(_isBattlePassPurchased);
        }
    }
}
