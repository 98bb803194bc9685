/*
 * Holds one float user parameter of the sound framework, with its type, definition and current
 * value, and reports float as its property type and no attributes; each value set through it is
 * converted, stored, then pushed to the framework as text so the two stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixtarex.VSS
{
    public class VssUserParameterFloat : IVssUserParameter
    {
        #region IVssUserParameter Implementation
        public VssUserParameterFloat(VssUserParameterType parameterType,
                              VssUserParameterDefinition parameterDefinition,
                              float initialValue)
        {
            m_parameterType = parameterType;
            m_parameterDefinition = parameterDefinition;
            m_floatValue = initialValue;
        }

        public Type GetPropertyType()
        {
            return typeof(float);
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
            return m_floatValue;
        }

        public IEnumerable<Attribute> GetParameterAttributes()
        {
            return Enumerable.Empty<Attribute>();
        }

        /// <summary>
        /// The value is converted with Convert.ToSingle and sent as text in the invariant culture. A
        /// failed conversion is swallowed and leaves the value unchanged.
        /// </summary>
        public void SetParameterValue(String label, object value)
        {
            try
            {
                // A string value is parsed here with the current culture, while the text sent
                // below uses the invariant one, so 2.5f is sent as "2.5".
                m_floatValue = Convert.ToSingle(value);
                var sVal = m_floatValue.ToString(CultureInfo.InvariantCulture);

                // If this call throws, the new value has already been stored locally.
                VoxSoundSystemFramework.SetUserParameter((int)m_parameterDefinition, (int)m_parameterType, sVal);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        private VssUserParameterType       m_parameterType;
        private VssUserParameterDefinition m_parameterDefinition;
        private float                      m_floatValue;
    }
}
