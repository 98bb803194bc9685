/*
 * Turns collection of its tile into a butterfly effect. When the tile reports that it is being
 * collected, the component builds ButterflyEffectData from the flyer template, fly timing and
 * seeker priorities, then creates, initializes and starts a ButterflyEffect. The collection
 * handler is subscribed in OnStart and removed in OnStop.
 */
using System.Collections.Generic;
using Game.DataTables;
using Game.DataTables.Skills;
using Game.Scripts.Events;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class Butterfly : Component
    {
        public Time WaitBeforeFly { get; set; } = Time.FromSeconds(0.2f);
        public Time FlyDuration { get; set; } = Time.FromSeconds(0.5f);
        /// <summary>
        /// These priorities are passed on unchanged as the effect's target priorities, and
        /// ButterflyEffectData.Validate rejects them when null.
        /// </summary>
        public List<SeekerSkillData.TargetChance> SeekerPriorities { get; set; }

        private Tile Tile => GetComponent<Tile>();

        public override void OnStart() => Tile.OnBeingCollected += TileBeingCollected;

        /// <summary>
        /// Unsubscribing here matches the subscription in OnStart, so a stopped component no longer
        /// reacts to collection.
        /// </summary>
        public override void OnStop() => Tile.OnBeingCollected -= TileBeingCollected;

        private void TileBeingCollected(Tile tile) => StartButterflyEffect();

        private void StartButterflyEffect()
        {
            ButterflyEffect butterflyEffect = CreateButterflyEffect();
            // Init has to run before Start, because Start validates the seeker that Init creates.
            butterflyEffect.Init();
            butterflyEffect.Start();
        }

        private ButterflyEffect CreateButterflyEffect()
        {
            ButterflyEffectData butterflyEffectData = CreateButterflyEffectData();

            var butterflyEffect = new ButterflyEffect
            {
                Data = butterflyEffectData
            };

            return butterflyEffect;
        }

        private ButterflyEffectData CreateButterflyEffectData()
        {
            string templateFileName = GetTileFlyerTemplateFileName();

            var butterflyEffectData = new ButterflyEffectData
            {
                CreatorGameObject = GameObject,
                FlyerTemplateFileName = templateFileName,
                Delay = WaitBeforeFly,
                Duration = FlyDuration,
                Priorities = SeekerPriorities
            };

            return butterflyEffectData;
        }

        private string GetTileFlyerTemplateFileName()
        {
            ItemDataTable itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            // The flyer template comes from the item table entry found by this tile's tag. The
            // bool result of the lookup is not checked.
            itemDataTable.Items.TryGetValue(Tile.Tag, out ItemData itemData);

            string flyerTemplate = itemData.GetBoardFlyerTemplate();
            return flyerTemplate;
        }
    }
}
