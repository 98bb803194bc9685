// Stand-in for the Ixtarex engine's template activator (engine library absent).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Templates
{
    public static class TemplateActivator
    {
        const int MaxDepth = 32;

        static readonly List<ITemplateConverter> converters = new List<ITemplateConverter> { new ArrayConverter(), new ListConverter(), new DictionaryConverter() };
        static readonly DefaultConverter defaultConverter = new DefaultConverter();
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public static ITemplateErrorHandler DefaultErrorHandler { get; set; } = new DefaultTemplateErrorHandler();

        // Converters registered later are asked first.
        public static void RegisterConverter(ITemplateConverter converter)
        {
            lock (converters)
                converters.Insert(0, converter);
        }

        internal static ITemplateConverter GetConverter(object instance)
        {
            lock (converters)
                return converters.FirstOrDefault(c => c.CanConvertToTemplate(instance)) ?? defaultConverter;
        }

        internal static ITemplateConverter GetConverter(Type type, TNode node)
        {
            lock (converters)
                return converters.FirstOrDefault(c => c.CanConvertFromTemplate(type, node)) ?? defaultConverter;
        }

        public static object CreateInstance(TNode node, Type type, TemplateContext context = null)
        {
            if (node == null)
                return null;
            if (node is TValue value)
                return ConvertValue(value.Value, type);
            context = context ?? new TemplateContext();
            var target = context["ExistingRoot"]?.GetType() ?? type ?? typeof(object);
            if (node is TObject tobject && !string.IsNullOrEmpty(tobject.ExtendedType))
            {
                var resolved = FindType(tobject.ExtendedType);
                if (resolved == null)
                    DefaultErrorHandler.OnNodeTypeNotFound(node);
                else if (target.IsAssignableFrom(resolved))
                    target = resolved;
            }
            return context.GetConverter(target, node).ConvertFromTemplate(target, node, context);
        }

        // Applies a template node onto an existing instance.
        public static void Apply(TNode node, object instance, TemplateContext context = null)
        {
            context = context ?? new TemplateContext();
            context["ExistingRoot"] = instance;
            context.GetConverter(instance.GetType(), node).ConvertFromTemplate(instance.GetType(), node, context);
            context["ExistingRoot"] = null;
        }

        public static TNode CreateTemplate(object instance, TemplateContext context = null)
        {
            if (instance == null || instance is Delegate || instance is IntPtr || instance is MemberInfo)
                return null;
            var type = instance.GetType();
            if (type.IsPrimitive || instance is string || instance is decimal)
                return new TValue(instance);
            if (type.IsEnum)
                return new TValue(instance.ToString());
            context = context ?? new TemplateContext();
            var visited = (HashSet<object>)(context["$visited"] ?? (context["$visited"] = new HashSet<object>(ReferenceEqualityComparer.Instance)));
            var depth = (int)(context["$depth"] ?? 0);
            if (depth >= MaxDepth || (!type.IsValueType && !visited.Add(instance)))
                return null;
            context["$depth"] = depth + 1;
            try
            {
                return context.GetConverter(instance).ConvertToTemplate(instance, context);
            }
            finally
            {
                context["$depth"] = depth;
            }
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var cached))
                return cached;
            var type = Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type != null)
                types[name] = type;
            return type;
        }

        static object ConvertValue(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target.IsEnum)
                    return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromInvariantString(text);
                var parse = target.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (parse != null)
                    return parse.Invoke(null, new object[] { text });
            }
            catch (Exception e)
            {
                throw new TemplateException("Can't convert '" + value + "' to " + type.FullName, e);
            }
            throw new TemplateException("Can't convert '" + value + "' to " + type.FullName);
        }
    }
}
