/*
 * Converts between ball tag strings, the BallTagName enum and the BallColor enum, using one fixed
 * pairing table that is rebuilt on each lookup. Unknown or unparsable input falls back to the None
 * member of either enum.
 */
namespace Game.Utils
{
    using System.Collections.Generic;
    using System.Linq;

    public class BallColorUtils
    {
        #region tag

        public static BallColor GetBallColorByTagName(string tagName)
        {
            // A string that does not parse becomes BallTagName.None, which maps to BallColor.None.
            var ballTagName = ParseToBallTagName(tagName);
            return GetBallColorByBallTagName(ballTagName);
        }

        public static BallColor GetBallColorByBallTagName(BallTagName ballTagName)
        {
            // If no pair matches, FirstOrDefault yields a default pair whose Value is
            // BallColor.None, since None is the first member and equals zero.
            return GetBallColorByTagName().FirstOrDefault(tagNameColorPair => tagNameColorPair.Key == ballTagName).Value;
        }

        public static BallTagName GetBallTagNameByBallColor(BallColor ballColor)
        {
            // The reverse search works the same way: an unmatched colour gives the default pair,
            // whose Key is BallTagName.None.
            return GetBallColorByTagName().FirstOrDefault(tagNameColorPair => tagNameColorPair.Value == ballColor).Key;
        }

        public enum BallTagName
        {
            None,
            BallRed,
            BallBlue,
            BallGreen,
            BallPurple,
            BallOrange,
            BallYellow
        }

        public static BallTagName ParseToBallTagName(string value)
        {
            // TryParse is case-sensitive here, so "ballred" gives None. It also accepts numeric
            // strings, and an undefined number then finds no pair in the table.
            var result = System.Enum.TryParse(value, out BallTagName ballTagName);
            return result ? ballTagName : BallTagName.None;
        }

        /// <summary>
        /// A new dictionary is built on every call, so callers may change the result without
        /// affecting later lookups.
        /// </summary>
        public static Dictionary<BallTagName, BallColor> GetBallColorByTagName() => new Dictionary<BallTagName, BallColor>
        {
            { BallTagName.None, BallColor.None },
            { BallTagName.BallRed, BallColor.Red },
            { BallTagName.BallBlue, BallColor.Blue },
            { BallTagName.BallGreen, BallColor.Green },
            { BallTagName.BallPurple, BallColor.Purple },
            { BallTagName.BallOrange, BallColor.Orange },
            { BallTagName.BallYellow, BallColor.Yellow },
        };

        public static IEnumerable<BallTagName> GetBallTagNames()
        {
            return EnumUtils.GetEnumValues<BallTagName>();
        }
        #endregion

        #region colour
        public static IEnumerable<BallColor> GetBallColors()
        {
            return EnumUtils.GetEnumValues<BallColor>();
        }

        public static BallColor GetMatchingBallColorForTagName(string tagName)
        {
            var ballColors = System.Enum.GetValues(typeof(BallColor)).Cast<BallColor>();
            // Matching is a case-insensitive substring test over colours in enum order. For
            // example, "BallRed" becomes "ballred" and contains "red", giving Red. If the tag
            // contains two colour names, the earlier enum member wins, and a tag containing "none"
            // matches None first. A null tagName throws.
            var matchedColor = ballColors.FirstOrDefault(ballColor => tagName.ToLower().Contains(ballColor.ToString().ToLower()));

            return matchedColor;
        }

        public enum BallColor
        {
            None,
            Red,
            Blue,
            Green,
            Purple,
            Orange,
            Yellow
        }

        #endregion
    }
}
