/*
 * Editor-facing selector for one named parameter on a material component, raising OnValueChanged
 * whenever the component or the parameter name actually changes. ParameterName is offered as a
 * choice only while a component is set, and Value resolves the selected parameter on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts
{
    [Ixtarex.Engine.Component("Scripts/MaterialParameterSelector")]
    public class MaterialParameterSelector
    {
        public MaterialComponent MaterialComponent
        {
            get => materialComponent;
            set
            {
                // Assigning the same component again returns early, so listeners are not notified.
                if (value == materialComponent)
                    return;

                materialComponent = value;
                OnValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Choice(nameof(ParameterNames))]
        [EnabledIf(nameof(IsMaterialComponentValid))]
        public string ParameterName
        {
            get => parameterName;
            set
            {
                if (value == parameterName)
                    return;

                parameterName = value;
                OnValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IMaterialParameter Value => MaterialComponent?.Material.GetParameter(ParameterName);

        public event EventHandler OnValueChanged;

        
        private MaterialComponent materialComponent;
        private string parameterName;
        
        
        private bool IsMaterialComponentValid => MaterialComponent != null;

        /// <summary>
        /// Maps each parameter name to itself to feed the Choice list; ToDictionary throws if a
        /// name repeats.
        /// </summary>
        private Dictionary<string, string> ParameterNames => Parameters.ToDictionary(p => p);

        /// <summary>
        /// Falls back to an empty sequence when no component is set.
        /// </summary>
        private IEnumerable<string> Parameters => MaterialComponent?.Material.GetParameters() ?? Enumerable.Empty<string>();
    }
}
