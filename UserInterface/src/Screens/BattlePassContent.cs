/*
 * Turns either a battle pass progress event or a collection event into one flat set of display
 * values, so the info screens can read the title, score tag, multiplier flag, featured reward,
 * background and info-screen flag without knowing which event type supplied them. Of the two
 * overloads, only the battle pass one supplies a background and enables the info screen.
 */
using Game.DataTables;
using Game.Rewards;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Scoring;

namespace UserInterface.Screens
{
    /// <summary>
    /// Abstracts a collection event into UI specific
    /// data used for a more explanatory Battle Pass progress UI.
    /// </summary>
    public class BattlePassContent
    {
        /// <summary>
        /// Holds a localization key, not display text. BattlePassProgressionEventInfo formats it
        /// for its title and passes it raw as a text argument.
        /// </summary>
        public string Title { get; private set; }
        public string ScoreIndicatorTag { get; private set; }
        public bool HasScoreMultiplier { get; private set; }
        public IReward FeaturedCharacter { get; private set; }

        public IrisAssetPath MainScreenBackground { get; private set; }
        public bool HasInfoScreen { get; private set; }

        public static BattlePassContent From(BattlePassProgressEvent battlePassProgressEvent)
        {
            // The battle pass path copies its title key and its background directly from the
            // event.
            return new BattlePassContent
            {
                Title = battlePassProgressEvent.Title,
                ScoreIndicatorTag = battlePassProgressEvent.Scoring.ScoreIndicatorTag,
                HasScoreMultiplier = battlePassProgressEvent.Scoring.HasScoreMultiplier,
                FeaturedCharacter = battlePassProgressEvent.Rewarding.PremiumFeaturedReward.Reward,
                MainScreenBackground = battlePassProgressEvent.MainScreenBg,
                HasInfoScreen = true,
            };
        }

        public static BattlePassContent From(CollectionEvent collectionEvent)
        {
            // The title key is built by prefixing the short name, so a null ShortName yields the
            // bare prefix. The score tag is the tile type the event spawns, and there is no
            // background or info screen.
            return new BattlePassContent
            {
                Title = "UI.EventTitle_TLE_" + (collectionEvent.ShortName ?? string.Empty),
                ScoreIndicatorTag = collectionEvent.TileTypeToSpawn,
                HasScoreMultiplier = collectionEvent.Scoring.HasScoreMultiplier,
                FeaturedCharacter = collectionEvent.Rewarding.PremiumFeaturedReward.Reward,
                MainScreenBackground = null,
                HasInfoScreen = false,
            };
        }
    }
}
