/*
 * A generic string user parameter that stores the text it is given and, for the platform profile,
 * sends the framework a GUID looked up from that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.VSS
{
    public class VssUserParameterString : IVssUserParameter
    {
        #region IVssUserParameter Implementation
        public VssUserParameterString(VssUserParameterType parameterType,
                               VssUserParameterDefinition parameterDefinition,
                               String initialValue)
        {
            m_parameterType = parameterType;
            m_parameterDefinition = parameterDefinition;
            m_stringValue = initialValue;
        }

        public Type GetPropertyType()
        {
            return typeof(String);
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
            return m_stringValue;
        }

        public IEnumerable<Attribute> GetParameterAttributes()
        {
            // No extra attributes are exposed for the editor.
            return Enumerable.Empty<Attribute>();
        }

        /// <summary>
        /// Null or empty values are ignored. The stored value is the text as given; only what goes
        /// to the framework differs. For example, for PlatformProfile with a label "PC" present in
        /// PlatformProfilesLabeltoGUID, GetParameterValue returns "PC" while the framework receives
        /// the mapped GUID. A label that is not in the map is sent unchanged.
        /// </summary>
        public void SetParameterValue(String label, object value)
        {
            String sVal = (String)value;

            if (!string.IsNullOrEmpty(sVal))
            {
                m_stringValue = sVal;
                String sValUserParam;
                if (m_parameterDefinition == VssUserParameterDefinition.PlatformProfile 
                    && VoxSoundSystemFramework.PlatformProfilesLabeltoGUID.ContainsKey(sVal))
                {
                    sValUserParam = VoxSoundSystemFramework.PlatformProfilesLabeltoGUID[sVal];
                }
                else
                {
                    sValUserParam = sVal;
                }
                VoxSoundSystemFramework.SetUserParameter((int)m_parameterDefinition, (int)m_parameterType, sValUserParam);
            }
        }
        #endregion

        private VssUserParameterType       m_parameterType;
        private VssUserParameterDefinition m_parameterDefinition;
        private String                     m_stringValue;
    }
}
