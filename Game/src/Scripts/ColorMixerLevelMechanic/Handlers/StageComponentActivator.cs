/*
 * Turns a list of components on or off depending on whether a given tile is among the level's
 * tiles on stage inside the safe area. The check runs on activation and again whenever a stage
 * transition finishes. Validate turns the activator itself off when the tile or the component list
 * is missing or empty, and a disabled activator neither subscribes nor updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Aspects;

namespace Game.Scripts.ColorMixerLevelMechanic.Handlers
{
    [Component("Scripts/StageComponentActivator")]
    public class StageComponentActivator : Component, IFastAccess
    {
        [FastAccess]
        public Tile Tile { get; set; }
        [FastAccess]
        public List<Component> Components { get; set;}

        public override void OnStart() => Validate();

        public override void OnActivate()
        {
            // OnStart already validated the first time; later activations check again in case Tile
            // or Components changed.
            if (Started)
            {
                Validate();
            }

            if (!Enabled)
                return;

            ListenStageTransitionFinished(true);
            UpdateAllComponentsEnabled();
        }

        /// <summary>
        /// Unsubscribes on every deactivation, pairing with the subscription in OnActivate.
        /// </summary>
        public override void OnDeactivate() => ListenStageTransitionFinished(false);

        private void ListenStageTransitionFinished(bool listen)
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
           
			if (listen)
            {
                eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
            }
            else
            {
                eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
            }
        }

        private void OnStageTransitionFinished(Stage stage) => UpdateAllComponentsEnabled();

        private void UpdateAllComponentsEnabled()
        {
            Components?.ForEach(UpdateComponentEnabled);
        }

        /// <summary>
        /// Each component simply mirrors the tile's presence, so they are all enabled or disabled
        /// together.
        /// </summary>
        private void UpdateComponentEnabled(Component component) => component.Enabled = IsTileOnStage();

        private bool IsTileOnStage() => World.GetGlobalComponent<Level>().TilesOnStageInSafeArea.Contains(Tile);

        private void Validate() => Enabled = Tile != null && Components != null && Components.Any();
    }
}
