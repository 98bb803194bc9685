/*
 * Counts distinct tiles that enter this object's 2D trigger box while its stage is current. The
 * trigger handler is attached on create and detached on destroy, so an object without a
 * BoxCollider2D never makes progress. Each start clears the record of counted tiles, and each new
 * matching tile raises Progress by one and rechecks fulfilment.
 */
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
    [Component("Scripts/Conditions/StagedLevel/TriggerAreaStageCondition")]
    public class TriggerAreaStageCondition : StageCondition, IFastAccess
    {
        /// <summary>
        /// A TargetTag with this value matches every tile except those tagged BoosterHammer.
        /// </summary>
        private const string kAnyTarget = "ANY";

        [Choice("Tags")]
        [Category("Config")]
        public string TargetTag { get; set; }
        private Dictionary<string, string> Tags => World.GetGlobalComponent<Game.DataTables.ItemDataTable>().TagsDict;
        private readonly List<Tile> collectedTiles = new List<Tile>();

        protected override void OnCreate()
        {
            BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
            if (boxCollider2D != null)
            {
                boxCollider2D.OnTriggerEnter2D += OnTriggerEnter2D;
            }
        }

        protected override void OnDestroy()
        {
            BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
            if (boxCollider2D != null)
            {
                boxCollider2D.OnTriggerEnter2D -= OnTriggerEnter2D;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            collectedTiles.Clear();
        }

        private void OnTriggerEnter2D(Ixtarex.Engine.Collider2D collider)
        {
            if (IsConditionActive())
            {
                Tile tile;
                if((tile = collider.GameObject.GetComponent<Tile>()) != null)
                {
                    // A tile is counted at most once per run, even if it enters again. With
                    // TargetTag "ANY", a BoosterHammer tile is skipped, and for any other
                    // TargetTag the tile's tag must equal it exactly.
                    bool notYetCollected = !collectedTiles.Contains(tile);
                    bool isTargetTag = (TargetTag == kAnyTarget && tile.Tag != "BoosterHammer") || tile.Tag == TargetTag;
                    if(notYetCollected && isTargetTag)
                    {
                        collectedTiles.Add(tile);

                        Progress++;
                        CheckFulfilledChange();
                    }
                }
            }
        }
    }
}
