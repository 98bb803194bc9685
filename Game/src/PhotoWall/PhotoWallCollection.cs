/*
 * Shows a scrolling photo wall for the current campaign location and keeps it in step with the
 * player's progress. A PhotoWallPage and a Components.Collection are built in PreLoadPhotos, first
 * from OnStart and again when the map's CurrentLocation changes or DoActivate gets a different
 * location. The collection's load and unload callbacks set up each entry object by kind (segment
 * title, reward line or story row) and track per-index bitmaps and animation activators. Each
 * frame an externally supplied displacement getter moves the collection. Taps are hit-tested by
 * the collection and raised as PhotoTap or RewardTap, and ClaimRewardsIfAny grants a finished
 * segment's reward and reports it to tracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Labels;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace Game.PhotoWall
{
    [Component("CollectionController/PhotoWallCollection")]
    public class PhotoWallCollection : Component, ICollectionManager
    {
        public PhotoWallCollection()
        {
        }

        private const string kReferencesCategory = "References";
        private const string kConfigCategory = "Config";
        
        /// <summary>
        /// Replaced on every PreLoadPhotos and UpdatePhotos. Collection entry indexes are used
        /// directly as positions in Page.Entries, so the page's entries must line up with the
        /// templates the collection was built from.
        /// </summary>
        public PhotoWallPage Page { get; private set; }
        [Category(kReferencesCategory)]
        public Components.Collection.Settings CollectionSettings { get; set; }
        [Category(kConfigCategory)]
        public Vector2 PhotoRetakeFlyToPosition { get; set; } = new Vector2(0.5f, 0.5f);
        [Category(kConfigCategory)]
        public float PhotoRetakeFlyToScale { get; set; } = 0.035f;
        [Category(kConfigCategory)]
        public Time DelayBeforeScrollOnOpen { get; set; }
        [Category(kConfigCategory)]
        public Time DelayBeforeReveal { get; set; }
        [Category(kConfigCategory)]
        public Time DelayAfterRevealStart { get; set; }
        [Category(kConfigCategory)]
        public Time DelayBeforeConfettiOnReward { get; set; }
        [Category(kConfigCategory)]
        public Time DelayBeforeHideHeaderOnReward { get; set; }
        [Category(kConfigCategory)]
        public Time DurationOfHideHeaderOnReward { get; set; }
        [Category(kConfigCategory)]
        public Time DelayToShowHeaderAfterReward { get; set; }
        [Category(kConfigCategory)]
        public Time DurationOfShowHeaderAfterReward { get; set; }
        [Category(kConfigCategory)]
        public Time DelayAfterClose { get; set; }
        [Category(kConfigCategory)]
        public GameObject CollectionParent { get; set; }
        [Category(kConfigCategory)]
        public GameObject RevealParticle { get; set; }
        [Category(kConfigCategory)]
        public GameObject RewardAnimation { get; set; }
        [Category(kConfigCategory)]
        public GameObject Background { get; set; }
        [Category(kConfigCategory)]
        public Vector3 RetakeRotationLeft { get; set; }
        [Category(kConfigCategory)]
        public Vector3 RetakeRotationRight { get; set; }
        [Category(kConfigCategory)]
        public Angle PhotoWallScreenFOV { get; set; } = Angle.FromDegrees(10f);
        [Category(kConfigCategory)]
        public float EntriesPerScreen { get; set; } = 3.1f;
        
        /// <summary>
        /// Built from Page.EnumerateTemplates in PreLoadPhotos and passed to the collection. It
        /// stays null until the first page is loaded.
        /// </summary>
        private List<string> TemplateNames { get; set; }
        /// <summary>
        /// Exposes the template list to ICollectionManager as a non-generic ICollection.
        /// </summary>
        ICollection ICollectionManager.Entries => TemplateNames;

        public event Action<GameObject, Story, bool> PhotoTap;
        public event Action<GameObject, PhotoWallEntry> RewardTap;
        
        /// <summary>
        /// Enumerates the page again on each read, so Page must already be loaded.
        /// </summary>
        public int StoriesCount => Page.EnumerateStories().Count();

        /// <summary>
        /// A null story counts as completed here, because IsStoryCompleted returns true for null.
        /// </summary>
        public int CompletedStoriesCount =>
            Page.EnumerateStories().Count(story => IsStoryCompleted(story));

        /// <summary>
        /// Converts the configured Euler degrees to a quaternion on every access; nothing is
        /// cached.
        /// </summary>
        public Quaternion RotationLeft => RetakeRotationLeft.FromEulerDegrees();
        public Quaternion RotationRight => RetakeRotationRight.FromEulerDegrees();

        /// <summary>
        /// Maps a collection entry index to its bitmap. It is handed to each RewardSetter in
        /// SetupReward, and EntryUnloaded disposes and removes the bitmap for an index once that
        /// entry unloads.
        /// </summary>
        private Dictionary<int, BitmapData> bitmapDatas = new Dictionary<int, BitmapData>();
        public Animation.AnimationConductor AnimationConductor { get; private set; }

        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting this source from running inline
        /// inside the TrySetResult call made from the collection's event. The source is cancelled
        /// and replaced by DoActivate and cancelled by DestroyCollection.
        /// </summary>
        private TaskCompletionSource<bool> entriesLoadedCompletionSource =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private Components.CampaignMap.Map map;

        /// <summary>
        /// LocationChanged runs before the event is subscribed, so the location that is current at
        /// start is loaded at once and later changes come through MapPropertyChanged.
        /// </summary>
        public override void OnStart()
        {
            map = World.GetGlobalComponent<MainMenuLogic>().Map;
            LocationChanged();
            map.PropertyChanged += MapPropertyChanged;
        }

        public override void OnStop()
        {
            map.PropertyChanged -= MapPropertyChanged;
        }

        public override void OnActivate()
        {
            CollectionParent.Enabled = true;
        }

        /// <summary>
        /// Disabling is wrapped so that a NullReferenceException, such as one raised when
        /// CollectionParent is not set, does not escape deactivation.
        /// </summary>
        public override void OnDeactivate()
        {
            try
            {
                CollectionParent.Enabled = false;
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Unhooks and disposes the collection and cancels any pending wait for entries.
        /// </summary>
        protected override void OnDestroy()
        {
            DestroyCollection();
        }

        /// <summary>
        /// With no page loaded, Page?.LocationId is null and never equals locationData.Id, so the
        /// first call always rebuilds. A different location rebuilds as well, while the same
        /// location only refreshes the rows that are loaded.
        /// </summary>
        public void DoActivate(CampaignDataTable.LocationData locationData)
        {
            if (Page?.LocationId != locationData.Id)
            {
                PreLoadPhotos(locationData);
            }
            else
            {
                UpdatePhotos(locationData);
            }

            GameObject.Enabled = true;
            
            // A caller still inside AwaitAllActiveEntriesLoaded sees the old source cancelled and
            // returns. The next wait then uses a fresh, uncompleted source.
            entriesLoadedCompletionSource?.TrySetCanceled();
            entriesLoadedCompletionSource =
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// The order matters. The old collection is destroyed first, which also cancels a pending
        /// wait and clears the displacement getter. A new conductor replaces the old one, dropping
        /// activators registered for old entries. The new collection is then created and placed at
        /// index 0 with offset 0.
        /// </summary>
        public void PreLoadPhotos(CampaignDataTable.LocationData locationData)
        {
            DestroyCollection();
            Page = new PhotoWallPage(locationData);
            TemplateNames = Page.EnumerateTemplates().ToList();
            if (Page != null)
            {
                AnimationConductor = new Animation.AnimationConductor();
                CreateCollection();
                collection.MoveTo(0, 0f);
            }
        }

        /// <summary>
        /// Only a change to CurrentLocation reloads the wall; other map property changes are
        /// ignored.
        /// </summary>
        private void MapPropertyChanged(Component sender, string propertyName)
        {
            if (propertyName == nameof(map.CurrentLocation))
            {
                LocationChanged();
            }
        }

        /// <summary>
        /// When the map has no current location, the existing page and collection are left in
        /// place.
        /// </summary>
        private void LocationChanged()
        {
            if (map.CurrentLocation != null)
            {
                PreLoadPhotos(map.CurrentLocation.LocationData);
            }
        }

        /// <summary>
        /// Swaps in a fresh page for the same location without rebuilding the collection or
        /// TemplateNames. Each entry object the collection reports is passed to EntryUpdate, which
        /// refreshes only story rows.
        /// </summary>
        void UpdatePhotos(CampaignDataTable.LocationData locationData)
        {
            Page = new PhotoWallPage(locationData);
            if (Page != null)
            {
                collection.EnumerateEntryObjects().ForEach(i => EntryUpdate(i.Index, i.Value));
            }
        }

        /// <summary>
        /// The handlers subscribed here are what set up, release and dispose the per-entry state as
        /// the collection loads and unloads entries.
        /// </summary>
        void CreateCollection()
        {
            collection = new Components.Collection(CollectionSettings, TemplateNames);
            collection.OnEntryLoaded += EntryLoaded;
            collection.OnEntryUnload += EntryUnload;
            collection.OnEntryUnloaded += EntryUnloaded;
            collection.OnEntryBecameVisible += EntryBecameVisible;
        }

        /// <summary>
        /// Clearing displacementGetter stops OnUpdate from moving anything until
        /// SetDisplacementGetter is called again for the next collection.
        /// </summary>
        void DestroyCollection()
        {
            entriesLoadedCompletionSource?.TrySetCanceled();
            if (collection != null)
            {
                collection.OnEntryLoaded -= EntryLoaded;
                collection.OnEntryUnloaded -= EntryUnloaded;
                collection.OnEntryBecameVisible -= EntryBecameVisible;
                collection.Dispose();
                collection = null;
                displacementGetter = null;
            }
        }

        /// <summary>
        /// Handles the three entry kinds. A segment name gets its localized title, for example
        /// segment "S1" uses key "UI.EventTitle_S1". A reward line is set up as claimed when every
        /// story in its segment is completed. A story row gets its ropes and registers its
        /// animation activators with the conductor.
        /// </summary>
        void EntryLoaded(int index, GameObject entryObject)
        {
            var photoWallEntry = Page.Entries.ElementAt(index).Value;
            if (photoWallEntry.IsSegmentName)
            {
                var labelText = FindLabelText(entryObject);
                if (labelText != null)
                {
                    labelText.Text = World.GetGlobalComponent<LocalizationComponent>()
                        .FormatString((LocId)$"UI.EventTitle_{photoWallEntry.SegmentId}");
                }

                return;
            }

            if (photoWallEntry.IsReward)
            {
                var isClaimed = IsSegmentCompleted(photoWallEntry.SegmentId);
                SetupReward(photoWallEntry, index, entryObject, isClaimed);
                if (isClaimed)
                {
                    // A claimed reward plays "claim" with 1f, not the 0f used for "close" and
                    // "reveal". An unclaimed one has its reward_node made clickable instead.
                    entryObject.GetComponent<AnimationActivator>()?.TriggerEvent("claim", 1f);
                }
                else
                {
                    entryObject.GetChildByName("reward_node", false)?.MakeItClickable();
                }

                UpdateSegmentCounter(entryObject, photoWallEntry);
            }
            else
            {
                entryObject.GetComponent<RopeHelper>().Init(photoWallEntry.Left, photoWallEntry.Right);
                // These activators are removed again in EntryUnload, which mirrors this Add.
                entryObject.AllComponents.OfType<AnimationActivator>().ForEach(AnimationConductor.Add);
            }
        }

        /// <summary>
        /// The shared bitmapDatas dictionary is passed in so that any bitmap the setter stores
        /// under this index is disposed by EntryUnloaded.
        /// </summary>
        private void SetupReward(PhotoWallEntry photoWallEntry, int index, GameObject entryObject, bool isClaimed)
        {
            var rewardSetter = new EntrySetter.RewardSetter
            {
                Collection = collection,
                Entry = photoWallEntry,
                Index = index,
                EntryGameObject = entryObject,
                IsClaimed = isClaimed,
                BitmapDatas = bitmapDatas,
            };
            rewardSetter.Setup();
        }
        /// <summary>
        /// Finds the reward line that follows the narrative and refreshes its counter, using the
        /// segment of the entry that contains the narrative. FindEntryOfNarrative uses Single, so
        /// exactly one entry may contain that narrative id.
        /// </summary>
        public void UpdateSegmentCounter(string narrativeId)
        {
            var entryObject = GetRewardLine(narrativeId);
            var photoWallEntry = FindEntryOfNarrative(narrativeId);
            UpdateSegmentCounter(entryObject, photoWallEntry);
        }

        private void UpdateSegmentCounter(GameObject entryObject, PhotoWallEntry photoWallEntry)
        {
            var labelText = FindLabelText(entryObject);
            if (labelText != null)
            {
                UpdateSegmentCounter(labelText, photoWallEntry.SegmentId);
            }
        }

        /// <summary>
        /// Logs a warning when an entry object has no LabelText or more than one, and returns the
        /// first one found or null.
        /// </summary>
        private LabelText FindLabelText(GameObject photoWallEntryObject)
        {
            var labelTexts = photoWallEntryObject.AllComponents.OfType<LabelText>().ToList();
            if (labelTexts.Count == 0)
            {
                Debug.LogWarning("LabelText is not found");
            }
            else if (labelTexts.Count > 1)
            {
                Debug.LogWarning("More than one LabelText is found");
            }

            return labelTexts.FirstOrDefault();
        }

        /// <summary>
        /// Counts the stories of every entry in the segment. For example, 3 of 5 completed shows
        /// "3/5" with the label enabled, while 5 of 5 hides it. A segment with no stories gives
        /// "0/0", which is also hidden.
        /// </summary>
        private void UpdateSegmentCounter(LabelText labelText, string segmentId)
        {
            var stories = EnumerateEntriesInSegment(segmentId)
                .SelectMany(e => e.Value.EnumerateStories()).ToList();
            var completedCount = stories.Count(IsStoryCompleted);
            var count = stories.Count;
            labelText.Text = $"{completedCount}/{count}";
            labelText.GameObject.Enabled = completedCount < count;
        }

        /// <summary>
        /// A null object means the entry is not loaded. Reward lines and segment titles have no
        /// RopeHelper, so only story rows are updated.
        /// </summary>
        void EntryUpdate(int index, GameObject Obj)
        {
            if (Obj != null)
            {
                var photoWallEntry = Page.Entries.ElementAt(index).Value;
                if (!photoWallEntry.IsReward && !photoWallEntry.IsSegmentName)
                {
                    Obj.GetComponent<RopeHelper>().Update(index, photoWallEntry.Left, photoWallEntry.Right);
                }
            }
        }

        /// <summary>
        /// Keeps the conductor from holding activators of entry objects the collection is about to
        /// unload.
        /// </summary>
        void EntryUnload(int index, GameObject Obj)
        {
            if (Obj == null)
            {
                return;
            }

            Obj.AllComponents.OfType<AnimationActivator>().ForEach(AnimationConductor.Remove);
        }

        /// <summary>
        /// Only indexes that received a bitmap have anything to dispose, so other indexes are
        /// skipped.
        /// </summary>
        void EntryUnloaded(int index)
        {
            if (bitmapDatas.TryGetValue(index, out var data))
            {
                data.Dispose();
                bitmapDatas.Remove(index);
            }
        }

        void EntryBecameVisible(GameObject Obj)
        {
        }

        /// <summary>
        /// Applies the current displacement first, so the loaded state reflects the latest
        /// position. If loading is already done the source is completed at once. Otherwise the
        /// method waits for OnAllActiveEntryLoaded, a cancellation from DoActivate or
        /// DestroyCollection, or the CancellationToken. Cancellation is caught, so callers cannot
        /// tell a finished load from a cancelled one.
        /// </summary>
        public async Task AwaitAllActiveEntriesLoaded()
        {
            UpdateCollections();
            if (collection.IsAllActiveEntriesLoaded)
            {
                // Once completed, the source stays completed until DoActivate replaces it, so
                // later waits return immediately.
                this.entriesLoadedCompletionSource.TrySetResult(true);
                return;
            }

            try
            {
                collection.OnAllActiveEntryLoaded += OnAllActiveEntryLoaded;
                using (var registration = CancellationToken.Register(() => entriesLoadedCompletionSource.TrySetCanceled()))
                {
                    await entriesLoadedCompletionSource.Task;
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Unsubscribing in finally means the handler is removed on both the completed and
                // the cancelled path.
                collection.OnAllActiveEntryLoaded -= OnAllActiveEntryLoaded;
            }
        }

        void OnAllActiveEntryLoaded()
        {
            entriesLoadedCompletionSource.TrySetResult(true);
        }


        public override void OnUpdate()
        {
            UpdateCollections();
        }

        /// <summary>
        /// Does nothing until both a collection and a displacement getter exist. The getter yields
        /// (entry index, offset) in the same form as the MoveTo(0, 0f) call in PreLoadPhotos.
        /// </summary>
        void UpdateCollections()
        {
            if (collection != null && displacementGetter != null)
            {
                var prevCenterIndex = collection.CenterIndex;
                var data = displacementGetter();
                collection.MoveTo(data.Item1, data.Item2);
            }
        }

        private Components.Collection collection;
        /// <summary>
        /// Supplied from outside through SetDisplacementGetter and cleared whenever the collection
        /// is destroyed.
        /// </summary>
        private Func<Tuple<int, float>> displacementGetter;

        public void SetDisplacementGetter(Func<Tuple<int, float>> displacementGetter)
        {
            this.displacementGetter = displacementGetter;
        }

        /// <summary>
        /// When the hit lies under an ancestor that has a PhotoPurchase, the purchase's photo
        /// object is reported with tappedButton set to true. Otherwise the tapped object itself is
        /// reported with false. The collection's result is returned unchanged.
        /// </summary>
        public async Task<(GameObject TappedObject, int? TappedEntryIndex)> Tap(Line3 touchRay)
        {
            var result = await collection.Tap(touchRay);
            if (result.TappedEntryIndex.HasValue)
            {
                var tappedEntry = Page.Entries.ElementAt(result.TappedEntryIndex.Value).Value;
                var purchaseObject = result.TappedObject.Parents.Where(p => p.GetComponent<PhotoPurchase>() != null)
                    .FirstOrDefault();
                if (purchaseObject != null)
                {
                    InvokePhotoTap(purchaseObject.GetComponent<PhotoPurchase>().Photo.GameObject, tappedEntry, true);
                }
                else
                {
                    InvokePhotoTap(result.TappedObject, tappedEntry, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Photos are identified by name: the object's name must equal the side's
        /// POIAndCustomization string, the same naming GetPhotoObject searches for. A tap that
        /// matches neither side raises RewardTap only on a reward entry and is otherwise ignored.
        /// </summary>
        private void InvokePhotoTap(GameObject tappedPhotoObject, PhotoWallEntry tappedEntry, bool tappedButton)
        {
            if (tappedPhotoObject.Name == tappedEntry.Left?.POIAndCustomization?.ToString())
            {
                PhotoTap?.Invoke(tappedPhotoObject, tappedEntry.Left, tappedButton);
            }
            else if (tappedPhotoObject.Name == tappedEntry.Right?.POIAndCustomization?.ToString())
            {
                PhotoTap?.Invoke(tappedPhotoObject, tappedEntry.Right, tappedButton);
            }
            else if (tappedEntry.IsReward)
            {
                RewardTap?.Invoke(tappedPhotoObject, tappedEntry);
            }
        }

        /// <summary>
        /// A missing Left or Right story is skipped by the null-conditional access rather than
        /// compared.
        /// </summary>
        bool MatchingEntry(IndexedValue<int, PhotoWallEntry> entry, string narrativeId)
        {
            return entry.Value.Left?.NarrativeId == narrativeId || entry.Value.Right?.NarrativeId == narrativeId;
        }

        /// <summary>
        /// With entries [0 title, 1 story, 2 reward, 3 title, 4 story holding the narrative],
        /// TakeWhile stops at 4, the last reward is at index 2, and the result is 3. If no reward
        /// comes before the narrative, the result is 0. If the narrative is not found, all entries
        /// are scanned, giving the index after the page's last reward.
        /// </summary>
        public int GetSegmentStartIndex(string narrativeId)
        {
            var lastReward = Page.Entries.TakeWhile(kv => !MatchingEntry(kv, narrativeId))
                .LastOrDefault(kv => kv.Value.IsReward);
            var segmentStartIndex = lastReward.Value != null ? lastReward.Index + 1 : 0;
            return segmentStartIndex;
        }

        /// <summary>
        /// Returns -1 when no entry contains the narrative.
        /// </summary>
        public int GetNarrativeIndex(string narrativeId)
        {
            var narrativeEntry = Page.Entries.FirstOrDefault(kv => MatchingEntry(kv, narrativeId));
            var narrativeIndex = narrativeEntry.Value != null ? narrativeEntry.Index : -1;
            return narrativeIndex;
        }

        /// <summary>
        /// Result type of GetPhotoPosition. Unknown means the narrative was not found, and Mid is
        /// used for transport rows.
        /// </summary>
        public enum PhotoPosition
        {
            Unknown,
            Left,
            Mid,
            Right
        }

        /// <summary>
        /// Only the Left story's POI type decides Mid, so a matching entry must have a Left story.
        /// For other types the side holding the narrative decides between Left and Right.
        /// </summary>
        public PhotoPosition GetPhotoPosition(string narrativeId)
        {
            var position = PhotoPosition.Unknown;
            var story = Page.Entries.FirstOrDefault(kv => MatchingEntry(kv, narrativeId));
            if (story.Value != null)
            {
                if (story.Value.Left.POIAndCustomization.POI.Type ==
                    CampaignDataTable.PoiType.Transport) // don't check now - assume that Left and Right always have the same type
                {
                    position = PhotoPosition.Mid;
                }
                else
                {
                    position = story.Value.Left.NarrativeId == narrativeId ? PhotoPosition.Left : PhotoPosition.Right;
                }
            }

            return position;
        }

        /// <summary>
        /// Searches the collection root by the story's POIAndCustomization string. It returns null
        /// when the page has no such story or when the settings or root are missing.
        /// </summary>
        public GameObject GetPhotoObject(string narrativeId)
        {
            var story = Page.GetStoryByNarrativeId(narrativeId);
            return story != null ? CollectionSettings?.Root?.GetChildByName(story.POIAndCustomization.ToString(), true) : null;
        }

        /// <summary>
        /// Checks only story rows. Left is read directly while Right may be null, and the default
        /// value is returned when no story is in progress.
        /// </summary>
        public IndexedValue<int, PhotoWallEntry> GetFirstUnlockedEntry()
        {
            var campaign = World.GetGlobalComponent<Campaign>();
            var photoWallEntry = Page.Entries.Where(kv => !kv.Value.IsReward && !kv.Value.IsSegmentName)
                .FirstOrDefault(kv =>
                    kv.Value.Left.IsInProgress || kv.Value.Right?.IsInProgress == true);
            return photoWallEntry;
        }

        /// <summary>
        /// Takes the first reward at or after the narrative's entry, which is the reward closing
        /// that narrative's segment. It returns null when none follows.
        /// </summary>
        public GameObject GetRewardLine(string narrativeId)
        {
            var rewardEntry = Page.Entries.SkipWhile(kv => !MatchingEntry(kv, narrativeId))
                .FirstOrDefault(kv => kv.Value.IsReward);
            if (rewardEntry.Value != null)
            {
                return collection.EnumerateEntryObjects().ElementAt(rewardEntry.Index).Value;
            }

            return null;
        }

        /// <summary>
        /// An out-of-range index gives the Value of the default element instead of throwing.
        /// </summary>
        public GameObject GetCollectionEntryAt(int index)
        {
            return collection.EnumerateEntryObjects().ElementAtOrDefault(index).Value;
        }

        /// <summary>
        /// Single throws InvalidOperationException when no entry or more than one entry contains
        /// the narrative.
        /// </summary>
        private PhotoWallEntry FindEntryOfNarrative(string narrativeId)
        {
            return Page.Entries.Single(e => MatchingEntry(e, narrativeId)).Value;
        }

        private IEnumerable<IndexedValue<int, PhotoWallEntry>> EnumerateEntriesInSegment(string segmentId)
        {
            return Page.Entries.Where(e => e.Value.SegmentId == segmentId);
        }

        /// <summary>
        /// All returns true on an empty sequence, so a segment with no stories counts as completed,
        /// and null stories count as completed too.
        /// </summary>
        private bool IsSegmentCompleted(string segmentId)
        {
            return EnumerateEntriesInSegment(segmentId).SelectMany(e => e.Value.EnumerateStories())
                .All(IsStoryCompleted);
        }

        /// <summary>
        /// Treating null as completed keeps a row with only one story from blocking its segment.
        /// </summary>
        private bool IsStoryCompleted(Story story)
        {
            var result = true;
            if (story != null)
            {
                var progression = World.GetGlobalComponent<Progression>();
                result = progression.IsNarrativeCompleted(story.NarrativeId);
            }

            return result;
        }

        /// <summary>
        /// Grants the segment reward only when every story in the narrative's segment is completed.
        /// Each pool item goes through RewardFacade, and the method returns true exactly when a
        /// reward entry was found. Gold is kept apart for tracking, and only the first six other
        /// items are reported. For example, [Gold 100, Gem 5, Key 1] reports Gem 5, Key 1 and
        /// gold_earned 100, with slots three to six marked invalid with amount 0.
        /// </summary>
        public bool ClaimRewardsIfAny(string narrativeId, out PhotoWallSegmentReward reward)
        {
            reward = null;
            var photoWallEntry = FindEntryOfNarrative(narrativeId);
            if (IsSegmentCompleted(photoWallEntry.SegmentId))
            {
                var rewardEntry = Page.Entries.SkipWhile(kv => !MatchingEntry(kv, narrativeId))
                    .FirstOrDefault(kv => kv.Value.IsReward);
                if (rewardEntry.Value == null)
                {
                    return false;
                }

                RewardPoolData goldReward = null;
                var rewardFacade = World.GetGlobalComponent<Rewards.RewardFacade>();
                var rewardPoolDatas = new List<RewardPoolData>();
                foreach (var rewardPoolData in rewardEntry.Value.Reward.RewardPoolData)
                {
                    rewardFacade.Add(rewardPoolData.Id, rewardPoolData.Amount);
                    if (rewardPoolData.Id == "Gold")
                    {
                        goldReward = rewardPoolData;
                    }
                    else
                    {
                        rewardPoolDatas.Add(rewardPoolData);
                    }
                }

                reward = rewardEntry.Value.Reward;

                // income_step comes from the row of table "PhotoWall_{LocationId}" whose SegmentId
                // matches the reward's segment.
                var locationTable = World.GetGlobalComponent<PhotoWallDataTable>()
                    .GetTable<GenericListTable<PhotoWallLocationData>>($"PhotoWall_{Page.LocationId}");
                var locationData = locationTable?.First(x => x.SegmentId == rewardEntry.Value.SegmentId);
                
                var incomeArgs = new Tracking.DataClasses.CurrencyItemIncomeArgs
                {
                    item_name01 = rewardPoolDatas.Count > 0 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[0].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount01 = rewardPoolDatas.Count > 0 ? rewardPoolDatas[0].Amount : 0,
                    item_name02 = rewardPoolDatas.Count > 1 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[1].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount02 = rewardPoolDatas.Count > 1 ? rewardPoolDatas[1].Amount : 0,
                    item_name03 = rewardPoolDatas.Count > 2 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[2].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount03 = rewardPoolDatas.Count > 2 ? rewardPoolDatas[2].Amount : 0,
                    item_name04 = rewardPoolDatas.Count > 3 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[3].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount04 = rewardPoolDatas.Count > 3 ? rewardPoolDatas[3].Amount : 0,
                    item_name05 = rewardPoolDatas.Count > 4 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[4].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount05 = rewardPoolDatas.Count > 4 ? rewardPoolDatas[4].Amount : 0,
                    item_name06 = rewardPoolDatas.Count > 5 ?
                        Tracking.TrackingHelperFunctions.GetItemName(rewardPoolDatas[5].Id) :
                        Tracking.GameTrackingComponent.ItemName.ITEM_INVALID,
                    item_amount06 = rewardPoolDatas.Count > 5 ? rewardPoolDatas[5].Amount : 0,
                    gold_earned = goldReward != null ? goldReward.Amount : 0,
                    progress_index = Tracking.TrackingHelperFunctions.GetPlayerProgress(),
                    income_criteria = Tracking.GameTrackingComponent.IncomeCriteria.PHOTO_WALL_REWARD,
                    income_source = Tracking.GameTrackingComponent.IncomeSource.PHOTO_WALL_REWARD,
                    income_step = locationData.income_step
                };
                World.GetGlobalComponent<Tracking.GameTrackingComponent>().OnCurrencyItemIncomes(incomeArgs);
            }

            return reward != null;
        }

        /// <summary>
        /// Sends "close" at 0f to every AnimationActivator under the collection root, not only
        /// those registered with the conductor.
        /// </summary>
        public void TriggerCloseAnimation()
        {
            foreach (var component in CollectionSettings.Root.AllComponents.OfType<AnimationActivator>())
            {
                component.TriggerEvent("close", 0f);
            }
        }

        /// <summary>
        /// Same as TriggerCloseAnimation, but sends the "reveal" event.
        /// </summary>
        public void TriggerRevealAnimation()
        {
            foreach (var component in CollectionSettings.Root.AllComponents.OfType<AnimationActivator>())
            {
                component.TriggerEvent("reveal", 0f);
            }
        }
    }
}
