/*
 * Shows one HUD requirement: an icon for the item to collect, a label with the remaining amount,
 * and a tick that replaces the label once the requirement is complete. It is built either from a
 * fixed item type and target count or from a game condition, which then supplies the type, the
 * remaining count and later updates. The first time the clip joins the stage it loads the icon and
 * sets the starting amount and tick. Each time it joins the stage it subscribes to the condition's
 * property changes, and removing it unsubscribes, so updates only arrive while it is shown.
 */
using System;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Logs;
using Game.Scripts.Conditions;
using Game.DataTables;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class IngameHUDRequirement : MovieClip
    {
        public IngameHUDRequirement(string tileTypeToCollect, int targetAmount)
        {
            condition = null;
            this.tileTypeToCollect = tileTypeToCollect;
            this.targetAmount = targetAmount;

            AddedToStage += new EventHandler(IngameHUDRequirement_AddedToStage);
            RemovedFromStage += new EventHandler(IngameHUDRequirement_RemovedFromStage);
        }

        public IngameHUDRequirement(Game.Scripts.Conditions.Condition condition)
        {
            this.condition = condition;
            if (condition is TileCollectionCondition tileCollectionCondition)
            {
                this.tileTypeToCollect = tileCollectionCondition.TileTypeToCollect;
            }
            else
            {
                // Other kinds of condition have no item type, so no icon is loaded when the clip
                // is staged.
                this.tileTypeToCollect = string.Empty;
            }
            // -1 means there is no fixed target; with a condition present, the amount always comes
            // from the condition.
            this.targetAmount = -1;

            AddedToStage += new EventHandler(IngameHUDRequirement_AddedToStage);
            RemovedFromStage += new EventHandler(IngameHUDRequirement_RemovedFromStage);
        }

        void IngameHUDRequirement_AddedToStage(object sender, EventArgs e)
        {
            // The icon and starting amount are set up only once, even if the clip is removed and
            // added again.
            if (!initialized)
            {
                if (!string.IsNullOrEmpty(tileTypeToCollect))
                {
                    ItemDataTable itemDB = UserInterface.Root.GetGlobalComponent<ItemDataTable>();
                    if (itemDB.Items.TryGetValue(tileTypeToCollect, out ItemData itemData))
                    {
                        // When an item has a requirement icon override, the override replaces the
                        // mesh template as the source rendered into the icon clip.
                        var meshToUse = string.IsNullOrEmpty(itemData.RequirementIconOverride) ? itemData.MeshTemplate : itemData.RequirementIconOverride; 
                        new BdaeToTexture(meshToUse, icon);
                        icon.Visible = true;
                    }
                }
                // With a condition, its remaining count is used; otherwise the fixed target is
                // shown. For example, a target of 5 shows "5", while -1 leaves the label
                // unchanged.
                SetAmount(condition?.GetRemaining() ?? targetAmount);
                // The tick starts visible only if Complete was called before the first staging.
                iconTick.Visible = IsComplete;
                initialized = true;
            }
            if (condition != null)
            {
                condition.PropertyChanged += TileCollectionCondition_OnPropertyChanged;
            }
        }

        void IngameHUDRequirement_RemovedFromStage(object sender, EventArgs e)
        {
            if (condition != null)
            {
                condition.PropertyChanged -= TileCollectionCondition_OnPropertyChanged;
            }
        }

        private void TileCollectionCondition_OnPropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
        {
            switch (propertyName)
            {
                case "Fulfilled":
                    // Only the first report of fulfilment calls Complete; a later report of not
                    // fulfilled does not bring the label back.
                    if ((sender as Condition).Fulfilled && !IsComplete)
                    {
                        this.Complete();
                    }
                    break;
                // A change to either the target or the progress re-reads the remaining count, so
                // the label follows both.
                case "TargetAmount":
                case "Progress":
                    {
                        var amount = (sender as Condition).GetRemaining();
                        this.SetAmount(amount);
                    }
                    break;
                case "TileTypeToCollect":
                    {
                        FlashTools.LoadItem(icon, (sender as TileCollectionCondition).TileTypeToCollect, null);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the remaining amount shown on the requirement
        /// </summary>
        /// <param name="Amount">The amount of tiles of the type to collect remain</param>        
        public void SetAmount(int Amount)
        {
            // Negative values, such as the -1 default, leave the current label as it is; zero is
            // still shown.
            if (Amount > -1)
                textRequirement.Label = Amount.ToString();
        }

        /// <summary>
        /// Hides the amount, shows the tick and sets IsComplete to true
        /// </summary>
        public void Complete()
        {
            textRequirement.Visible = false;
            iconTick.Visible = true;

            IsComplete = true;
        }

        #region IDisposable Support
        public override void Dispose()
        {

            // Removing newly created delegates works because delegates for the same method and
            // target compare equal.
            AddedToStage -= new EventHandler(IngameHUDRequirement_AddedToStage);
            RemovedFromStage -= new EventHandler(IngameHUDRequirement_RemovedFromStage);
            base.Dispose();
        }
        #endregion
        public new const string kNamePrefix = "req_";

        public bool IsComplete = false;

        public MovieClip icon = null;
        public MovieClip iconTick = null;

        //----TileCollection requirement variables
        public IngameHUDTextRequirement textRequirement = null;
        private Game.Scripts.Conditions.Condition condition = null;
        private string tileTypeToCollect = string.Empty;
        private int targetAmount = -1;
        private bool initialized = false;
        /// <summary>
        /// False when no condition is held, as with requirements built from a fixed type and count.
        /// </summary>
        public bool IsFulfilled { get => condition?.Fulfilled ?? false; }
    }
}
