/*
 * Counts collected tiles of a configured type while its stage is current. Enabling subscribes to
 * the event manager's tile-collection-animation-complete event and disabling unsubscribes. Each
 * matching event raises Progress by one and rechecks fulfilment. A tile matches either by its own
 * tag or through a tag group looked up in the tile connection data table.
 */
using Game.DataTables;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Scripts.Conditions.StageConditions
{
    [Component("Scripts/Conditions/StagedLevel/TileCollectionStageCondition")]
    public class TileCollectionStageCondition : StageCondition, IFastAccess
    {
        private string tileTypeToCollect;

        [Category("Config")]
        [Choice("Tags")]
        public string TileTypeToCollect
        {
            get
            {
                return tileTypeToCollect;
            }
            set
            {
                NotifySet<string>(ref tileTypeToCollect, value, nameof(TileTypeToCollect));
            }
        }

        private Dictionary<string, string> Tags => World.GetGlobalComponent<ItemDataTable>().TagsDict;

        public override void OnStop()
        {
            DisableCondition();
            base.OnStop();
        }

        public override void EnableCondition()
        {
            base.EnableCondition();
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete += OnTileCollectionAnimationComplete;
        }

        protected override void DisableCondition()
        {
            base.DisableCondition();
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete -= OnTileCollectionAnimationComplete;
        }

        private void OnTileCollectionAnimationComplete(string tileTag)
        {
            if (IsConditionActive())
            {
                TileCollectionTags tileCollectionTags;
                // TryGetValue leaves tileCollectionTags null when TileTypeToCollect has no group.
                // The null-conditional with ?? false then makes the group test fail instead of
                // throwing.
                World.GetGlobalComponent<TileConnectionDataTable>().TileCollectionTags.TryGetValue(TileTypeToCollect, out tileCollectionTags);
                // Example: if TileTypeToCollect maps to a group holding tags A and B, a collected
                // tile tagged B counts, and so does one tagged with TileTypeToCollect itself.
                if (tileTag == TileTypeToCollect || (tileCollectionTags?.Tags.Contains(tileTag) ?? false))
                {
                    Progress++;
                    CheckFulfilledChange();
                }
            }
        }
    }
}
