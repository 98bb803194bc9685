/*
 * Lid component that builds its helpers on creation: a DataAndUISynchronizer over the assigned
 * Data and UI, and a CollectionObserver over the data's condition that opens and closes the lid as
 * tiles fly in. When the condition is fulfilled, the lid removes that condition component, shows
 * the checkmark and disables itself. OnDeactivate stops both helpers.
 */
using System.Runtime.CompilerServices;
using Game.Scripts.Conditions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    [Component("Scripts/LevelMechanics/BasketWithBerries/Lid/Lid")]
    public class Lid : Component
    {
        CollectionObserver collectionObserver;
        DataAndUISynchronizer dataAndUISynchronizer;

        public Data Data { get; set; }
        public UI UI { get; set; }
        public AnimationController AnimationController { get; set; }

        #region  Lifecycle
        
        /// <summary>
        /// Data, UI and AnimationController must already be set, because the helpers capture them
        /// here.
        /// </summary>
        protected override void OnCreate()
        {
            InitDataAndUISynchronizer();
            dataAndUISynchronizer.Start();

            InitCollectionObserver();
            collectionObserver.Start();
        }

        public override void OnDeactivate()
        {
            dataAndUISynchronizer.Stop();
            collectionObserver.Stop();
        }

        #endregion

        void InitDataAndUISynchronizer()
        {
            dataAndUISynchronizer = new DataAndUISynchronizer()
            {
                Data = Data,
                UI = UI
            };
        }
        
        void InitCollectionObserver()
        {
            collectionObserver = new CollectionObserver()
            {
                Condition = Data.TileCollectionCondition,
                CollectionStarted = AnimationController.OpenLid,
                CollectionEnded = AnimationController.CloseLid,
                CollectionFulfilled = () =>
                {
                    // The condition is read from Data, then its component is removed from the game
                    // object that holds it.
                    DestroyCondition();
                    AnimationController.ShowCheckmark();
                    Enabled = false;
                },
            };
        }
        
        void DestroyCondition()
        {
            var condition = Data.TileCollectionCondition;
            condition.GameObject.RemoveComponent(condition);
        }
    }
}
