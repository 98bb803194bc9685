/*
 * Lid view over a tile label and a text label: TileTypeToCollect maps to the label's tile type and
 * TargetAmount to its text. A change of either label property is raised as Changed. With no label
 * set, reads give null or 0 and writes are dropped.
 */
using System;
using Game.Labels;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    public class UI
    {
        LabelTile labelTile;
        LabelText labelText;

        [SerializeIgnore] public Action Changed { get; set; }

        public String TileTypeToCollect
        {
            get => LabelTile?.TileType;
            set
            {
                if (LabelTile != null)
                {
                    LabelTile.TileType = value;
                }
            }
        }

        public Int32 TargetAmount
        {
            // Text that is not a whole number, such as empty or "abc", reads as 0.
            get => Int32.TryParse(LabelText?.Text, out var targetAmount) ? targetAmount : 0;
            set
            {
                if (LabelText != null)
                {
                    LabelText.Text = value.ToString();
                }
            }
        }

        public LabelTile LabelTile
        {
            get => labelTile;

            // Moves the handler from the old label to the new one, so only the current label
            // raises Changed; LabelText's setter works the same way.
            set
            {
                labelTile.UnsubscribePropertyChanged(OnLabelTilePropertyChanged);
                labelTile = value;
                labelTile.SubscribePropertyChanged(OnLabelTilePropertyChanged);
            }
        }

        public LabelText LabelText
        {
            get => labelText;

            set
            {
                labelText.UnsubscribePropertyChanged(OnLabelTextPropertyChanged);
                labelText = value;
                labelText.SubscribePropertyChanged(OnLabelTextPropertyChanged);
            }
        }

        /// <summary>
        /// Changes to other label properties are ignored.
        /// </summary>
        private void OnLabelTilePropertyChanged(Component sender, String propertyName)
        {
            if (propertyName == nameof(LabelTile.TileType))
            {
                Changed?.Invoke();
            }
        }

        private void OnLabelTextPropertyChanged(Component sender, String propertyName)
        {
            if (propertyName == nameof(LabelText.Text))
            {
                Changed?.Invoke();
            }
        }
    }
}
