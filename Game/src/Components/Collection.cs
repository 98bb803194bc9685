/*
 * Keeps an ordered row of entries, one per template name, and loads each entry's object
 * asynchronously under Settings.Root through DlcManager. MoveTo drives it: it stores the new
 * center, loads entries inside the preload window and unloads the rest, enables only entries near
 * the center, then places and scales every loaded object by its offset from the center. Each Entry
 * reports load and unload through its own events, and Collection relays them with the entry's list
 * index. With Loop set, window indices wrap around the list; otherwise indices outside the list
 * are dropped.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components.Interactibles;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Game.Utils.GameMathExtension;
using Line3 = Ixtarex.Engine.Line3;

namespace Game.Components
{
    public class Collection : IDisposable
    {
        private readonly Settings settings;
        /// <summary>
        /// List position is the entry index used by every event, MoveTo, GetObject, DetachObject
        /// and AttachObject.
        /// </summary>
        private readonly List<Entry> entries;

        private int centerIndex;

        public bool Visible
        {
            get => visible;
            set
            {
                // Only loaded objects are toggled here; entries that finish loading later read
                // Visible in EntryLoaded.
                if (value != visible)
                {
                    foreach (GameObject go in entries.Select(e => e.GameObject).Where(go => go != null))
                    {
                        go.Enabled = value;
                    }

                    visible = value;
                }
            }
        }

        public int CenterIndex
        {
            get => centerIndex;
            private set
            {
                // Negative centers become 0, so -3 is stored as 0.
                centerIndex = Ixtarex.Engine.GameMath.Max(0, value);
            }
        }

        /// <summary>
        /// Also true when no entry is active, because All over an empty sequence returns true.
        /// </summary>
        public bool IsAllActiveEntriesLoaded => entries.Where(e => e.IsActive).All(e => e.IsLoaded);

        public event Action<int, GameObject> OnEntryLoaded;
        public event Action<int, GameObject> OnEntryUnload;
        public event Action<int> OnEntryUnloaded;
        public event Action<GameObject> OnEntryBecameVisible;
        public event Action OnAllActiveEntryLoaded;

        private bool visible = true;

        [Component("Components/Collection settings")]
        public class Settings : Component
        {
            public GameObject Root { get; set; }
            public GameObject ChildNode { get; set; }

            /// <summary>
            /// Window half-width used for loading while the collection is hidden; 0 keeps only the
            /// center entry.
            /// </summary>
            public int InactiveVisibleRange { get; set; } = 0;

            /// <summary>
            /// Entries within this many places of the center are enabled; a range of 1 covers 3
            /// indices.
            /// </summary>
            public int ActiveVisibleRange { get; set; } = 1;

            /// <summary>
            /// Window half-width used for loading while the collection is visible.
            /// </summary>
            public int PreloadRange { get; set; } = 3;

            public bool Loop { get; set; } = true;

            public Vector3 EntryScale { get; set; } = Vector3.One;
            /// <summary>
            /// Offset from the center at which the scale reaches ScaleDownRatio.
            /// </summary>
            public float ScaleDownDistance { get; set; } = 1.25f;
            public float ScaleDownRatio { get; set; } = 0.5f;

            public float DriftMultiplier { get; set; } = 15f;

            public int DraggingMomentumWindow { get; set; } = 1;
            public bool SnapToPosition { get; set; } = true;
            public float SnapSpeed { get; set; } = 5;
            public float StretchLength { get; set; } = 0.25f;
            /// <summary>
            /// When not null, this value is copied to each loaded object's RenderLayers.
            /// </summary>
            public string EntryRenderLayers { get; set; } = null;
            public bool TrimBegin { get; set; } = false;
            public bool TrimEnd { get; set; } = false;
        }

        public Collection(Settings settings, IEnumerable<string> templateNames)
        {
            this.settings = settings;

            // The indexed Select overload hands each template's position to CreateEntry, and
            // ToList creates every entry once.
            entries = templateNames.Select(CreateEntry).ToList();
        }

        /// <summary>
        /// Every entry is reloaded, including entries outside the current window; Unload fires the
        /// unload events only for entries that were loaded or loading.
        /// </summary>
        public void Reload()
        {
            for(int i = 0; i < entries.Count; i++)
            {
                entries[i].Unload();
                entries[i].Load();
            }
        }

        /// <summary>
        /// Destroys loaded objects and cancels pending requests; the subscribed event handlers stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            foreach (var entry in entries)
            {
                entry.Unload();
            }
        }

        private Entry CreateEntry(string templateName, int index)
        {
            var entry = new Entry(settings.Root, templateName);
            // The lambdas capture entry and index, so later loads of the same entry still report
            // the same position.
            entry.OnLoaded += () => EntryLoaded(entry, index);
            entry.OnUnload += () => EntryUnload(entry, index);
            entry.OnUnloaded += () => EntryUnloaded(index);
            return entry;
        }

        private void EntryLoaded(Entry entry, int index)
        {
            if(settings.EntryRenderLayers != null)
            {
                entry.GameObject.RenderLayers = settings.EntryRenderLayers;
            }
            
            entry.GameObject.LocalScale = settings.EntryScale;
            // A late-arriving object gets its enabled state here because UpdateEntryVisibilities
            // skips entries with no object yet.
            bool enable = Visible && EntriesAround(CenterIndex, settings.ActiveVisibleRange).Contains(entry);
            entry.GameObject.Enabled = enable;

            OnEntryLoaded?.Invoke(index, entry.GameObject);

            // This check runs after every completed load, so the event can fire more than once per
            // MoveTo.
            if (IsAllActiveEntriesLoaded)
            {
                OnAllActiveEntryLoaded?.Invoke();
            }
        }

        private void EntryUnload(Entry entry, int index)
        {
            OnEntryUnload?.Invoke(index, entry.GameObject);
        }

        private void EntryUnloaded(int index)
        {
            OnEntryUnloaded?.Invoke(index);
        }

        public IEnumerable<IndexedValue<int, GameObject>> EnumerateEntryObjects()
        {
            // GameObject is null for entries that are not loaded.
            return entries.Select((element, index) => new IndexedValue<int, GameObject>(index, element.GameObject));
        }

        private IEnumerable<Entry> EntriesAround(int centerIndex, int range)
            => EnumerateIndices(centerIndex, range).Select(index => entries[index]);

        private IEnumerable<int> EnumerateIndices(int centerIndex, int range)
        {
            // Produces 2·range+1 consecutive indices, so center 5 with range 2 gives 3 through 7.
            var indexRange = Enumerable.Range(centerIndex - range, 1 + range * 2);
            var finalEnumerable = settings.Loop
                        ? EnumerateLoopedIndices(indexRange)
                        : EnumerateNormalIndices(indexRange);
            return finalEnumerable;
        }

        private IEnumerable<int> EnumerateNormalIndices(IEnumerable<int> indexRange)
        {
            // Without Loop, center 0 and range 1 over 10 entries give only 0 and 1.
            return indexRange.Where(IsValidIndex);
        }

        private IEnumerable<int> EnumerateLoopedIndices(IEnumerable<int> indexRange)
        {
            // Distinct stops an entry from appearing twice when the window is wider than the list,
            // as with 3 entries and range 3, where 7 indices wrap onto 3 entries.
            return indexRange.Select(WrapIndex).Distinct();
        }

        private static IEnumerable<int> EnumerateIndicesAround(int centerIndex, int range)
        {
            return Enumerable.Range(centerIndex - range, 1 + range * 2);
        }

        /// <summary>
        /// Order matters: availability and visibility read the new CenterIndex. Entries that start
        /// loading here have no object yet, so layout skips them and they receive a position only
        /// on a later MoveTo.
        /// </summary>
        public void MoveTo(int centerIndex, float displacement)
        {
            CenterIndex = NormalizeIndex(centerIndex);
            UpdateEntryAvailabilities();
            UpdateEntryVisibilities();
            UpdateEntryLayout(displacement);
        }

        private void UpdateEntryAvailabilities()
        {
            var currentAvailableEntries = entries.Where(e => e.IsActive);
            // IsActive counts entries that are loading as well as loaded, so loads already in
            // flight are not restarted.
            var desiredAvailableEntries = EntriesAround(CenterIndex, visible ? settings.PreloadRange : settings.InactiveVisibleRange);

            // Both sequences are lazy; entries unloaded by the first loop lie outside the desired
            // window, so they do not change the second Except.
            var entriesToUnload = currentAvailableEntries.Except(desiredAvailableEntries);
            var entriesToLoad = desiredAvailableEntries.Except(currentAvailableEntries);

            foreach (var entry in entriesToUnload)
            {
                entry.Unload();
            }

            foreach (var entry in entriesToLoad)
            {
                entry.Load();
            }
        }

        private void UpdateEntryVisibilities()
        {
            if (visible)
            {
                // A HashSet gives constant-time membership tests across all entries.
                var visibleEntries = new HashSet<Entry>(EntriesAround(CenterIndex, settings.ActiveVisibleRange));

                foreach (var entry in entries)
                {
                    if (entry.GameObject is GameObject entryObject)
                    {
                        var enabled = visibleEntries.Contains(entry);

                        // OnEntryBecameVisible fires only on a change from disabled to enabled,
                        // not for objects that were already enabled.
                        if (entryObject.Enabled != enabled)
                        {
                            entryObject.Enabled = enabled;
                            if (enabled)
                                OnEntryBecameVisible?.Invoke(entryObject);
                        }
                    }
                }
            }
            else
            {
                foreach (var entry in entries)
                {
                    if (entry.GameObject is GameObject entryObject)
                    {
                        entryObject.Enabled = false;
                    }
                }
            }
        }

        private void UpdateEntryLayout(float displacement)
        {
            foreach (var (index, entry) in entries.Indexed())
            {
                if (entry.GameObject is GameObject entryObject)
                {
                    UpdateEntryLayout(entryObject, index, displacement);
                }
            }
        }

        private void UpdateEntryLayout(GameObject entryObject, int index, float displacement)
        {
            entryObject.LocalPosition = CalculateLinearPositionOf(index, displacement);
            entryObject.LocalScale = settings.EntryScale * CalculateLinearScaleOf(index, displacement);
        }

        private Vector3 CalculateLinearPositionOf(int index, float displacement)
        {
            Vector3 childNodeVal = settings.ChildNode.LocalPosition;
            float totalDisplacement = TotalDisplacement(index, displacement);
            // When ChildNode lies along an axis (X or Y near zero), the position is just its
            // offset scaled, so (2,0,0) with a total of 1.5 gives (3,0,0).
            if(GameMath.Abs(childNodeVal.X) <= 1e-06f || GameMath.Abs(childNodeVal.Y) <= 1e-06f)
            {
                return totalDisplacement * childNodeVal;
            }

            // The larger of X and Y carries the linear movement, and the remaining components form
            // a stretch axis. For (2,0.5,0), cleanAxis is (2,0,0) and stretchAxis is (0,0.5,0),
            // scaled by SmoothStep of 0.8 times the absolute total.
            Vector3 cleanAxis = (GameMath.Abs(childNodeVal.X) > GameMath.Abs(childNodeVal.Y)) ? new Vector3(childNodeVal.X, 0, 0) : new Vector3(0, childNodeVal.Y, 0);
            Vector3 stretchAxis = (GameMath.Abs(childNodeVal.X) > GameMath.Abs(childNodeVal.Y)) ? childNodeVal.WithX(0) : childNodeVal.WithY(0);

            Vector3 displacementOnStretch = totalDisplacement * cleanAxis;
            Vector3 stretch = GameMath.SmoothStep(GameMath.Abs(totalDisplacement * 0.8f)) * stretchAxis;

            return displacementOnStretch + stretch;
        }

        private Vector3 CalculateLinearScaleOf(int index, float displacement)
        {
            float adjustedPosition = TotalDisplacement(index, displacement);
            // The SmoothStep argument is 1 at the center, falls to 0 at ScaleDownDistance and is
            // negative beyond it, with LerpClamped blending from ScaleDownRatio toward 1.
            float lerpAmount = GameMath.SmoothStep(1f - GameMath.Abs(adjustedPosition / settings.ScaleDownDistance));
            return Vector3.One * GameMath.LerpClamped(settings.ScaleDownRatio, 1f, lerpAmount);
        }

        /// <summary>
        /// Index 4 with center 2 and displacement -1 gives 1.5. Indices are not wrapped here, so
        /// with Loop set, index 0 against center 9 gives -9.
        /// </summary>
        private float TotalDisplacement(int index, float displacement) => index - CenterIndex + displacement * 0.5f;

        /// <summary>
        /// Indices go straight to the list, so values outside 0 to Count-1 throw.
        /// </summary>
        public Ixtarex.Engine.GameObject GetObject(int index) => entries[index].GameObject;
        /// <summary>
        /// The entry must be loaded; afterwards the caller owns the object and the entry reports
        /// inactive.
        /// </summary>
        public Ixtarex.Engine.GameObject DetachObject(int index) => entries[index].Detach();
        public void AttachObject(int index, Ixtarex.Engine.GameObject gameObject) => entries[index].Attach(gameObject);

        public async Task<(GameObject TappedObject, int? TappedEntryIndex)> Tap(Line3 touchRay)
        {
            // Only active mesh colliders under Root are tested.
            IEnumerable<LegacyMeshColliderComponent> colliders = settings.Root.AllActiveComponents.OfType<LegacyMeshColliderComponent>();
            GameObject touchedGameObject = await RayCastHandler.FindTouchedGameObject(touchRay, colliders);
            int? resultIndex = null;

            if (touchedGameObject != null)
            {
                // Matches the entry whose object's AllChildren contains the hit object; unloaded
                // entries compare as false.
                int index = entries.FindIndex(entry => entry.GameObject?.AllChildren.Any(child => child == touchedGameObject) ?? false);
                // Hits under Root that belong to no entry return the object with a null index.
                resultIndex = (index >= 0) ? index : (int?)null;
            }

            return (touchedGameObject, resultIndex);
        }

        /// <summary>
        /// Builds a two-column text table listing each entry's template name and its object's name,
        /// which is blank when the entry is not loaded.
        /// </summary>
        public string EntriesToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string columnSeparator = " | ";
            stringBuilder.AppendLine("TemplateName" + columnSeparator + "GameObject.Name");
            foreach(Entry entry in entries)
            {
                string entryInfo = entry.TemplateName + columnSeparator + entry.GameObject?.Name;
                stringBuilder.AppendLine(entryInfo);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Without Loop the index passes through, and the CenterIndex setter then lifts negatives
        /// to 0.
        /// </summary>
        private int NormalizeIndex(int index) { return settings.Loop ? WrapIndex(index) : index; }

        private int WrapIndex(int index) => index.NormalizeIndex(entries.Count);

        private bool IsValidIndex(int index) => index >= 0 && index < entries.Count;

        /// <summary>
        /// Owns at most one instantiated template object and tracks at most one outstanding
        /// request, through its cancellation source.
        /// </summary>
        private class Entry
        {
            private readonly GameObject parent;

            /// <summary>
            /// The task of the load in progress; identity comparisons stop an older load from
            /// clearing a newer one.
            /// </summary>
            private System.Threading.Tasks.Task<GameObject> loadingObject;
            private CancellationTokenSource cancellation;
            /// <summary>
            /// Set from the TemplateRequired call until its callback runs, so Unload can cancel a
            /// request that has not delivered yet.
            /// </summary>
            private bool templatePending;

            public string TemplateName { get; }
            public GameObject GameObject { get; private set; }

            public bool IsLoaded => GameObject != null;
            /// <summary>
            /// An entry still waiting only on TemplateRequired reports inactive, because
            /// templatePending is not part of this check.
            /// </summary>
            public bool IsActive => GameObject != null || loadingObject != null;

            public event Action OnLoaded;
            public event Action OnUnload;
            public event Action OnUnloaded;

            public Entry(GameObject parent, string templateName)
            {
                this.parent = parent;
                TemplateName = templateName;
            }

            public void Load()
            {
                // Cancels the token handed to the previous request before a new source replaces
                // it.
                cancellation?.Cancel();
                cancellation = new CancellationTokenSource();
                templatePending = true;

                var dlcManager = DlcManager.Instance;
                dlcManager.TemplateRequired(TemplateName, cancellation.Token, async (template, isPlaceholder, cancellation) =>
                {
                    templatePending = false;
                    // templatePending is cleared first so this Unload does not treat the request
                    // as still pending. Any earlier object is destroyed and the unload events fire
                    // if something was active.
                    Unload();

                    Task<GameObject> loadTask = null;
                    try
                    {
                        loadTask = parent.AddGameObjectFromFileAsync(template, cancellationToken: cancellation);
                        // Stored before awaiting so an Unload during the load sees the entry as
                        // active and cancels it.
                        loadingObject = loadTask;
                        GameObject loadedObject = await loadTask;
                        if (loadingObject == loadTask)
                            loadingObject = null;

                        // An object that arrives after cancellation is destroyed, and the throw
                        // skips assignment and OnLoaded; the empty catch absorbs it.
                        if (cancellation.IsCancellationRequested)
                            loadedObject?.Destroy();
                        cancellation.ThrowIfCancellationRequested();

                        GameObject = loadedObject;
                        OnLoaded?.Invoke();
                    }
                    catch (OperationCanceledException) { }
                    finally
                    {
                        // Also clears the field when the await or the throw above leaves the try
                        // block early.
                        if (loadingObject == loadTask)
                            loadingObject = null;
                    }
                });
            }

            public void Unload()
            {
                // Captured before any teardown, so OnUnload sees the object still set and
                // OnUnloaded fires only when something was actually loaded or loading.
                bool loadingChange = GameObject != null || loadingObject != null;

                if (loadingChange)
                {
                    OnUnload?.Invoke();
                }

                if (GameObject != null)
                {
                    GameObject.Destroy();
                    GameObject = null;
                }
                if (loadingObject != null || templatePending)
                {
                    cancellation?.Cancel();
                    templatePending = false;
                    loadingObject = null;
                }

                if (loadingChange)
                {
                    OnUnloaded?.Invoke();
                }
            }

            public GameObject Detach()
            {
                GameObject result = GameObject;
                GameObject = null;

                // The world transform is saved before reparenting to the world root and restored
                // after, so the object stays where it appeared.
                Transform worldTransform = result.WorldTransform;
                result.Parent = parent.World.Root;
                result.WorldTransform = worldTransform;

                return result;
            }

            public void Attach(GameObject gameObject)
            {
                // Unload destroys any current object and cancels a pending load before the given
                // object is adopted. Its world transform is kept across reparenting.
                Unload();

                Transform worldTransform = gameObject.WorldTransform;
                gameObject.Parent = parent;
                gameObject.WorldTransform = worldTransform;
                GameObject = gameObject;
            }
        }
    }
}
