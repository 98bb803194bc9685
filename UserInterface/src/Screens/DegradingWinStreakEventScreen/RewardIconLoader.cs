/*
 * Loads a reward icon template into a movie clip, choosing the template from the combination of
 * rewards. LoadIcon moves Render to its "render" frame and builds a name from QuantifiedRewards
 * through RewardIconTemplateNameGenerator. It then loads that template into Render under
 * CancellationToken.
 */
using System.Collections.Generic;
using Game.Rewards;
using Ixtarex.Engine.UI.Flash.Display;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;

namespace UserInterface.Screens.DegradingWinStreakEventScreen
{
    public class RewardIconLoader
    {
        public IReadOnlyCollection<QuantifiedReward> QuantifiedRewards { get; set; }

        public MovieClip Render { get; set; }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// This method returns void, so callers cannot await it or see when the template has
        /// finished loading.
        /// </summary>
        public async void LoadIcon()
        {
            Render.GotoAndStop("render");

            string templateName = CreateTemplateName();
            GameObject rewardIcon = await LoadTemplateToRender(templateName);
        }

        string CreateTemplateName()
        {
            var rewardIconTemplateNameGenerator = new RewardIconTemplateNameGenerator
            {
                QuantifiedRewards = QuantifiedRewards
            };
            rewardIconTemplateNameGenerator.GenerateTemplateName();
            return rewardIconTemplateNameGenerator.TemplateName;
        }

        async Task<GameObject> LoadTemplateToRender(string templateName)
        {
            return await FlashTools.LoadTemplateAsync(Render, templateName, null, true, 0, 0, CancellationToken);
        }
    }
}
