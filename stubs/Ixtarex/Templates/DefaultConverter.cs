// Stand-in for the Ixtarex engine's reflection-based template converter (engine library absent).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Templates
{
    public class DefaultConverter : ITemplateConverter
    {
        const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly ConcurrentDictionary<(Type, string), MemberInfo> members = new ConcurrentDictionary<(Type, string), MemberInfo>();
        static readonly ConcurrentDictionary<Type, MemberInfo[]> templateMembers = new ConcurrentDictionary<Type, MemberInfo[]>();

        public DefaultConverter() : this(typeof(object))
        {
        }

        public DefaultConverter(Type handledType)
        {
            HandledType = handledType;
        }

        public Type HandledType { get; }

        public virtual bool CanConvertToTemplate(object sourceInstance) => HandledType.IsInstanceOfType(sourceInstance);

        public virtual bool CanConvertFromTemplate(Type targetType, TNode sourceNode) => HandledType.IsAssignableFrom(targetType);

        public virtual object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            var instance = context["ExistingRoot"];
            if (instance != null)
                context["ExistingRoot"] = null;
            else
                instance = CreateInstance(targetType, sourceNode, context);
            if (instance != null)
                Apply(instance, sourceNode, context);
            return instance;
        }

        // Base levels first, so values of the node itself win; overridden properties keep their values.
        protected virtual void Apply(object instance, TNode sourceNode, TemplateContext context)
        {
            var templatable = instance as ITemplatable;
            if (templatable != null)
                templatable.TemplateConverter = this;
            foreach (var level in sourceNode.BasesAndSelf().Reverse().ToList())
                foreach (var node in level.Nodes().ToList())
                    ApplyNode(instance, templatable, node, context);
            if (templatable != null && sourceNode is TObject template)
                templatable.Template = template;
        }

        void ApplyNode(object instance, ITemplatable templatable, TNode node, TemplateContext context)
        {
            var name = node.Name;
            if (name.Type == TNameType.Attribute || (templatable != null && templatable.GetTemplateOverride(name)))
                return;
            if (name.Type == TNameType.Child)
            {
                if (templatable == null)
                    return;
                context.PushInstance(instance);
                try
                {
                    var child = templatable.GetTemplateChild(name.Name);
                    if (child != null)
                        TemplateActivator.Apply(node, child, context);
                    else if (!context.Is("IgnoreNewNodes") && TemplateActivator.CreateInstance(node, typeof(object), context) is ITemplatable created)
                        templatable.SetTemplateChild(name.Name, created);
                }
                finally
                {
                    context.PopInstance();
                }
                return;
            }
            var type = GetNodeTargetType(instance, name);
            if (type == null)
            {
                TemplateActivator.DefaultErrorHandler.OnPropertyNotFound(instance, name);
                return;
            }
            SetNodeValue(instance, name, TemplateActivator.CreateInstance(node, type, context), context);
        }

        public virtual TNode ConvertToTemplate(object instance, TemplateContext context)
        {
            var node = CreateTemplateNode(instance, context);
            var templatable = instance as ITemplatable;
            bool overridesOnly = context.Is("Override") && templatable?.Template != null;
            if (overridesOnly)
                node.DeclaredBase = templatable.Template;
            foreach (var name in GetNodeNames(instance).ToList())
            {
                if (overridesOnly && name.Type != TNameType.Child && !templatable.GetTemplateOverride(name))
                    continue;
                object value;
                try
                {
                    value = GetNodeValue(instance, name, context);
                }
                catch (Exception)
                {
                    continue;
                }
                var child = TemplateActivator.CreateTemplate(value, context);
                if (child != null)
                    node.SetNode(name, child);
            }
            return node;
        }

        protected virtual object CreateInstance(Type type, TNode sourceNode, TemplateContext context)
        {
            if (type == null || type.IsAbstract || type.IsInterface)
            {
                TemplateActivator.DefaultErrorHandler.OnNodeTypeNotFound(sourceNode);
                return null;
            }
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                TemplateActivator.DefaultErrorHandler.OnNodeTypeNotFound(sourceNode);
                return null;
            }
        }

        protected virtual TNode CreateTemplateNode(object instance, TemplateContext context)
        {
            return new TObject { ExtendedType = instance.GetType().FullName };
        }

        protected virtual IEnumerable<TName> GetNodeNames(object instance)
        {
            var names = TemplateMembers(instance.GetType()).Select(m => TName.PropertyName(m.Name));
            if (instance is ITemplatable templatable)
                names = names.Concat(templatable.GetTemplateChildren().Select(TName.ChildName));
            return names;
        }

        public virtual Type GetNodeTargetType(object instance, TName name)
        {
            if (name.Type == TNameType.Child)
                return instance is ITemplatable ? typeof(ITemplatable) : null;
            switch (FindMember(instance.GetType(), name.Name))
            {
                case PropertyInfo property when property.CanWrite:
                    return property.PropertyType;
                case FieldInfo field when !field.IsInitOnly:
                    return field.FieldType;
                default:
                    return null;
            }
        }

        public virtual object GetNodeValue(object instance, TName name, TemplateContext context)
        {
            if (name.Type == TNameType.Child)
                return (instance as ITemplatable)?.GetTemplateChild(name.Name);
            switch (FindMember(instance.GetType(), name.Name))
            {
                case PropertyInfo property:
                    return property.GetValue(instance);
                case FieldInfo field:
                    return field.GetValue(instance);
                default:
                    throw new TemplateException("Property '" + name.Name + "' not found on " + instance.GetType().FullName);
            }
        }

        public virtual void SetNodeValue(object instance, TName name, object value, TemplateContext context)
        {
            if (name.Type == TNameType.Child)
            {
                (instance as ITemplatable)?.SetTemplateChild(name.Name, value as ITemplatable);
                return;
            }
            switch (FindMember(instance.GetType(), name.Name))
            {
                case PropertyInfo property:
                    property.SetValue(instance, value);
                    break;
                case FieldInfo field:
                    field.SetValue(instance, value);
                    break;
                default:
                    TemplateActivator.DefaultErrorHandler.OnPropertyNotFound(instance, name);
                    break;
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            return members.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var property = t.GetProperties(InstanceMembers).FirstOrDefault(p => p.Name == key.Item2 && p.GetIndexParameters().Length == 0);
                    if (property != null)
                        return property;
                    var field = t.GetField(key.Item2, InstanceMembers);
                    if (field != null)
                        return field;
                }
                return null;
            });
        }

        // Public settable fields and properties that hold data rather than references to other templatable objects.
        static IEnumerable<MemberInfo> TemplateMembers(Type type)
        {
            return templateMembers.GetOrAdd(type, t =>
            {
                var properties = t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && IsDataType(p.PropertyType));
                var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public)
                    .Where(f => !f.IsInitOnly && IsDataType(f.FieldType));
                return properties.Cast<MemberInfo>().Concat(fields)
                    .Where(m => !IsTemplateIgnored(m))
                    .GroupBy(m => m.Name).Select(g => g.First()).ToArray();
            });
        }

        static bool IsDataType(Type type)
        {
            if (type.IsPointer || type == typeof(IntPtr) || type.IsByRefLike || typeof(Delegate).IsAssignableFrom(type) || typeof(ITemplatable).IsAssignableFrom(type))
                return false;
            return type.IsValueType || type == typeof(string) || type.IsArray || typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)
                || (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null);
        }

        static bool IsTemplateIgnored(MemberInfo member)
        {
            return member.GetCustomAttributesData().Any(a => a.AttributeType.Name == "TemplateIgnoreAttribute"
                && !(a.ConstructorArguments.Count > 0 && a.ConstructorArguments[0].Value is bool ignore && !ignore));
        }
    }
}
