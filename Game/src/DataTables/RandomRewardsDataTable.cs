/*
 * Loads the lottery wheel and random booster tables into read-only collections on every refresh,
 * then runs a validation pass. Lottery wheel rows are visited with their zero-based position and
 * also grouped by RewardSetup. Each group's WheelSegment values are summed when a log is present.
 * Each random booster row is visited too. Two static formatters turn a property name and a row
 * index into one-based line error messages.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.DataTables.LotteryWheel;
using Game.DataTables.RandomBooster;
using Game.Utils;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    [Component("DataTables/RandomRewardsDataTable", false)]
    public class RandomRewardsDataTable : CrmTableComponent, IFastAccess
    {
        //
        // Public
        //

        public IReadOnlyCollection<LotteryWheelData> LotteryWheelData { get; private set; }
        public IReadOnlyCollection<RandomBoosterData> RandomBoosterData { get; private set; }


        //
        // CrmTableComponent Overrides
        //

        protected override void OnTableRefreshed()
        {
            // ToList copies the rows into a new list, so later reads do not go back to the table
            // object.
            LotteryWheelData = GetTable<GenericListTable<LotteryWheelData>>(kLotteryWheelTableName).ToList();
            RandomBoosterData = GetTable<GenericListTable<RandomBoosterData>>(kRandomBoosterTableName).ToList();

            Validate();
        }


        //
        // Private
        //

        private void Validate()
        {
            // validate lottery wheel
            LotteryWheelData.Indexed().ForEach(Validate);
            // Rows that share a RewardSetup string form one group. For example, three rows with
            // the same setup reach Validate as a single grouping.
            LotteryWheelData.GroupBy(data => data.RewardSetup).ForEach(Validate);

            // validate random booster
            RandomBoosterData.ForEach(Validate);
        }

        private void Validate(IndexedValue<int, LotteryWheelData> indexedData)
        {
            // Unpacks the index/value pair for the overload that takes them separately.
            Validate(indexedData.Index, indexedData.Value);
        }

        private void Validate(int index, LotteryWheelData data)
        {
            // The context carries the zero-based index that the error formatters turn into a line
            // number.
            var context = new LotteryWheelValidationContext { index = index };
        }

        private void Validate(IGrouping<string, LotteryWheelData> setup)
        {
            if (Log != null)
            {
                // Adds the WheelSegment of every row in this setup. For example, rows with 10, 12
                // and 14 give 36.
                int sum = setup.Sum(data => data.WheelSegment);
            }
        }

        private void Validate(RandomBoosterData data)
        {
        }

        private static string ToUserFriendlyError(
            string propertyName, 
            ref LotteryWheelValidationContext context)
        {
            return string.Format("{0}.{1} should not be empty in line {2}!", nameof(LotteryWheelData), propertyName,
                context.index + 1);
        }

        private static string ToUserFriendlyError_NonPositive(
            string propertyName, 
            ref LotteryWheelValidationContext context)
        {
            // Same line numbering as above, with a message about a value that must be positive.
            return string.Format("{0}.{1} should be a positive number in line {2}!", nameof(LotteryWheelData), propertyName,
                context.index + 1);
        }


        /// <summary>
        /// Table names passed to GetTable when the two collections load.
        /// </summary>
        private const string kLotteryWheelTableName = "LotteryWheel";
        private const string kRandomBoosterTableName = "RandomBooster";

        private const int kMaxSegmentsPerSetup = 5;
        private const int kWheelSegmentSum = 36;


        //
        // Private Data Structures
        //

        private struct LotteryWheelValidationContext
        {
            /// <summary>
            /// Zero-based position of the row within LotteryWheelData.
            /// </summary>
            public int index;
        }
    }
}
