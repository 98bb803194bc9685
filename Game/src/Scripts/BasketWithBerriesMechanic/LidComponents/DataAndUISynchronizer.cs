/*
 * Two-way sync between lid Data and UI. Start copies Data into the UI and then subscribes to both
 * Changed callbacks; Stop unsubscribes. The UI shows the amount still to collect, not the target.
 */
using System;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    public class DataAndUISynchronizer
    {
        public Data Data { get; set; }
        public UI UI { get; set; }

        public void Start()
        {
            InitUIFromData();
            StartSyncingDataAndUI();
        }

        public void Stop()
        {
            StopSyncingDataAndUI();
        }

        private void StartSyncingDataAndUI()
        {
            Data.Changed += InitUIFromData;
            UI.Changed += InitDataFromUI;
        }

        private void StopSyncingDataAndUI()
        {
            Data.Changed -= InitUIFromData;
            UI.Changed -= InitDataFromUI;
        }

        void InitUIFromData()
        {
            UI.TileTypeToCollect = Data.TileTypeToCollect;
            // Example: target 10 with progress 3 shows 7; editing the UI to 5 writes back a target
            // of 5 + 3 = 8.
            UI.TargetAmount = Data.TargetAmount - Data.Progress;
        }

        void InitDataFromUI()
        {
            Data.TileTypeToCollect = UI.TileTypeToCollect;
            Data.TargetAmount = UI.TargetAmount + Data.Progress;
        }
    }
}
