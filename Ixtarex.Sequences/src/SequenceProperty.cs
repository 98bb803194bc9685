/*
 * Describes a configurable input of a sequence block and resolves its value at run time. A
 * property keeps its value either in its own field or, when built from a FieldOrPropertyInfo, in a
 * reflected member of the owning block. Writes go to that store and notify the block through
 * OnChanged. Evaluate uses a linked Parameter connection when UseConnection is on and the
 * connection is enabled, otherwise the immediate value. ParseAs turns serialized strings into
 * typed values, and the generic subclass adds typed wrappers that cast the untyped values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixtarex.Util;
using Ixtarex.Engine;
using System.Linq;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// The typed casts require the stored object to be a T; a null stored value for a value-type T
    /// throws NullReferenceException on unboxing.
    /// </summary>
    public class SequenceProperty<T> : SequenceProperty
    {
        public SequenceProperty(string name, Connection connection, Block instance = null, string description = "", int order = -1)
            : base(typeof(T), name, connection, instance, description, order)
        {
            // ImmediateValue is assigned after DefaultValue, so a fresh property reports
            // IsDefaultValue as true; this set also notifies the instance when one is given.
            DefaultValue = default(T);
            ImmediateValue = DefaultValue;
        }

        public new T ImmediateValue
        {
            get { return (T)base.ImmediateValue; }
            set { base.ImmediateValue = value; }
        }

        public new T DefaultValue
        {
            get { return (T)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }
        
        new public T Evaluate(IScriptContext context)
        {
            return (T)base.Evaluate(context);
        }
    }
    
    public class SequenceProperty
    {
        /// <summary>
        /// The owning block, which may be null; reflected reads and writes target it and it
        /// receives change notifications.
        /// </summary>
        private Block instance;
        private object immediateValue;

        /// <summary>
        /// The type test is equality, so only a plain Parameter connection passes; a combined value
        /// such as Parameter|Input is rejected. UseConnection starts true only when a connection is
        /// given.
        /// </summary>
        public SequenceProperty(Type type, string name, Connection connection = null, Block instance = null, string description = "", int order = -1, bool serializable = true, bool hideInPropertyGrid = false)
        {
            // Only parameter connections can be used as default values
            if (connection != null && connection.Type != ConnectionType.Parameter)
            {
                throw new SequenceException("Invalid connection type for property");
            }

            this.Name = name;
            this.Description = description;
            // By default, the property will use its associated connection instead of doing a direct computation
            this.UseConnection = connection != null;
            this.Connection = connection;
            this.PropertyType = type;
            this.instance = instance;
            this.Order = order;
            Serializable = serializable;
            HideInPropertyGrid = hideInPropertyGrid;
        }

        /// <summary>
        /// This form is reflection-backed and has no connection, so CanConnect is false and
        /// Evaluate always reads the member on instance.
        /// </summary>
        public SequenceProperty(FieldOrPropertyInfo propertyInfo, string propertyName, Type propertyType, Block instance, string description, int order = -1, bool serializable = true, bool hideInPropertyGrid = false)
        {
            PropertyInfo = propertyInfo;
            this.instance = instance;
            Name = propertyName;
            Description = description;
            PropertyType = propertyType;
            Order = order;
            Serializable = serializable;
            HideInPropertyGrid = hideInPropertyGrid;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// True whenever a connection was given at construction, even if UseConnection is later
        /// turned off.
        /// </summary>
        public bool CanConnect { get { return Connection != null; } }

        public Type PropertyType { get; private set; }

        public int Order { get; private set; }

        public bool Serializable { get; private set; }

        // Hide the property in the property grid editor
        public bool HideInPropertyGrid { get; private set; }

        public FieldOrPropertyInfo PropertyInfo { get; private set; }

        /// <summary>
        /// Reads and writes the reflected member when one is bound, otherwise the private field.
        /// Every set, even of an equal value, calls instance.OnChanged when an instance exists.
        /// </summary>
        public object ImmediateValue
        {
            get
            {
                if (PropertyInfo != null)
                {
                    return PropertyInfo.GetValue(instance);
                }
                return immediateValue;
            }
            set
            {
                if (PropertyInfo == null)
                {
                    immediateValue = value;
                }
                else
                {
                    PropertyInfo.SetValue(instance, value);
                }
                if (instance != null)
                {
                    instance.OnChanged();
                }
            }
        }

        /// <summary>
        /// A disabled connection falls back to ImmediateValue, which reads the reflected member
        /// when one is bound.
        /// </summary>
        public object Evaluate(IScriptContext context)
        {
            // If the property is linked to a connection and the connection is enabled, return the value of the connection
            // Otherwise return the immediate value
            if (UseConnection && Connection != null && Connection.Enabled)
            {
                return Connection.GetValue(context);
            }
            else
            {
                return ImmediateValue;
            }
        }
        /// <summary>
        /// Settable, so a connection-backed property can be switched to its immediate value without
        /// removing the connection.
        /// </summary>
        public bool UseConnection { get; set; }
        public Connection Connection { get; private set; }
        public object DefaultValue { get; set; }

        // Set the property from a string given by the serialized data
        public void FromString(string str)
        {
            // Parse errors propagate, e.g. "abc" for an int property throws FormatException.
            ImmediateValue = ParseAs(PropertyType, str);
        }

        public override string ToString()
        {
            // A null immediate value makes this throw NullReferenceException.
            return ImmediateValue.ToString();
        }

        /// <summary>
        /// Tests exact types in order; otherwise it unwraps Nullable and recurses, e.g. int? with
        /// "5" recurses as int and returns 5. For an unsupported non-nullable type,
        /// GetUnderlyingType gives null and the first check ends the recursion. String lists split
        /// on commas and trim, so "a, b ,c" gives a, b, c and "" gives one empty element.
        /// </summary>
        public static object ParseAs(Type type, string str)
        {
            if (type == null)
            {
                return null;
            }
            if (type == typeof(string))
            {
                return str;
            }
            if (type == typeof(string[]))
            {
                // Split and trim the elements
                if (str == null)
                {
                    return new string[0];
                }
                else
                {
                    return
                        str
                            .Split(new char[] { ',' })
                            .Select(s => s.Trim())
                            .ToArray();
                }
            }
            if (type == typeof(List<string>))
            {
                // Split and trim the elements
                if (str == null)
                {
                    return new List<string>();
                }
                else
                {
                    return
                        str
                            .Split(new char[] { ',' })
                            .Select(s => s.Trim())
                            .ToList();
                }
            }
            if (type == typeof(int))
            {
                return int.Parse(str, CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return float.Parse(str, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(str);
            }
            if (type == typeof(Vector3))
            {
                Vector3 vect3;
                Vector3.TryParse(str, out vect3);
                return vect3;
            }
            if (type == typeof(InstanceField))
            {
                return new InstanceField(str);
            }
            if (type == typeof(ClassField))
            {
                return new ClassField(str);
            }
            if (type == typeof(PropertyField))
            {
                return new PropertyField(str);
            }
            if (type == typeof(MethodField))
            {
                return new MethodField(str);
            }
            if (type == typeof(EventField))
            {
                return new EventField(str);
            }
            if (type == typeof(EnumTypeField))
            {
                return new EnumTypeField(str);
            }
            if (type == typeof(EnumValueField))
            {
                return new EnumValueField(str);
            }
            if (type.IsEnum())
            {
                // Enum.Parse is case-sensitive here, accepts numeric strings and throws on unknown
                // names.
                return Enum.Parse(type, str);
            }
            return ParseAs(Nullable.GetUnderlyingType(type), str);
        }

        /// <summary>
        /// Returns false for string arrays, string lists, Vector3 and Nullable types, even though
        /// ParseAs converts them.
        /// </summary>
        public static bool CanParse(Type type)
        {
            return
                type == typeof(string)
                || type == typeof(int)
                || type == typeof(float)
                || type == typeof(bool)
                || type == typeof(InstanceField)
                || type == typeof(ClassField)
                || type == typeof(PropertyField)
                || type == typeof(MethodField)
                || type == typeof(EventField)
                || type == typeof(EnumTypeField)
                || type == typeof(EnumValueField)
                || type.IsEnum();
        }
        
        //check if the default value of the property is the same as the immediate value
        public bool IsDefaultValue()
        {
            //special solution for string, since null and empty strings are treated as equal
            if (PropertyType == typeof(string))
            {
                // A string property with a null default therefore counts as default when set to
                // "", and DefaultValue is not consulted.
                return string.IsNullOrEmpty(ImmediateValue as string);
            }
            if (ImmediateValue == null && DefaultValue == null)
            {
                return true;                
            }
            if (ImmediateValue == null || DefaultValue == null)
            {
                return false;
            }
            // Equals compares boxed value types by value, e.g. two boxed 3s are equal; reference
            // types use their own Equals.
            return ImmediateValue.Equals(DefaultValue);            
        }
    }
}
