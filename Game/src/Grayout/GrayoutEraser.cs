/*
 * Moves characters and water-reflection meshes onto a render layer above the UI. It sets their
 * materials to clear the two low stencil bits, which erases the grayout where they are drawn.
 * Activation creates both strategies and subscribes to them before CheckExistingMeshes runs, so
 * meshes already present still raise events. Deactivation unsubscribes and disposes them. Map must
 * be set before activation.
 */
using Game.Components.CampaignMap;
using Game.Grayout.ErasingStrategies;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.World;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Grayout
{
    [Component("Grayout/GrayoutEraser")]
    public partial class GrayoutEraser : Component, IFastAccess
    {
        private const int kBitCount = 2;
        private const RenderLayer kRenderLayer = RenderLayer.ThreeDeeAboveUI;

        private List<IGrayoutErasingStrategy> strategies;

        //Set by Template
        public Map Map { get; set; }

        public override void OnActivate()
        {
            strategies = new List<IGrayoutErasingStrategy>
            {
                new CharacterStrategy(Map),
                new ReflectionStrategy(World.GetGroup<MeshComponent>())
            };

            foreach (var strategy in strategies)
            {
                strategy.OnActivate += ActivateStrategy;
            }
            strategies.OfType<ReflectionStrategy>().ForEach(strategy => strategy.CheckExistingMeshes());
        }

        private void ActivateStrategy(object sender, EraseEventArgs args)
        {
            // Render layers are given as a string, here the enum's name.
            args.GameObject.RenderLayers = $"{kRenderLayer}";
            // Every material in the event is changed, including shared ones, since the Material
            // objects themselves are edited.
            args.Materials.ForEach(ApplyStencilClear);
        }

        public override void OnDeactivate()
        {
            foreach (var strategy in strategies)
            {
                strategy.OnActivate -= ActivateStrategy;
                (strategy as System.IDisposable)?.Dispose();
            }
            strategies = null;
        }

        private void ApplyStencilClear(Material material)
        {
            // (1 << 2) - 1 = 3, selecting stencil bits 0 and 1.
            var kBitMask = (uint)((1 << kBitCount) - 1);

            var stencil = material.Stencil;
            stencil.Enabled = true;
            // The test always passes, so writing Value 0 on depth pass clears bits 0 and 1
            // wherever the object is visible. Depth failures keep the buffer.
            stencil.TestFunction = CompareFunction.Always;
            stencil.Value = 0;
            stencil.TestMask = kBitMask;
            stencil.TestFailOperation = StencilOperation.Replace;
            stencil.DepthFailOperation = StencilOperation.Keep;
            stencil.DepthPassOperation = StencilOperation.Replace;
            stencil.WriteMask = kBitMask;

            material.Stencil = stencil;
        }
    }
}
