/*
 * Picks one Fog component at a time and pushes its settings into the global material parameters,
 * while switching the "Fog" technique modifier on or off on every mesh that is not under an
 * excluded object. Fogs sit in a History stack whose top is the active fog: a newly added fog is
 * pushed and takes over, and removing the top fog hands control to the one below and re-applies
 * all values. Property changes are applied only when they come from the top fog; the others are
 * picked up when they reach the top. OnStart must run before any event handler, since they all use
 * the stack it creates.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Collections;
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;

namespace Game.Components
{
    [Component("Components/FogManager")]
    public class FogManager : Component
    {
        private const string configCategory = "Config";

        private const string nearDistanceParameterName = "fogNearDistance";
        private const string farDistanceParameterName = "fogFarDistance";
        private const string nearColorParameterName = "fogNearColor";
        private const string farColorParameterName = "fogFarColor";
        private const string fogIntensityParameterName = "fogIntensity";

        private const string techniqueModifierName = "Fog";

        private History<Fog> fogStack;

        [Browsable(true)]
        [List(canAdd: false, canRemove: false, isEditable: false)]
        public List<Fog> FogStack => (fogStack ?? Enumerable.Empty<Fog>()).ToList();

        /// <summary>
        /// A mesh with any of these objects among its Parents keeps its technique modifier exactly
        /// as it is.
        /// </summary>
        [AllowNull(false)]
        [Category(configCategory)]
        public List<GameObject> ExcludeObjects { get; set; } = new List<GameObject>();

        private Fog ActiveFog => fogStack.Top;

        private IEnumerable<Fog> Fogs => World.EnumerateActiveComponents<Fog>();

        private IEnumerable<MeshComponent> Meshes => World.EnumerateActiveComponents<MeshComponent>();

        public override void OnStart()
        {
            // Every fog is subscribed, not just the top one, so a fog can start driving values as
            // soon as it reaches the top.
            Fogs.ForEach(SubscribeFogEvents);
            // The first fog is left out here and pushed by SetActiveFog so it ends on top and
            // triggers the shader and mesh update. With no fogs, the stack starts empty.
            fogStack = new History<Fog>(Fogs.Skip(1));
            var firstFog = Fogs.FirstOrDefault();
            if (firstFog != null)
            {
                SetActiveFog(firstFog);
            }
            // Group events are hooked only after the initial stack is built, so the starting fogs
            // are set up by the code above rather than by FogAdded.
            World.GetGroup<Fog>().ComponentAdded += FogAdded;
            World.GetGroup<Fog>().ComponentRemoved += FogRemoved;
            World.GetGroup<MeshComponent>().ComponentAdded += MeshComponentAdded;
        }

        public override void OnStop()
        {
            fogStack.Clear();
            Fogs.ForEach(UnsubscribeFogEvents);
            World.GetGroup<Fog>().ComponentAdded -= FogAdded;
            World.GetGroup<Fog>().ComponentRemoved -= FogRemoved;
            World.GetGroup<MeshComponent>().ComponentAdded -= MeshComponentAdded;
        }

        private void FogAdded(Component component, ComponentGroup componentGroup)
        {
            var fog = (Fog)component;
            SubscribeFogEvents(fog);
            SetActiveFog(fog);
        }

        private void FogRemoved(Component component, ComponentGroup componentGroup)
        {
            var fog = (Fog)component;
            UnsubscribeFogEvents(fog);
            RemoveActiveFog(fog);
        }

        private void SubscribeFogEvents(Fog fog)
        {
            fog.PropertyChanged += OnFogPropertyChanged;
        }

        private void UnsubscribeFogEvents(Fog fog)
        {
            fog.PropertyChanged -= OnFogPropertyChanged;
        }

        private void SetActiveFog(Fog fog)
        {
            if (fog is null)
            {
                throw new ArgumentNullException(nameof(fog));
            }

            // Pushing the fog that is already on top is skipped, which avoids rewriting every
            // parameter and mesh for nothing.
            if (fog != ActiveFog)
            {
                fogStack.Add(fog);
                UpdateValues();
                UpdateMeshes();
            }
        }

        private void RemoveActiveFog(Fog fog)
        {
            if (fog is null)
            {
                throw new ArgumentNullException(nameof(fog));
            }

            // Read before Remove, because the top changes once the fog is gone. Removing a fog
            // that is not on top changes nothing visible; removing the last fog writes no
            // parameters and turns the modifier off on all meshes.
            bool isFogActive = fog == ActiveFog;
            fogStack.Remove(fog);
            if (isFogActive)
            {
                UpdateValues();
                UpdateMeshes();
            }
        }

        private void OnFogPropertyChanged(Component sender, string propertyName)
        {
            if (sender is Fog fog)
            {
                // Changes from fogs lower in the stack are dropped; UpdateValues applies their
                // current values once they become the top.
                if (fog == ActiveFog)
                {
                    // Any other property name is ignored, so only these five settings reach the
                    // shaders.
                    switch (propertyName)
                    {
                        case nameof(fog.NearDistance):
                        {
                            UpdateNearDistance(fog.NearDistance);
                            break;
                        }
                        case nameof(fog.FarDistance):
                        {
                            UpdateFarDistance(fog.FarDistance);
                            break;
                        }
                        case nameof(fog.NearColor):
                        {
                            UpdateNearColor(fog.NearColor);
                            break;
                        }
                        case nameof(fog.FarColor):
                        {
                            UpdateFarColor(fog.FarColor);
                            break;
                        }
                        case nameof(fog.Intensity):
                        {
                            UpdateIntensity(fog.Intensity);
                            break;
                        }
                    }
                }
            }
        }

        private void MeshComponentAdded(Component component, ComponentGroup group)
        {
            var meshComponent = (MeshComponent)component;
            // A new mesh takes on the current state at once: the modifier is on if a fog is active
            // and off otherwise.
            UpdateMesh(meshComponent);
        }

        private void UpdateValues()
        {
            // With no active fog the global parameters keep their last values; UpdateMeshes then
            // switches the modifier off instead.
            if (ActiveFog != null)
            {
                UpdateNearDistance(ActiveFog.NearDistance);
                UpdateFarDistance(ActiveFog.FarDistance);
                UpdateNearColor(ActiveFog.NearColor);
                UpdateFarColor(ActiveFog.FarColor);
                UpdateIntensity(ActiveFog.Intensity);
            }
        }

        private void UpdateNearDistance(float value)
        {
            // Global parameters are shared by every material, so one write updates all fogged
            // meshes.
            Material.GetGlobalParameter(nearDistanceParameterName).SetValue(value);
        }

        private void UpdateFarDistance(float value)
        {
            Material.GetGlobalParameter(farDistanceParameterName).SetValue(value);
        }

        private void UpdateNearColor(Color value)
        {
            Material.GetGlobalParameter(nearColorParameterName).SetValue(value);
        }

        private void UpdateFarColor(Color value)
        {
            Material.GetGlobalParameter(farColorParameterName).SetValue(value);
        }

        private void UpdateIntensity(float value)
        {
            Material.GetGlobalParameter(fogIntensityParameterName).SetValue(value);
        }

        private void UpdateMeshes()
        {
            Meshes.ForEach(UpdateMesh);
        }

        private void UpdateMesh(MeshComponent meshComponent)
        {
            bool hasActiveFog = ActiveFog != null;
            SetFogEnabledOnMesh(meshComponent, hasActiveFog);
        }

        private void SetFogEnabledOnMesh(MeshComponent meshComponent, bool enabled)
        {
            // Excluded meshes are neither enabled nor disabled, so their modifier state is left to
            // other code.
            bool isExcluded = meshComponent.Parents.Intersect(ExcludeObjects).Any();
            if (!isExcluded)
            {
                meshComponent.SetTechniqueModifierEnable(techniqueModifierName, enabled);
            }
        }
    }
}
