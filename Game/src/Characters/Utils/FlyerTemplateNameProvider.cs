/*
 * Picks a flyer template name for a world position. The lists in FlyerTemplateNames stand for
 * horizontal bands of the level's safe area, ordered from top to bottom. The band that contains
 * the position's Y is chosen, and one name is then drawn from it by Selector, or by a random
 * selector as fallback. The result is null when there are no lists.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Game.Scripts;
using Game.Utils.Selectors;

namespace Game.Characters.Utils
{

    public class FlyerTemplateNameProvider
    {
        public List<List<string>> FlyerTemplateNames { get; set; }
        public Vector3 WorldPosition { get; set; }
        public ISelector<string> Selector { get; set; }

        private readonly ISelector<string> defaultSelector = new RandomSelector<string>();

        public string GetFlyerTemplateName()
        {
            if (FlyerTemplateNames == null || !FlyerTemplateNames.Any())
            {
                return null;
            }

            var flyerTemplateNames = GetFlyerTemplateNamesByPosition();
            var selectedFlyer = SelectFlyerTemplateName(flyerTemplateNames);

            return selectedFlyer;
        }

        private List<string> GetFlyerTemplateNamesByPosition()
        {
            AxisBox3 safeArea = GameApplication.Instance.World.GetGlobalComponent<Level>().SafeArea;

            // Example with 3 lists and a safe area from Y 0 to 30: the thresholds are 20 and 10,
            // so Y 25 picks list 0, Y 15 picks list 1 and Y 5 falls through to the last list.
            // Positions above or below the area go to the first or last list.
            for (int i = 1; i < FlyerTemplateNames.Count; i++)
            {
                if (WorldPosition.Y > Ixtarex.Engine.GameMath.Lerp(safeArea.MaxEdge.Y, safeArea.MinEdge.Y, (float)i / FlyerTemplateNames.Count))
                {
                    return FlyerTemplateNames[i - 1];
                }
            }

            return FlyerTemplateNames.Last();
        }

        private string SelectFlyerTemplateName(IEnumerable<string> flyerTemplateNames)
        {
            // The default random selector is used both when Selector is unset and when it returns
            // null.
            var flyerTemplateName = Selector?.Select(flyerTemplateNames);

            if (flyerTemplateName == null)
            {
                flyerTemplateName = defaultSelector?.Select(flyerTemplateNames);
            }

            return flyerTemplateName;
        }
    }
}
