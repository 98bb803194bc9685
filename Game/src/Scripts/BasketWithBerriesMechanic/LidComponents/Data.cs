/*
 * Lid model backed by a TileCollectionCondition. Tile type and target amount pass through to the
 * condition, progress is read from it, and a change of any of those three properties on the
 * condition is raised again as Changed. With no condition set, reads return null or 0 and writes
 * are dropped.
 */
using System;
using Game.Scripts.Conditions;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    public class Data
    {
        TileCollectionCondition tileCollectionCondition;

        /// <summary>
        /// SerializeIgnore keeps the callback out of serialized data.
        /// </summary>
        [SerializeIgnore] public Action Changed { get; set; }

        public String TileTypeToCollect
        {
            get => TileCollectionCondition?.TileTypeToCollect;
            set
            {
                if (TileCollectionCondition != null)
                {
                    TileCollectionCondition.TileTypeToCollect = value;
                }
            }
        }

        public Int32 TargetAmount
        {
            get => TileCollectionCondition?.TargetAmount ?? 0;
            set
            {
                if (TileCollectionCondition != null)
                {
                    TileCollectionCondition.TargetAmount = value;
                }
            }
        }

        public Int32 Progress => TileCollectionCondition?.Progress ?? 0;

        public TileCollectionCondition TileCollectionCondition
        {
            get => tileCollectionCondition;

            // Moves the property-changed handler from the old condition to the new one, so only
            // the current condition raises Changed.
            set
            {
                tileCollectionCondition.UnsubscribePropertyChanged(OnPropertyChanged);
                tileCollectionCondition = value;
                tileCollectionCondition.SubscribePropertyChanged(OnPropertyChanged);
            }
        }

        private void OnPropertyChanged(Component sender, String propertyName)
        {
            if (IsListenedPropertyName(propertyName))
            {
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// nameof yields this class's property names, spelled like the condition's own properties;
        /// any other property name is ignored.
        /// </summary>
        bool IsListenedPropertyName(String propertyName)
        {
            var isTileTypeToCollect = propertyName == nameof(TileTypeToCollect);
            var isTargetAmount = propertyName == nameof(TargetAmount);
            var isProgress = propertyName == nameof(Progress);
            var isListened = isTileTypeToCollect || isTargetAmount || isProgress;
            return isListened;
        }
    }
}
