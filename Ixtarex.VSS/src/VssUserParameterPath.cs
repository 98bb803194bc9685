/*
 * A string user parameter for the setup bank path that gives the editor one file name attribute
 * and passes non-empty new paths straight to the framework.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.VSS
{
    public class VssUserParameterPath : IVssUserParameter
    {
        #region IVssUserParameter Implementation
        public VssUserParameterPath(VssUserParameterType parameterType,
                                    VssUserParameterDefinition parameterDefinition,
                                    String initialValue)
        {
            m_parameterType = parameterType;
            m_parameterDefinition = parameterDefinition;
            m_pathValue = initialValue;
            m_parameterAttributesList = new List<FileNameAttribute>();
            // This single attribute, labelled "All" with pattern "*.*", is the list returned by
            // GetParameterAttributes.
            m_parameterAttributesList.Add(new FileNameAttribute("All", "*.*"));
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
            return m_pathValue;
        }

        public IEnumerable<Attribute> GetParameterAttributes()
        {
            // Returns the stored list itself, so the caller gets the same instance on each call.
            return m_parameterAttributesList;
        }

        /// <summary>
        /// Null or empty values are ignored: the previous path is kept and nothing is sent to the
        /// framework. A value that is not a string makes the cast throw; the label is ignored.
        /// </summary>
        public void SetParameterValue(String label, object value)
        {
            String sVal = (String)value;

            if (!string.IsNullOrEmpty(sVal))
            {
                m_pathValue = sVal;
                VoxSoundSystemFramework.SetUserParameter((int)m_parameterDefinition, (int)m_parameterType, m_pathValue);
            }
        }
        #endregion

        private VssUserParameterType m_parameterType;
        private VssUserParameterDefinition m_parameterDefinition;
        private String m_pathValue;
        private List<FileNameAttribute> m_parameterAttributesList = null;
    }
}
