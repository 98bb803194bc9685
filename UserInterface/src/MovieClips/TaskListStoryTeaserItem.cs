/*
 * Builds a teaser row for a main story. The constructor fills the location and character labels
 * with localized strings taken from the story's POI. If a campaign location lists that POI and its
 * final mesh template is installed, it starts an untracked task that loads the POI photo into
 * image. Removing the control from the stage cancels the shared token, which ends that load.
 */
using Game;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UserInterface.MovieClips
{
    [RuntimeFastControl_dynamic]
    public class TaskListStoryTeaserItem : Control
    {
        public Components.UITextField textLocation;
        public Components.UITextField textCharacter;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip image;
        readonly CancellationTokenSource cancellationTokenSource;
        readonly CancellationToken cancellationToken;

        public TaskListStoryTeaserItem(MainStory story)
        {
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            Campaign campaign = Root.GetGlobalComponent<Campaign>();
            CampaignDataTable.PoiData poi = story.POIAndCustomization.POI;

            // After the row leaves the stage, cancelling the token makes a photo load that
            // finishes late throw instead of touching the image.
            RemovedFromStage += (_, __) => cancellationTokenSource.Cancel();

            textLocation.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Bottom;
            textLocation.Label = Root.Instance.Localization.FormatString(story.POIAndCustomization.POI.NameLocId.FullId + "_StoryName");
            string character = Root.Instance.Localization.FormatString($"Characters.{poi.MainCharacter}");
            textCharacter.Label = Root.Instance.Localization.FormatString("UI.StoryTeaserCharacter", character);

            // If campaign is null, locationData is null and no photo is requested.
            CampaignDataTable.LocationData locationData = campaign?.Locations.FirstOrDefault(loc => loc.Pois.Any(p => p.POI == poi.POI));

            if (locationData != null && DlcManager.Instance.IsTemplateInstalled(campaign.GetFinalMeshPOI(poi), out var _))
            {
                MoreAsync.FireAndForgetTask(LoadPhoto(locationData, poi));
            }
        }

        private async Task LoadPhoto(CampaignDataTable.LocationData location, CampaignDataTable.PoiData poi)
        {
            // For a location Id "A" and POI "B", the path is Menus/images/A/B.png.
            string path = $"Menus/images/{location.Id}/{poi.POI}.png";
            await FlashTools.LoadPhotoAsync(path, image, cancellationToken, image.Size);
            // The token is checked after the await, so a cancel that arrives during loading skips
            // hiding the loading child.
            cancellationToken.ThrowIfCancellationRequested();
            Ixtarex.Engine.UI.Flash.Display.DisplayObject loading = image.GetChildByName("loading");
            if (loading != null)
            {
                loading.Visible = false;
            }
        }
    }
}
