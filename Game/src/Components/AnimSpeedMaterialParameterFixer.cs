/*
 * Keeps a list of materials that have properties whose names start with "AnimSpeed". Before each
 * render it writes a wrapped copy of each such Vector2 to a matching "Fixed_" property. OnStart
 * seeds the list from the current material group, and the group's add and remove events keep it in
 * sync until OnStop detaches them. FixPrecision turns each speed component into total elapsed
 * seconds modulo one period of that speed. The value passed on then stays within a single period
 * instead of growing with elapsed time.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Components
{
    //workaround for float precision problem after passing to shader
    [KeepInHeadlessMode(false)]
    [Component("Components/AnimSpeedMaterialParameterFixer", true)]
    public class AnimSpeedMaterialParameterFixer : Component
    {
        /// <summary>
        /// Holds only materials that had an AnimSpeed-prefixed property at the moment they were
        /// added; property names are not rechecked later.
        /// </summary>
        private List<MaterialComponent> materialsWithAnimSpeed = new List<MaterialComponent>();
        private ComponentGroup materials;

        public override void OnStart()
        {
            materials = World.GetGroup<MaterialComponent>();
            // Handlers are attached first, and then the materials already in the group are fed
            // through the same add handler so the list starts populated.
            materials.ComponentAdded += OnMaterialComponentAdded;
            materials.ComponentRemoved += OnMaterialComponentRemoved;
            foreach (var component in materials.Components)
            {
                OnMaterialComponentAdded(component);
            }
        }

        public override void OnStop()
        {
            materials.ComponentAdded -= OnMaterialComponentAdded;
            materials.ComponentRemoved -= OnMaterialComponentRemoved;
            materialsWithAnimSpeed.Clear();
        }
        
        void OnMaterialComponentAdded(Component component, ComponentGroup group = null)
        {
            if (component is MaterialComponent mat)
            {
                if (mat.GetPropertyNames().Any(name => name.StartsWith("AnimSpeed")))
                {
                    materialsWithAnimSpeed.Add(mat);
                }
            }
        }

        void OnMaterialComponentRemoved(Component component, ComponentGroup group = null)
        {
            // For a non-material or an untracked component this Remove simply finds nothing and
            // changes no state.
            materialsWithAnimSpeed.Remove(component as MaterialComponent);
        }

        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            Vector2 val;
            foreach (var mat in materialsWithAnimSpeed)
            {
                // The prefix filter runs again every frame, so each matching property gets its own
                // Fixed_ counterpart; values that are not Vector2 are skipped.
                foreach (var matProp in mat.GetPropertyNames().Where(name => name.StartsWith("AnimSpeed")))
                {
                    if (mat.GetPropertyValue(matProp) is Vector2 x)
                    {
                        val = x;
                        
                        var valX = FixPrecision(val.X);
                        var valY = FixPrecision(val.Y);
                        mat.SetPropertyValue("Fixed_"+matProp, new Vector2(valX, valY));
                    }
                }
            }
        }

        private float FixPrecision(float x)
        {
            // Zero speed is returned unchanged to avoid dividing by zero. Otherwise elapsed
            // seconds are wrapped to the period 1/x: for x = 0.5 the period is 2, so at 7 seconds
            // this returns 1.
            return x == 0 ? x : World.TotalTime.Seconds % (1 / x);
        }
    }
}
