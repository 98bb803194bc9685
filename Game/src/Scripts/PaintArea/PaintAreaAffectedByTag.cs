/*
 * Limits a paint area's activation to tiles whose Tag equals AffectedByTag, in addition to the
 * base class check.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;

namespace Game.Scripts.PaintArea
{
    [B]
    public class PaintAreaAffectedByTag : PaintAreaBase
    {
        private string affectedByTag;
        public override bool CanBeActivatedWith(Tile tile)
        {
            // The base check runs first, so the tag comparison only happens for tiles the base
            // class already accepts; with string equality, a null AffectedByTag matches only tiles
            // whose Tag is also null.
            return base.CanBeActivatedWith(tile) && tile.Tag == AffectedByTag;
        }

        [Choice("Tags")]
        public string AffectedByTag
        {
            get
            {
                return affectedByTag;
            }
            set
            {
                NotifySet(ref affectedByTag, value);
            }
        }

        private Dictionary<string, string> Tags => World.GetGlobalComponent<ItemDataTable>().TagsDict;
    }
}
