/*
 * Coordinates the garland parts found on this GameObject. Once every part has turned ON, it sets
 * IsExecuting, starts each part's destroy animation, spawns rope VFX along each child catenary and
 * fades that catenary out. When every part reports DESTROYED, it removes their tiles from the
 * level, creates a flyer, destroys the GameObject and clears IsExecuting. Subscriptions made in
 * OnStart are undone in OnStop.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using System.Linq;
using Game.Scripts.BoardElements;
using Ixtarex.Util;
using Game.Utils;
using Game.BoardElements;
using Game.Scripts.Events;
using Game.Components;

namespace Game.Scripts.Garland
{
    [Component("Scripts/GarlandMaster")]
    public class GarlandMaster : Attachment, IBoardActivity
    {
        private EventManager eventManager;
        private Level level;
        protected EventHandler onExecutingChanged;
        private bool isExecuting = false;
        public bool IsExecuting
        {
            get { return isExecuting; }
            set
            {
                // Raises the change event only on a real transition, so setting the same value
                // again is silent.
                if (isExecuting == value) return;
                isExecuting = value;
                onExecutingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public List<string> RopeVFXTemplateNames { get; set; }
        public List<GarlandPart> GarlandParts { get; private set; }

        public override void OnStart()
        {
            level = World.GetGlobalComponent<Level>();
            eventManager = World.GetGlobalComponent<EventManager>();
            GarlandParts = GameObject.AllComponents.OfType<GarlandPart>().ToList();
            GarlandParts.ForEach(g => g.OnDestroyAnimationFinished += OnDestroyAnimationFinished);
            GarlandParts.ForEach(g => g.OnTurnAnimationFinished += OnTurnAnimationFinished);
        }

        public override void OnStop()
        {
            GarlandParts.ForEach(g => g.OnDestroyAnimationFinished -= OnDestroyAnimationFinished);
            GarlandParts.ForEach(g => g.OnTurnAnimationFinished -= OnTurnAnimationFinished);
        }

        protected override void OnDestroy()
        {
            GarlandParts?.Where(g => g.Tile != null).ForEach(g => level.RemoveTile(g.Tile));
        }

        private void OnTurnAnimationFinished()
        {
            // Each part raises this when its own turn-on clip ends. The check passes only once
            // every part is ON, not each time a single part finishes.
            if (GarlandParts.All(g => g.State == GarlandPart.GarlandState.ON))
            {
                IsExecuting = true;
                foreach (var garlandPart in GarlandParts)
                {
                    garlandPart.Tile.IsInMagnetic = true;
                    garlandPart.PlayDestroyAnimation();
                }

                foreach (var catenary in GameObject.AllChildren.Select(c => c.Components.OfType<CatenaryRenderer>()).Flatten())
                { 
                    foreach (var middlePoint in catenary.GetShapeMiddlePoints())
                    {
                        // One VFX for each middle point of the rope shape, each with a template
                        // name picked at random from RopeVFXTemplateNames.
                        eventManager.CreateVFX?.Invoke(RopeVFXTemplateNames.RandomElement(),middlePoint.ToVector3(), null);
                    }
                    // The fade from 1 to 0 over 0.6 s is not awaited, so every rope's fade starts
                    // within this same loop.
                    catenary.Fade(1.0f,0.0f,Ixtarex.Engine.Time.FromSeconds(0.6f), CancellationToken)
                           .FireAndForgetTask();
                }
            }
        }

        private void OnDestroyAnimationFinished()
        {
            if (GarlandParts.All(g => g.State == GarlandPart.GarlandState.DESTROYED))
            {
                GarlandParts.ForEach(g => level.RemoveTile(g.Tile));
                // Emptied before the GameObject is destroyed, so OnDestroy finds no parts and does
                // not pass the same tiles to RemoveTile again.
                GarlandParts = new List<GarlandPart>();
                CreateFlyer();
                GameObject.Destroy();
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Explicit interface event that forwards subscriptions to the same delegate the
        /// IsExecuting setter invokes.
        /// </summary>
        event EventHandler IBoardActivity.OnExecutingChanged
        {
            add { onExecutingChanged += value; }
            remove { onExecutingChanged -= value; }
        }
    }
}
