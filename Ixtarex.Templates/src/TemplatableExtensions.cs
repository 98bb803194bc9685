/*
 * Adds extension methods on ITemplatable for reading and writing property values through the
 * instance's template converter, tracking per-property override flags, and inspecting how an
 * instance's template and its Base chain are marked. It walks the instance parent chain for
 * layers, roots and paths. It builds override templates through TemplateActivator from flags
 * placed in a TemplateContext, merges them into a given template and prunes child nodes the
 * instance no longer has. In the other direction it applies a template to an existing instance,
 * then prunes that instance's children by ApplyOptions, consulting optional PruningOptions
 * callbacks before deleting or unbinding.
 */
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Templates
{
    public static class TemplatableExtensions
    {
        #region Properties

        public static T GetPropertyValue<T>(this ITemplatable instance, string name)
        {
            var defaultConverter = instance.TemplateConverter as DefaultConverter;
            // The converter path is used only when the converter reports a target type for the
            // property; a null context is passed to it.
            if (defaultConverter != null && defaultConverter.GetNodeTargetType(instance, TName.PropertyName(name)) != null)
            {
                // A cast failure here propagates, unlike the fallback, whose try also covers the
                // cast.
                return (T)defaultConverter.GetNodeValue(instance, TName.PropertyName(name), null);
            }
            else
            {
                try
                {
                    return (T)PropertyReference.GetLocalValue(instance, name);
                }
                catch(Exception)
                {
                    TemplateActivator.DefaultErrorHandler.OnPropertyNotFound(instance, TName.PropertyName(name));
                    return default(T);
                }
            }
        }


        public static void SetPropertyValue<T>(this ITemplatable instance, string name, T value)
        {
            // An instance without its own converter gets one looked up through a fresh
            // TemplateContext.
            var defaultConverter = (instance.TemplateConverter ?? new TemplateContext(true).GetConverter(instance)) as DefaultConverter;
            if (defaultConverter != null && defaultConverter.GetNodeTargetType(instance, TName.PropertyName(name)) != null)
            {
                defaultConverter.SetNodeValue(instance, TName.PropertyName(name), value, null);
                // Only the converter path marks the property as overridden; the PropertyReference
                // fallback below leaves the override flag unchanged.
                instance.SetTemplateOverride(TName.PropertyName(name), true);
            }
            else
            {
                PropertyReference.SetLocalValue(instance, name, value);
            }
        }

        public static bool IsTemplated(this ITemplatable instance)
        {
            return instance.Template != null;
        }

        public static bool IsPropertyOverriden(this ITemplatable instance, string name)
        {
            return instance.GetTemplateOverride(TName.PropertyName(name));
        }

        public static void SetPropertyOverriden(this ITemplatable instance, string name, bool value = true)
        {
            instance.SetTemplateOverride(TName.PropertyName(name), value);
        }

        public static void ResetProperty(this ITemplatable instance, string name)
        {
            ResetProperty(instance, name, null);
        }

        public static void ResetProperty(this ITemplatable instance, string name, TemplateContext context)
        {
            // The flag is cleared even when no template or property node is found, in which case
            // the current value stays.
            instance.SetTemplateOverride(TName.PropertyName(name), false);
            // default to the base template
            var template = instance.Template ?? instance.DefaultTemplate;
            if (template != null)
            {
                TNode defaultNode = template.Property(name);
                if (defaultNode != null)
                {
                    PropertyReference propertyReference = new PropertyReference(instance, name, null, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null);
                    // The value is rebuilt from the template's property node as the property's
                    // declared type and written locally, replacing the overridden value.
                    var value = TemplateActivator.CreateInstance(defaultNode, propertyReference.PropertyType, context);
                    propertyReference.SetLocalValue(instance, value);
                }
            }
        }

        public static string GetEffectiveTemplateLayer(this ITemplatable instance)
        {
            // The nearest non-null layer wins, checking self first and then each parent; null if
            // none has one.
            var layer = instance.ParentsAndSelf().Select(p => p.TemplateLayer).FirstOrDefault(l => l != null);
            return layer;
        }

        public static string GetTemplateLayer(this ITemplatable instance)
        {
            return instance.TemplateLayer;
        }

        public static void SetTemplateLayer(this ITemplatable instance, string layer)
        {
            instance.TemplateLayer = layer;
        }

        public static bool IsColladaChildNode(this ITemplatable instance)
        {
            // True when any TObject in the template's Base chain carries the ColladaUID annotation
            // and is not a root.
            return instance.IsTemplated() && instance.Template.BasesAndSelf().OfType<TObject>().Any(b => b.IsColladaNode() && !b.IsRoot);
        }

        public static bool IsColladaNode(this ITemplatable instance)
        {
            return instance.IsTemplated() && instance.Template.BasesAndSelf().OfType<TObject>().Any(b => b.IsColladaNode());
        }

        public static bool IsAnyTemplateRoot(this ITemplatable instance)
        {
            // Checks the whole Base chain, whereas IsTemplateRoot checks only the direct template.
            return instance.IsTemplated() && instance.Template.BasesAndSelf().Any(n => n.IsRoot);
        }

        public static bool IsTemplateRoot(this ITemplatable instance)
        {
            return instance.IsTemplated() && instance.Template.IsRoot;
        }

        public static void BreakTopLevelTemplate(this ITemplatable instance)
        {
            if (!instance.IsTemplated())
                throw new InvalidOperationException("Object is not templated");

            instance.BreakTree();
        }

        static void BreakTree(this ITemplatable instance)
        {
            // This also ends recursion at child names that have no child instance.
            if (instance == null || instance.Template == null)
                return;

            var template = instance.Template;

            foreach (var node in template.Nodes())
            {
                if (node.Name.Type == TNameType.Property)
                {
                    // Every property the template defines becomes an override, so current values
                    // survive losing that template.
                    instance.SetTemplateOverride(node.Name, true);
                }
                else if (node.Name.Type == TNameType.Child)
                {
                    instance.GetTemplateChild(node.Name.Name).BreakTree();
                }
            }

            // The template is replaced by its Base, removing one level; with no Base, the instance
            // becomes untemplated.
            instance.Template = (TObject)template.Base;
        }


        public static bool IsBreakable(this ITemplatable instance)
        {
            // Only the direct template is checked for ColladaUID, unlike IsColladaNode on the
            // instance, which scans the whole Base chain.
            return instance.IsTemplated() && !instance.Template.IsColladaNode();
        }

        #endregion

        #region Descendants

        public static bool IsColladaNode(this TObject template)
        {
            return template.HasAnnotation("ColladaUID");
        }

        public static TObject GetDeclaringTemplate(this ITemplatable instance)
        {
            if (!instance.IsTemplated())
                return null;

            // Null for untemplated instances; otherwise LastBase of the template, cast to TObject.
            return (TObject)instance.Template.LastBase();
        }

        /// <summary>
        /// Lazy: ancestors are fetched only as the sequence is enumerated, nearest first, excluding
        /// the instance itself.
        /// </summary>
        public static IEnumerable<ITemplatable> Parents(this ITemplatable instance)
        {
            if (instance != null)
            {
                var current = instance.GetTemplateParent();
                while (current != null)
                {
                    yield return current;
                    current = current.GetTemplateParent();
                }
            }
        }

        public static IEnumerable<ITemplatable> ParentsAndSelf(this ITemplatable instance)
        {
            var current = instance;
            while (current != null)
            {
                yield return current;
                current = current.GetTemplateParent();
            }
        }

        #endregion

        #region Templates

        public static ITemplatable TemplateRoot(this ITemplatable instance)
        {
            // Nearest of self and ancestors whose direct template IsRoot; null when none is.
            return instance.ParentsAndSelf().FirstOrDefault(t => t.IsTemplateRoot());
        }

        public static TObject CreateTemplateFromRoot(this ITemplatable instance)
        {
            return CreateTemplateFromRoot(instance, null);
        }

        public static TObject CreateTemplateFromRoot(this ITemplatable instance, TemplateContext context)
        {
            if (context == null)
            {
                context = new TemplateContext(true);
            }
            // These entries are written into the context passed in, so a caller's context keeps
            // them afterwards; unlike CreateOverrideTemplate, OverrideLayers is also set.
            context["TemplateRoot"] = instance;
            context["Override"] = true;
            context["OverrideLayers"] = true;
            return (TObject)TemplateActivator.CreateTemplate(instance, context);
        }

        public static TObject CreateOverrideTemplate(this ITemplatable instance)
        {
            return CreateOverrideTemplate(instance, null);
        }

        public static TObject CreateOverrideTemplate(this ITemplatable instance, TemplateContext context)
        {
            if (context == null)
            {
                context = new TemplateContext(true);
            }
            context["TemplateRoot"] = instance;
            context["Override"] = true;
            return (TObject)TemplateActivator.CreateTemplate(instance, context);
        }


        private static void PruneTemplate(this ITemplatable instance)
        {
            PruneTemplate(instance, instance.Template);
        }

        private static void PruneTemplate(this ITemplatable instance, TObject template)
        {
            // Nodes are copied to a list first because RemoveSelf changes the collection being
            // walked.
            foreach (var node in template.Nodes().ToList())
            {
                if (node.Name.Type == TNameType.Child)
                {
                    var childInstance = instance.GetTemplateChild(node.Name.Name);
                    if (childInstance != null)
                    {
                        PruneTemplate(childInstance, (TObject)node);
                    }
                    else
                    {
                        // Child nodes with no matching child instance are removed; property and
                        // other non-child nodes are kept.
                        node.RemoveSelf();
                    }
                }
            }
        }

        public static void ApplyTo(this ITemplatable instance, TObject template, TemplateContext context = null)
        {
            TObject newTemplate = instance.CreateOverrideTemplate(context);
            // The instance's override template is merged into the given template, and then child
            // nodes missing from the instance are pruned away.
            template.MergeWith(newTemplate);

            instance.PruneTemplate(template);
        }

        public static void PruneInstance(this ITemplatable instance, PruningOptions options = default(PruningOptions))
        {
            // Returns early only when neither deletion flag is set and NoUnbindTemplates is set,
            // since then no branch below can act.
            if( (options.ApplyOptions & (ApplyOptions.DeleteUnrootedNodes | ApplyOptions.DeleteUntemplatedNodes)) != 0 || (options.ApplyOptions & ApplyOptions.NoUnbindTemplates) == 0)
                instance.PruneInstance(instance.Template, options);
        }

        private static void PruneInstance(this ITemplatable instance, TObject template, PruningOptions options)
        {
            HashSet<TName> extendedNodeNames = null;

            // Children are snapshotted because SetTemplateChild(name, null) may change them during
            // the loop.
            var children = instance.GetTemplateChildren().ToList();

            for (int i = 0; i < children.Count; ++i)
            {
                var childName = children[i];
                var childInstance = instance.GetTemplateChild(childName);

                // Templated children that are their template's own root are left alone and not
                // descended into.
                if (childInstance.IsTemplated() && !childInstance.IsTemplateRoot())
                // any templated instance that is not marked as a template root
                // the template root is the one to define this object..
                {
                    if (extendedNodeNames == null)
                        extendedNodeNames = template.ExtendedNodeNames();

                    // if the name is not found on the extended list (it is not a child)
                    if (!extendedNodeNames.Contains(TName.ChildName(childName)))
                    {
                        if ((options.ApplyOptions & ApplyOptions.DeleteUnrootedNodes) != 0)
                        {
                            // A null callback counts as consent; if DeleteUnrootedNodes is set but
                            // the callback refuses, the child is neither deleted nor unbound.
                            if (options.DeleteUnrootedNodes == null || options.DeleteUnrootedNodes(instance, childInstance, childName)) // check if I have a proxy function
                            {
                                instance.SetTemplateChild(childName, null);
                            }
                        }
                        else if ((options.ApplyOptions & ApplyOptions.NoUnbindTemplates) == 0 && (options.UnbindTemplate == null || options.UnbindTemplate(instance, childInstance, childName)))
                        {
                            childInstance.UnbindTemplate();
                        }
                    }
                    else 
                    { // if the grandchildren have templates (they are their own objects..)
                        // Recursion uses the child's own template through the public overload,
                        // which applies the same early-return check.
                        childInstance.PruneInstance(options);
                    }
                }
                else if (!childInstance.IsTemplated() && (options.ApplyOptions & ApplyOptions.DeleteUntemplatedNodes) != 0) // prune untemplated childs
                {
                    // Untemplated children that are kept are not descended into.
                    if (options.DeleteUntemplatedNodes == null || options.DeleteUntemplatedNodes(instance, childInstance, childName)) // check if I have a proxy function
                    {
                        instance.SetTemplateChild(childName, null);
                    }
                }
            }
        }

        public static void UnbindTemplate(this ITemplatable instance)
        {
            instance.Template = null;
            // Clears the whole subtree; the children list is snapshotted before recursing.
            foreach (var childName in instance.GetTemplateChildren().ToList())
            {
                instance.GetTemplateChild(childName).UnbindTemplate();
            }
        }

        #endregion

        #region Applying Changes

        /// <summary>
        /// Applies the template to the instance.
        /// </summary>
        public static void ApplyTo(this TObject template, ITemplatable instance, ApplyOptions options = ApplyOptions.Default, TemplateContext context = null)
        {
            if (context == null)
            {
                context = new TemplateContext(true);
            }
            context["ExistingRoot"] = instance;
            // IgnoreNewNodes is true unless CreateNewNodes is set in options.
            context["IgnoreNewNodes"] = (options & ApplyOptions.CreateNewNodes) == 0;

            TemplateActivator.CreateInstance(template, instance.GetType(), context);

            // Pruning follows with the same options and no callbacks, so every deletion or
            // unbinding the flags allow goes ahead.
            instance.PruneInstance(new PruningOptions(options));
        }

        #endregion

        #region Paths

        public static string GetPathFromRoot(this ITemplatable instance, ITemplatable root)
        {
            // Collects self and ancestors up to but excluding root, reversed so the path runs from
            // just below root down to the instance; a null root collects the whole chain.
            var path = instance.ParentsAndSelf().TakeWhile(p => p != root).Reverse();

            // If the topmost collected node's parent is not root, root is not an ancestor and null
            // is returned; an instance equal to root yields an empty path and so "".
            if (path.Any() && path.First().GetTemplateParent() != root)
                return null;

            // Each step's child name is appended via TName.ChildName(...).ToString(true, false),
            // in order from the root side downward.
            return path.Select(p => p.GetTemplateName()).Aggregate("", (a, b) => a + TName.ChildName(b).ToString(true, false));
        }

        private static string GetTemplateName(this ITemplatable instance)
        {
            var parent = instance.GetTemplateParent();
            if (parent == null)
                return null;

            // Finds the name by scanning the parent's children for this same object; null when
            // there is no parent or no match.
            return parent.GetTemplateChildren().FirstOrDefault(n => parent.GetTemplateChild(n) == instance);
        }

        #endregion
    }
}
