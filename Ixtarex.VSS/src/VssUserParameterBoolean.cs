/*
 * Holds a boolean sound framework user parameter and writes every change back to the framework as
 * the text of the bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.VSS
{
    public class VssUserParameterBoolean : IVssUserParameter
    {
        #region IVssUserParameter Implementation
        public VssUserParameterBoolean(VssUserParameterType parameterType,
                               VssUserParameterDefinition parameterDefinition,
                               bool initialValue)
        {
            m_parameterType = parameterType;
            m_parameterDefinition = parameterDefinition;
            m_booleanValue = initialValue;
        }

        public Type GetPropertyType()
        {
            return typeof(bool);
        }

        public VssUserParameterType GetParameterType()
        {
            return m_parameterType;
        }

        public VssUserParameterDefinition GetParameterDefinition()
        {
            return m_parameterDefinition;
        }

        public object GetParameterValue()
        {
            return m_booleanValue;
        }

        public IEnumerable<Attribute> GetParameterAttributes()
        {
            // No extra attributes are exposed for the editor.
            return Enumerable.Empty<Attribute>();
        }

        /// <summary>
        /// The label is ignored, and value must be a bool or the cast throws. The framework
        /// receives "True" or "False" from bool.ToString, which bool.Parse in the helper reads
        /// back; for Enabled, SetEnabled is called first.
        /// </summary>
        public void SetParameterValue(String label, object value)
        {
            m_booleanValue = (bool)value;
            var bVal = m_booleanValue.ToString();
            if (m_parameterDefinition == VssUserParameterDefinition.Enabled)
            {
                VoxSoundSystemFramework.SetEnabled(m_booleanValue);
            }

            VoxSoundSystemFramework.SetUserParameter((int)m_parameterDefinition, (int)m_parameterType, bVal);
        }
        #endregion

        private VssUserParameterType       m_parameterType;
        private VssUserParameterDefinition m_parameterDefinition;
        private bool                       m_booleanValue;
    }
}
