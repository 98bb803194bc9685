/*
 * Keeps a list of the IBounded components on its GameObject, plus the sublist of those that are
 * active. With caching on, both lists are built lazily on the first OnUpdate after being marked
 * dirty, and each cached component's status event keeps the active sublist current. DynamicCache
 * also follows components and child objects being added or removed, while StaticCache keeps the
 * membership fixed at build time. Switching behavior tears the cache down and lets the next update
 * rebuild it.
 */
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Ixtarex.Engine
{
    /// <summary>
    /// PVS culling.
    /// </summary>
    [Component("Graphics/Visibility/Visible Set Dynamic Cull", false)]
    public class VisibleSetDynamicCull : Component
    {
        List<IBounded> boundedComponentsCache;
        List<IBounded> boundedActiveComponentsCache;
        public enum BoundedCacheBehavior
        {
            NoCache = 0,
            StaticCache = 1,
            DynamicCache = 2,
        }
        /// <summary>
        /// Defaults to DynamicCache, and the dirty flag starts true so the first OnUpdate builds
        /// the cache.
        /// </summary>
        private BoundedCacheBehavior componentCacheBehavior = BoundedCacheBehavior.DynamicCache;
        private bool componentCacheDirty = true;

        public PvsManager.VisibleSetObjectType Type { get; set; }

        public BoundedCacheBehavior ComponentCacheBehavior
        {
            get => componentCacheBehavior;
            set
            {
                if (componentCacheBehavior != value)
                {
                    // Cleaning runs before the new value is stored, because CleanComponentCache
                    // decides which event handlers to detach from the current behavior.
                    CleanComponentCache();
                    componentCacheBehavior = value;
                }
            }
        }

        public List<IBounded> ActiveBoundedComponents
        {
            get
            {
                // NoCache, or a cache not yet built, gives a fresh list; otherwise the cached list
                // itself is returned, so changes a caller makes to it alter the cache.
                if (ComponentCacheBehavior == BoundedCacheBehavior.NoCache || boundedActiveComponentsCache == null)
                    return GetActiveBoundedComponents().ToList();
                else
                    return boundedActiveComponentsCache;
            }
        }

        private IEnumerable<IBounded> GetActiveBoundedComponents()
        {
            return GameObject.AllActiveComponents.OfType<IBounded>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (componentCacheDirty)
                InitComponentCache();
        }

        private void InitComponentCache()
        {
            if (ComponentCacheBehavior != BoundedCacheBehavior.NoCache)
            {
                // Every IBounded found here must be a Component, because the casts that follow
                // would throw otherwise.
                boundedComponentsCache = GameObject.AllComponents.OfType<IBounded>().ToList();
                boundedActiveComponentsCache = boundedComponentsCache.Where(x => ((Component)x).Active).ToList();
                // Status events are hooked in StaticCache too, so the active sublist still tracks
                // activation changes even though membership stays fixed.
                foreach (var c in boundedComponentsCache)
                    HookActiveChangedEvent((Component)c);
            }
            if (ComponentCacheBehavior == BoundedCacheBehavior.DynamicCache)
            {
                GameObject.AnyChildGameObjectAdded += GameObject_AnyChildGameObjectAdded;
                GameObject.AnyChildGameObjectRemoved += GameObject_AnyChildGameObjectRemoved;
                GameObject.AnyChildComponentAdded += GameObject_AnyChildComponentAdded;
                GameObject.AnyChildComponentRemoved += GameObject_AnyChildComponentRemoved;
            }
            componentCacheDirty = false;
        }

        private void CleanComponentCache()
        {
            // Marked dirty first so the next OnUpdate rebuilds using whatever behavior is set by
            // then.
            componentCacheDirty = true;
            if (ComponentCacheBehavior == BoundedCacheBehavior.DynamicCache)
            {
                GameObject.AnyChildGameObjectAdded -= GameObject_AnyChildGameObjectAdded;
                GameObject.AnyChildGameObjectRemoved -= GameObject_AnyChildGameObjectRemoved;
                GameObject.AnyChildComponentAdded -= GameObject_AnyChildComponentAdded;
                GameObject.AnyChildComponentRemoved -= GameObject_AnyChildComponentRemoved;
            }
            if (boundedComponentsCache != null)
            {
                foreach (var c in boundedComponentsCache)
                    UnhookActiveChangedEvent((Component)c);
                boundedComponentsCache = null;
            }
            boundedActiveComponentsCache = null;
        }

        private void GameObject_AnyChildGameObjectAdded(object sender, GameObjectListItemArgs e)
        {
            // A child object that is added or removed is handled as if each of its components had
            // been added or removed one by one.
            e.GameObject.AllComponents.ForEach(x => OnComponentAdded(x));
        }

        private void GameObject_AnyChildGameObjectRemoved(object sender, GameObjectListItemArgs e)
        {
            e.GameObject.AllComponents.ForEach(x => OnComponentRemoved(x));
        }

        private void GameObject_AnyChildComponentAdded(object sender, ComponentListItemArgs e)
        {
            OnComponentAdded(e.Component);
        }

        private void GameObject_AnyChildComponentRemoved(object sender, ComponentListItemArgs e)
        {
            OnComponentRemoved(e.Component);
        }

        private void OnComponentAdded(Component c)
        {
            if (c is IBounded)
            {
                var ib = (IBounded)c;
                boundedComponentsCache.Add(ib);
                if (c.Active)
                    boundedActiveComponentsCache.Add(ib);
                HookActiveChangedEvent(c);
            }
        }

        private void OnComponentRemoved(Component c)
        {
            if (c is IBounded)
            {
                var ib = (IBounded)c;
                // A departing component is left in Static cull mode rather than in whatever mode
                // culling last gave it.
                ib.CullMode = SceneNodeCullMode.Static; // clear.
                boundedComponentsCache.Remove(ib);
                // Removal from the active sublist happens only when the component is still active
                // at this point.
                if (c.Active)
                    boundedActiveComponentsCache.Remove(ib);
                UnhookActiveChangedEvent(c);
            }
        }

        private void HookActiveChangedEvent(Component c)
        {
            c.OnStatusChanged += ComponentOnStatusChanged;
        }

        private void UnhookActiveChangedEvent(Component c)
        {
            c.OnStatusChanged -= ComponentOnStatusChanged;
        }

        private void ComponentOnStatusChanged(object sender, StatusChangedArgs e)
        {
            // Components that are not IBounded are ignored, and only activation changes alter the
            // active sublist.
            if (!(sender is IBounded))
                return;
            var ib = (IBounded)sender;
            if (e.ActiveChanged)
            {
                if (e.IsActive)
                    boundedActiveComponentsCache.Add(ib);
                else
                    boundedActiveComponentsCache.Remove(ib);

            }
        }
    }
}
