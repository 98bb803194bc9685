/*
 * Presents a scrollable 3D photo wall, one campaign location (or the event page) at a time, and
 * routes taps on its photos to story, event, purchase or reward flows. When added to the stage it
 * points the shared camera at the wall, lays out the masks, touch area and scroll area, and picks
 * the narrative and location to show. When it gains focus it runs either a photo reveal
 * (optionally followed by a reward claim) or the open animation. A CollectionController, rebuilt
 * for every page, turns drags into a scroll position that the per-frame handler advances. Most
 * sequences block UI input while they run and release it in a finally block. Removal from the
 * stage unhooks handlers, disposes the controller and restores the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.SideProgress;
using Game.PhotoWall;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Rewards;
using Game.Scripts;
using Game.Store;
using Game.Transitions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using UserInterface.Buttons;
using UserInterface.CollectionControllerStates;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Screens.RewardSummaries;
using UserInterface.Utils;
using Color32 = Ixtarex.Engine.Color32;
using EventHandler = System.EventHandler;
using Game.Characters;
using Game.Characters.Animators;

using Game.DataTables;
using Game.DailyLogin;
using Game.Tracking.DataClasses;
using Game.Narrative;
using static Ixtarex.Engine.World;

using CampaignDataTable = Game.DataTables.CampaignDataTable;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
    public class PhotoWall : UIMenu
    {
        /// <summary>
        /// Carries Parameters to a PhotoWall opened by the redirection system, so another screen
        /// can ask for the wall scrolled to a given narrative.
        /// </summary>
        public class PhotoWallRedirection : Redirection
        {
            public Parameters Parameters { get; set; }

            public PhotoWallRedirection(Parameters parameters)
            {
                this.Parameters = parameters;
            }

            /// <summary>
            /// Scans each campaign location's "PhotoWall_{id}" table for the first row whose reward
            /// pool contains the character's id. If one is found, it takes the last segment row
            /// with that row's segment id, builds a story from the segment's POI and returns a
            /// redirection to that story's narrative. It returns null if the character has a
            /// non-zero unlock level or if no location's table has a matching row.
            /// </summary>
            public static PhotoWallRedirection TryCreateRedirectionByCharacterReward(CharacterData characterData)
            {
                if (characterData.UnlockLevel == 0) // PhotoWall characters are bundle data and therefore have no unlock level
                {
                    foreach (CampaignDataTable.LocationData locationData in Root.GetGlobalComponent<Game.Components.Campaign>().Locations)
                    {
                        // A location without a photo wall table returns null here and is skipped.
                        GenericListTable<PhotoWallLocationData> table = Root.GetGlobalComponent<PhotoWallDataTable>().GetTable<GenericListTable<PhotoWallLocationData>>($"PhotoWall_{locationData.Id}");

                        if (table != null)
                        {
                            DailyLoginDataTable dailyLoginDataTable = Root.GetGlobalComponent<DailyLoginDataTable>();

                            // Rows whose reward pool lookup returns null are treated as not
                            // matching rather than failing.
                            PhotoWallLocationData photoWallLocationData = table.Table.FirstOrDefault(row =>
                            {
                                IReadOnlyList<RewardPoolData> rewardPoolData = dailyLoginDataTable.GetRewardPoolData(row.RewardPool);
                                return rewardPoolData != null && rewardPoolData.Any(reward => reward.Id == characterData.Id);
                            });

                            if (photoWallLocationData != null)
                            {
                                // LastOrDefault picks the final segment row sharing the segment
                                // id, so the redirection targets the POI listed last for that
                                // segment.
                                PhotoWallSegmentData lastPhotoWallSegmentData = Root.GetGlobalComponent<PhotoWallDataTable>().GetTable<GenericListTable<PhotoWallSegmentData>>("PhotoWallSegments").Table.LastOrDefault(segData => segData.SegmentId == photoWallLocationData.SegmentId);

                                Progression progression = Root.GetGlobalComponent<Progression>();

                                Story storyFromPOI = progression.CreateStory(lastPhotoWallSegmentData.POI);

                                Parameters parameters = new Parameters
                                {
                                    NarrativeId = storyFromPOI.NarrativeId
                                };

                                PhotoWallRedirection photoWallRedirection = new PhotoWallRedirection(parameters);
                                return photoWallRedirection;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Options for opening the wall. With no Parameters object, the narrative is chosen by the
        /// fallback chain in InitCurrentNarrative, and neither a reveal nor a reward claim runs.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// When true, any narrative passed in is replaced by the most recent event narrative
            /// photo in the save data.
            /// </summary>
            public bool OpenedFromEventMenu { get; set; }
            public string NarrativeId { get; set; }
            /// <summary>
            /// Makes the first focus-in play the reveal sequence for NarrativeId instead of the
            /// plain open sequence.
            /// </summary>
            public bool RevealPhoto { get; set; }
            /// <summary>
            /// Only read when RevealPhoto is set: the reward line is shown locked during the
            /// reveal, then segment rewards for NarrativeId are claimed and animated.
            /// </summary>
            public bool GivePhotoRewards { get; set; }
        }

        /// <summary>
        /// Duration of each photo fly-forward and fly-back transition in TransformPhoto.
        /// </summary>
        private readonly Time transitionDuration = Time.FromMilliseconds(300);
        /// <summary>
        /// Particle sequences for the reveal effect. ShowRevealParticle picks one of the three by
        /// the photo's left, middle or right slot on the wall.
        /// </summary>
        private readonly List<string> revealSequenceLeft = new List<string> { "photo_flyer_start", "photo_flyer_fly_left" };
        private readonly List<string> revealSequenceMid = new List<string> { "photo_flyer_start", "photo_flyer_fly_mid" };
        private readonly List<string> revealSequenceRight = new List<string> { "photo_flyer_start", "photo_flyer_fly_right" };

        public const string TooltipNodeName = "tooltip_node";

        public MovieClip bg;
        public ButtonCloseScreen btnClose;
        public PhotoWallHeader header;
        public MovieClip topMask;
        public MovieClip bottomMask;
        public MovieClip touchArea;
        public UIScrollBar scrollBar;

        private Parameters parameters;
        private Sprite scrollArea;
        private PhotoWallCollection photoWallCollection;
        private CollectionController collectionController;
        /// <summary>
        /// Page currently shown, with its index. The index drives the left/right button visibility
        /// and the neighbour lookup in GetIndexedLocationAt. A null Value means no location
        /// matched, and the open sequence is then skipped.
        /// </summary>
        private IndexedValue<int, CampaignDataTable.LocationData> currentLocation;
        /// <summary>
        /// Entry that StartRewardSequence animated. ContinueRewardSequence reads it to play the
        /// claim animation, so the two must run in that order.
        /// </summary>
        private GameObject rewardEntry = null;
        /// <summary>
        /// Set after the first focus-in completes, so regaining focus later (for example after a
        /// confirmation screen closes) does not replay the open animation.
        /// </summary>
        private bool isOpenSequenceShown = false;
        /// <summary>
        /// At most one reward tooltip exists. It is disposed before a new one is made, when
        /// scrolling starts, and on a page switch.
        /// </summary>
        private ChestContentTooltipBubble tooltip;
        /// <summary>
        /// Guards OnPostFocusIn against running again while its awaited sequences are still in
        /// progress.
        /// </summary>
        private bool isInFocusIn = false;
        /// <summary>
        /// Number of island locations, plus one page when an event is active or was joined. For
        /// example, 4 islands and an active event give 5 pages.
        /// </summary>
        private int pageCount
        {
            get
            {
                return Root.GetGlobalComponent<CampaignDataTable>().Locations.Where(loc => loc.Type == CampaignDataTable.LocationType.Island).Count() + (this.CanShowEventPage() ? 1 : 0);
            }
        }

        public event EventHandler OnEntered;
        public event Action OnClose;

        /// <summary>
        /// Seeds CurrentNarrativeId from the parameters, which may be null. It can still be
        /// replaced in OnAddedToStage.
        /// </summary>
        public PhotoWall(Parameters parameters = null)
        {
            this.parameters = parameters;
            this.CurrentNarrativeId = parameters?.NarrativeId;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Uses the first PhotoWallCollection component found in the world. First throws if the
            // scene has none.
            photoWallCollection = Root.Instance.Stage.World.Root.AllComponents.OfType<PhotoWallCollection>().First();

            MainMenuLogic mainMenuLogic = Root.GetGlobalComponent<MainMenuLogic>();
            CameraBrain cameraBrain = mainMenuLogic.CameraBrain;

            // If nothing holds the camera, the wall takes control (PHOTOWALL) and places the
            // possessed camera at its current position with no rotation and the wall's FOV. If the
            // camera is already frozen by another owner, only the FOV changes. OnRemovedFromStage
            // undoes whichever case happened.
            if (!cameraBrain.IsFrozen)
            {
                cameraBrain.FreezeCamera(true, CameraBrain.ControlType.PHOTOWALL);
                cameraBrain.SetBaseCamera(null);
                cameraBrain.PossessedCamera.SetCameraTransformation(cameraBrain.PossessedCamera.GameObject.WorldPosition, Quaternion.Identity, photoWallCollection.PhotoWallScreenFOV);
            }
            else
            {
                cameraBrain.SetFOV(photoWallCollection.PhotoWallScreenFOV);
            }

            // The background fade follows the screen alpha. StartOpenSequence drops it to 0 and
            // tweens it back up; CloseAnimation tweens it down.
            this.SetBackgroundFade(1f);

            // Masks span the full viewport and are centred horizontally. Header and mask heights
            // grow by the notch sizes so content stays clear of device cutouts.
            this.topMask.Width = this.bottomMask.Width = Root.Instance.LocalViewport.Width;
            this.topMask.X = this.bottomMask.X = this.header.X = Root.Instance.LocalViewport.Width / 2;
            this.header.Y += Root.topNotchSize;
            this.topMask.Height += Root.topNotchSize;
            this.bottomMask.Height += Root.bottomNotchSize;
            this.bottomMask.Y = Root.Instance.LocalViewport.Height;

            this.btnClose.TouchTap += BtnClose_TouchTap;
            this.header.btnLeft.TouchTap += BtnLeft_TouchTap;
            this.header.btnRight.TouchTap += BtnRight_TouchTap;
            // The touch area fills the vertical gap between the header's bottom and the close
            // button's top. Its Y adds half that height to the header's bottom, which is the
            // midpoint of the gap.
            this.touchArea.Width = Root.Instance.Stage.LocalViewport.Width;
            this.touchArea.Height = this.btnClose.GetBounds(this).Top - this.header.GetBounds(this).Bottom;
            this.touchArea.Y = this.header.GetBounds(this).Bottom + this.touchArea.Height / 2;
            this.touchArea.TouchTap += TouchAreaTapped;

            this.photoWallCollection.RewardTap += PhotoWallCollection_RewardTap;
            this.photoWallCollection.PhotoTap += PhotoWallCollection_PhotoTap;

            // Drives the collection controller and scroll bar every frame until OnRemovedFromStage
            // removes this handler.
            this.EnterFrame += this.LevelIntro_EnterFrame;

            // The narrative must be chosen before the location lookup, because the location is the
            // one whose POIs contain that narrative.
            this.InitCurrentNarrative();
            this.currentLocation = this.GetIndexedLocationByNarrative(this.CurrentNarrativeId);

            // An invisible rectangle (white with zero alpha) from the header's bottom to the
            // bottom mask's top. It gives the scroll bar its extent and is inserted at child index
            // 1, low in the display order.
            this.scrollArea = new Sprite();
            this.scrollArea.Name = "scrollArea";
            this.scrollArea.Graphics.BeginFill(Color32.White.WithA(0));
            float halfTopMaskH = this.header.GetBounds(this).Bottom;
            float halfBottomMaskH = this.bottomMask.GetBounds(this).Top;
            this.scrollArea.Graphics.DrawRect(0, 0, Root.Instance.LocalViewport.Width, halfBottomMaskH - halfTopMaskH);
            this.scrollArea.Y = halfTopMaskH;
            this.AddChildAt(this.scrollArea, 1);

            // Instantiate scroll bar.
            this.scrollBar = new UIScrollBar(scrollArea);
            this.scrollBar.HideAutomatically = true;
            this.scrollArea.AddChild(this.scrollBar);
            // The scroll bar sits 16 units in from the right edge of the viewport.
            this.scrollBar.X = Root.Instance.LocalViewport.Width - 16;

            // Redirections that nothing else handles while the wall is open are sent to
            // RedirectionFallback, which gets this screen out of the way first.
            RedirectionHandler.SetUnhandled(RedirectionFallback);
        }

        /// <summary>
        /// Only bundle rewards show a tooltip, and only when the tapped object has a child named
        /// TooltipNodeName. The tooltip is placed at that node's world position converted to this
        /// screen's local space.
        /// </summary>
        private void PhotoWallCollection_RewardTap(GameObject photowallObject, PhotoWallEntry photoEntry)
        {
            if (photoEntry.Reward.ImageData.IsBundle)
            {
                GameObject tooltipNodeObject = photowallObject.GetChildByName(TooltipNodeName, true);

                if (tooltipNodeObject != null)
                {
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tab");

                    var tooltipLocalPosition = this.WorldToLocal(tooltipNodeObject.WorldPosition);
                    var quantifiedRewards = photoEntry.GetQuantifiedRewards().ToList();

                    TryDisposeTooltip();

                    this.tooltip = FlashTools.CreateRewardToolTip(quantifiedRewards, tooltipLocalPosition.X, tooltipLocalPosition.Y);
                    this.AddChild(this.tooltip);
                }
            }
        }

        /// <summary>
        /// Detaches the tooltip from its parent, if any, before disposing it, and clears the field
        /// so the next tap creates a fresh one.
        /// </summary>
        private void TryDisposeTooltip()
        {
            if (tooltip != null)
            {
                tooltip.Parent?.RemoveChild(tooltip);
                tooltip.Dispose();
                tooltip = null;
            }
        }

        /// <summary>
        /// Event redirections pop this menu at once. Any other redirection first plays the full
        /// close animation through Close. Both cases report Forwarded.
        /// </summary>
        private async Task<RedirectionStatus> RedirectionFallback(Redirection redirection)
        {
            if (redirection is EventMain.TLERedirection)
            {
                Root.Instance.MenuStack.Pop();
            }
            else
            {
                await this.Close();
            }

            return RedirectionStatus.Forwarded;
        }

        /// <summary>
        /// Picks the narrative to focus. From the event menu, it uses the last saved narrative
        /// photo that is an event narrative. Otherwise it keeps the given id, then tries the first
        /// in-progress entry, then the last interacted narrative. If every source is null or empty,
        /// it falls back to the first POI narrative of the map's current location.
        /// </summary>
        private void InitCurrentNarrative()
        {
            if (this.parameters?.OpenedFromEventMenu ?? false)
            {
                NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
                // When no photo matches, LastOrDefault yields a default key/value pair whose
                // string Key is null, so the map fallback below applies.
                CurrentNarrativeId = narrativeMode.SaveData.NarrativePhotos.LastOrDefault(photo => narrativeMode.IsNarrativeTLE(photo.Key)).Key;
            }
            else
            {
                if (string.IsNullOrEmpty(CurrentNarrativeId))
                {
                    CurrentNarrativeId = GetFirstInProgressNarrativeId();
                }

                if (string.IsNullOrEmpty(CurrentNarrativeId))
                {
                    CurrentNarrativeId = GetLastInteractedNarrativeId();
                }
            }

            if (string.IsNullOrEmpty(CurrentNarrativeId))
            {
                Map map = GameApplication.Instance.World.GetGlobalComponent<MainMenuLogic>().Map;
                CurrentNarrativeId = map.CurrentLocation.Pois.FirstOrDefault()?.POIData?.Narrative;
            }
        }

        /// <summary>
        /// Takes the first unlocked entry on the active page and returns its left narrative if that
        /// is in progress, otherwise the right one. The result can be null if the entry has no
        /// right story or no entry exists.
        /// </summary>
        private string GetFirstInProgressNarrativeId()
        {
            IndexedValue<int, PhotoWallEntry> unlockedEntry = photoWallCollection.GetFirstUnlockedEntry();

            if (unlockedEntry.Value != null)
            {
                return unlockedEntry.Value.Left.IsInProgress ? unlockedEntry.Value.Left.NarrativeId : unlockedEntry.Value.Right?.NarrativeId;
            }

            return null;
        }

        private string GetLastInteractedNarrativeId()
        {
            var narrativeSaveData = Root.GetGlobalComponent<NarrativeMode>().SaveData;

            return narrativeSaveData.LastInteractedNarrative;
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            // Defers the focus work to the world context, so the sequences start after the focus
            // change has finished.
            this.Stage.World.Context.Post(OnPostFocusIn);
        }

        private async void OnPostFocusIn()
        {
            if (isInFocusIn)
            {
                return;
            }

            Root.Instance.AudioGlobalActor?.StartAction("stop_sfx_amb_main_menu");
            this.isInFocusIn = true;

            // A reveal consumes its parameters once. It reveals the photo and, if rewards are
            // requested and ClaimRewardsIfAny finds some, animates the claim and then scrolls on
            // to the next unlocked story.
            if (parameters != null && parameters.RevealPhoto)
            {
                await StartRevealSequence(parameters.GivePhotoRewards);

                if (parameters.GivePhotoRewards)
                {
                    bool hasRewards = photoWallCollection.ClaimRewardsIfAny(parameters.NarrativeId, out PhotoWallSegmentReward segmentReward);

                    if (hasRewards)
                    {
                        await StartRewardSequence(segmentReward);
                        await ContinueRewardSequence();

                    }

                    segmentReward = null;
                }
            }
            else if (!isOpenSequenceShown && currentLocation.Value != null)
            {
                await StartOpenSequence();
            }

            isOpenSequenceShown = true;
            // Clearing parameters stops a later focus-in from repeating the reveal or the reward
            // claim.
            parameters = null;
            this.isInFocusIn = false;

            OnEntered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the "Fade" shader property on the first material component of the wall
        /// background.
        /// </summary>
        private void SetBackgroundFade(float alpha)
        {
            photoWallCollection.Background.EnumerateMaterialComponents().First()
                .SetPropertyValue("Fade", alpha);
        }

        /// <summary>
        /// For example, with 5 pages, index 0 hides the left button and index 4 hides the right
        /// one.
        /// </summary>
        private void UpdateButtonVisibility(int index)
        {
            header.btnLeft.Visible = index > 0;
            header.btnRight.Visible = index + 1 < pageCount; ;
        }

        /// <summary>
        /// Opens on the segment that contains the current narrative. If the narrative itself is
        /// further along, it scrolls there after DelayBeforeScrollOnOpen. Then it waves the
        /// narrative's character and syncs the scroll bar. Input is released DelayAfterClose
        /// milliseconds after the sequence ends, or after a cancellation.
        /// </summary>
        private async Task StartOpenSequence()
        {
            try
            {
                FlashTools.DisableUiInput(true);
                UpdateButtonVisibility(currentLocation.Index);
                photoWallCollection.DoActivate(currentLocation.Value);

                int startIdx = photoWallCollection.GetSegmentStartIndex(CurrentNarrativeId);
                ScrollPosition scrollPosition = ScrollPosition.Center;
                CreateCollectionController(startIdx, scrollPosition);
                SetupHeader();
                header.Show();
                // The background starts fully faded out. The tween below raises this screen's
                // alpha from 0 to 1 over 450 ms, after the offset given by DelayAfterClose, and
                // copies it into the background fade on each update.
                SetBackgroundFade(0f);
                _ = Tween.To(this, (int)photoWallCollection.DelayAfterClose.Milliseconds, new TweenProperties(target: null, duration: 450f, easing: Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut)
                {
                    FromValues = new { alpha = 0f },
                    ToValues = new { alpha = 1f },
                    OnUpdate = _ => SetBackgroundFade(Alpha)
                });
                HideRevealParticle();

                // Entries must be loaded before the open clip plays and before scrolling, because
                // both act on the active entries.
                await photoWallCollection.AwaitAllActiveEntriesLoaded();
                PlayAnimationClip("open");

                int narrativeIdx = photoWallCollection.GetNarrativeIndex(CurrentNarrativeId);

                // When the narrative is the segment's first entry, the start position already
                // shows it and no extra scroll happens.
                if (startIdx != narrativeIdx)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(photoWallCollection.DelayBeforeScrollOnOpen.Milliseconds));

                    collectionController.ScrollToFloat(ConvertPositionTo(narrativeIdx, collectionController.EntriesPerScreen, scrollPosition));
                }

                PlayCharacterAnim(CurrentNarrativeId);

                scrollBar?.UpdateManually(collectionController.ViewRatio, collectionController.PositionRatio, true, false);
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                // Fire-and-forget, so the finally block does not wait for the delayed release.
                MoreAsync.FireAndForgetTask(DelayedInputRelease());
            }
        }

        private async Task DelayedInputRelease()
        {
            await Task.Delay((int)photoWallCollection.DelayAfterClose.Milliseconds);
            FlashTools.DisableUiInput(false);
        }

        /// <summary>
        /// Replaces any previous controller with one bound to the touch area and the current
        /// collection. The scale factor is the root's applied Y scale divided by the BgScaler zoom,
        /// or by 1 without a BgScaler; for example, 2 / 1.25 gives 1.6. The controller then jumps
        /// straight to startIdx, converted by scrollPosition.
        /// </summary>
        private void CreateCollectionController(int startIdx, ScrollPosition scrollPosition)
        {
            float scaleFactor = photoWallCollection.CollectionSettings.Root.AppliedScale.Y / (photoWallCollection.CollectionSettings.Root.GetComponent<BgScaler>()?.Zoom ?? 1f);

            collectionController?.Dispose();
            collectionController = new CollectionController(touchArea, photoWallCollection, scaleFactor);
            collectionController.StateChanged += StageChanged;
            float startPosition = ConvertPositionTo(startIdx, collectionController.EntriesPerScreen, scrollPosition);
            collectionController.JumpTo(startPosition);
        }

        /// <summary>
        /// Any drag, or the drift after one, removes the reward tooltip so it does not stay pinned
        /// to a photo that has moved away.
        /// </summary>
        private void StageChanged(ICollectionControllerState state)
        {
            if (state is Drifting || state is Dragging)
            {
                TryDisposeTooltip();
            }
        }

        enum ScrollPosition
        {
            Top,
            Center,
            Bottom
        }

        /// <summary>
        /// Converts an entry index into a scroll position that places the entry at the top, centre
        /// or bottom of the view. With 5 entries per screen and index 3: Top gives 5, Bottom gives
        /// 1, Center gives 3.25. The Center offset is a fixed 0.25, whatever the screen size.
        /// </summary>
        private float ConvertPositionTo(float posIdx, float entriesPerScreen, ScrollPosition scrollTo)
        {
            switch (scrollTo)
            {
                case ScrollPosition.Top:
                    posIdx += (entriesPerScreen - 1) / 2f;
                    break;
                case ScrollPosition.Bottom:
                    posIdx -= (entriesPerScreen - 1) / 2f;
                    break;
                // We also need to compensate for the missing halves on start and end.
                case ScrollPosition.Center:
                    posIdx += 0.25f;
                    break;
            }

            return posIdx;
        }

        /// <summary>
        /// Scrolls the narrative's photo to the centre, waits for entries to load, plays the open
        /// clip with the reveal particle, and awaits the photo's own reveal animation.
        /// </summary>
        private async Task StartRevealSequence(bool mayGiveRewards = false)
        {
            try
            {
                FlashTools.DisableUiInput(true);

                UpdateButtonVisibility(currentLocation.Index);
                photoWallCollection.DoActivate(currentLocation.Value);

                int narrativeIdx = photoWallCollection.GetNarrativeIndex(CurrentNarrativeId);
                CreateCollectionController(narrativeIdx, ScrollPosition.Center);
                SetupHeader();

                await photoWallCollection.AwaitAllActiveEntriesLoaded();

                // Disable line to free space for the photo
                // this will only work if photos are close to lines (revisit if later designs contradict this)
                if (mayGiveRewards)
                {
                    GameObject rewardLine = photoWallCollection.GetRewardLine(CurrentNarrativeId);
                    if (rewardLine != null)
                    {
                        DisableRewardLine(rewardLine);
                        // The counter is updated right after the line is shown locked, so the
                        // header count and the locked look appear together.
                        photoWallCollection.UpdateSegmentCounter(CurrentNarrativeId);
                    }
                }

                // start animation to show mini photo
                ShowRevealParticle();
                PlayAnimationClip("open");

                // start zoom on photo
                GameObject photoObj = photoWallCollection.GetPhotoObject(CurrentNarrativeId);
                // Without a photo object for the narrative, the sequence ends after the open clip,
                // with no reveal animation.
                if (photoObj != null)
                {
                    var photoWallPicture = photoObj.GetComponent<PhotoWallPicture>();
                    await photoWallPicture.RevealAsync(photoWallCollection.DelayBeforeReveal);
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }


        /// <summary>
        /// Scrolls the reward line to the bottom of the view and waits on a TaskCompletionSource.
        /// The completion source is set only after the reward animations and the reward screen have
        /// finished.
        /// </summary>
        private async Task StartRewardSequence(PhotoWallSegmentReward segmentReward)
        {
            try
            {
                FlashTools.DisableUiInput(true);

                await Task.Delay(TimeSpan.FromMilliseconds(photoWallCollection.DelayAfterRevealStart.Milliseconds));

                TweenCancellationToken ct = this.CreateCancellation();
                float delayBeforePushScreen = 0f;

                // First throws if no entry on the active page holds this reward, so the claimed
                // reward must belong to the page that is shown.
                var rewardLine = photoWallCollection.Page.Entries.First(kv => kv.Value.Reward == segmentReward);

                collectionController.ScrollToFloat(ConvertPositionTo(rewardLine.Index, collectionController.EntriesPerScreen, ScrollPosition.Bottom));

                // RunContinuationsAsynchronously keeps the code after the await below from running
                // inline inside the state-change handler when SetResult is called.
                TaskCompletionSource<bool> onScrollEnd = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Runs once, on the first controller state change after the scroll begins; it
                // unsubscribes itself straight away.
                async void OnRewardScrollStateChanged(ICollectionControllerState state)
                {
                    collectionController.StateChanged -= OnRewardScrollStateChanged;

                    // trigger claim animations
                    this.rewardEntry = this.photoWallCollection.GetCollectionEntryAt(rewardLine.Index);

                    foreach (var animator in this.rewardEntry.AllComponents.OfType<AnimationActivator>())
                    {
                        animator.TriggerEvent("reward");
                        // DisableRewardLine froze these animators at time scale 0, so the scale is
                        // reset before the reward clip can play.
                        animator.Animator.TimeScale = 1;
                        // The longest current clip decides how long to wait before the reward
                        // screen. For example, clips of 640 and 812.4 give 812.4, which CeilInt
                        // rounds up to 813 milliseconds for Task.Delay.
                        delayBeforePushScreen = GameMath.Max(delayBeforePushScreen, animator.Animator.CurrentClipLength);
                    }
                    // After DelayBeforeConfettiOnReward, the confetti object is enabled and each
                    // embedded animator restarts from time 0. The call is bound to this screen's
                    // cancellation token.
                    Tween.DelayedCall(photoWallCollection.DelayBeforeConfettiOnReward.Milliseconds, param =>
                     {
                         photoWallCollection.RewardAnimation.Enabled = true;

                         foreach (var item in photoWallCollection.RewardAnimation.AllComponents.OfType<EmbeddedAnimatorComponent>())
                         {
                             item.Time = 0f;
                         }
                     }, null, ct);


                    await Task.Delay(GameMath.CeilInt(delayBeforePushScreen));

                    // Resumes only after the player dismisses the reward screen.
                    await ShowRewardScreen("UI.AlbumCompleted", segmentReward.ImageData, segmentReward.RewardPoolData);

                    onScrollEnd.SetResult(true);
                }

                collectionController.StateChanged += OnRewardScrollStateChanged;

                await onScrollEnd.Task;
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Plays the claim animation on the entry StartRewardSequence stored and waits for its
        /// longest clip. It then scrolls to the next unlocked entry and waves that entry's
        /// in-progress character.
        /// </summary>
        private async Task ContinueRewardSequence()
        {


            try
            {
                FlashTools.DisableUiInput(true);
                TweenCancellationToken ct = this.CreateCancellation();

                float delayAfterClaim = 0f;
                // Starting the maximum at 0 means the wait is the longest claim clip, or no wait
                // if there are no animators.
                delayAfterClaim = EnableRewardLine(rewardEntry, delayAfterClaim);

                this.rewardEntry = null;
                await Task.Delay(GameMath.CeilInt(delayAfterClaim));

                // reveal of next narrative
                IndexedValue<int, PhotoWallEntry> unlockedEntry = photoWallCollection.GetFirstUnlockedEntry();
                if (unlockedEntry.Value != null)
                {
                    collectionController.ScrollTo(unlockedEntry.Index);

                    // Get the correct narrative and play the photo character's animation.
                    var narrativeId = unlockedEntry.Value.Left.IsInProgress ? unlockedEntry.Value.Left.NarrativeId : unlockedEntry.Value.Right?.NarrativeId;
                    PlayCharacterAnim(narrativeId);
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Shows the entry as locked: it enables the key chain child, tints the first character
        /// with the locked colour and swaps its rim light texture. It then jumps each animator into
        /// the reward state and freezes it with time scale 0. EnableRewardLine applies the reverse
        /// of each step.
        /// </summary>
        private void DisableRewardLine(GameObject rewardLine)
        {
            GameObject chain;
            if ((chain = rewardLine.GetChildByName("keychain_bdae", true)) != null)
            {
                chain.Enabled = true;
            }

            var character = rewardLine.AllComponents.OfType<CharacterAnimatorComponent>().FirstOrDefault();
            if (character != null)
            {
                character.GameObject.SetFadeToColorEnabled(true);
                character.GameObject.SetFadeToColorShaderParam(Root.GetGlobalComponent<Game.Components.GameSettings>().LockedCharacterColorInPhotoWall);
                character.GameObject.ChangeRimLightTexture("Textures/Characters/rimlight.tga", "Textures/Characters/rimlight_2.tga");
            }

            var animatorActivators = rewardLine.AllComponents.OfType<AnimationActivator>();

            foreach (var animatorActivator in animatorActivators)
            {
                animatorActivator.TriggerEvent("reward", 0f); // transition to state that does not move, but also does not show the chains
                animatorActivator.Animator.TimeScale = 0f;
            }
        }

        /// <summary>
        /// Undoes DisableRewardLine and triggers "claim" on each animator. It returns the larger of
        /// the passed-in delay and the longest current clip length.
        /// </summary>
        private float EnableRewardLine(GameObject rewardLine, float delayAfterClaim)
        {
            GameObject chain;
            if ((chain = rewardLine.GetChildByName("keychain_bdae", true)) != null)
            {
                chain.Enabled = false;
            }

            var character = rewardLine.AllComponents.OfType<CharacterAnimatorComponent>().FirstOrDefault();
            if (character != null)
            {
                character.GameObject.SetFadeToColorEnabled(false);
                character.GameObject.ChangeRimLightTexture("Textures/Characters/rimlight_2.tga", "Textures/Characters/rimlight.tga");
            }

            var animatorActivators = rewardLine.AllComponents.OfType<AnimationActivator>();
            foreach (var animatorActivator in animatorActivators)
            {
                animatorActivator.TriggerEvent("claim", 0f);
                delayAfterClaim = GameMath.Max(delayAfterClaim, animatorActivator.Animator.CurrentClipLength);
            }

            return delayAfterClaim;
        }

        /// <summary>
        /// Plays the close clip without fading the screen out, then activates the new location. The
        /// controller starts centred on that page's first unlocked entry. The scroll bar is synced
        /// and then hidden with alpha 0 until the next update shows it.
        /// </summary>
        private async Task SwitchTo(IndexedValue<int, CampaignDataTable.LocationData> indexedLocation)
        {
            try
            {
                FlashTools.DisableUiInput(true);
                TryDisposeTooltip();
                UpdateButtonVisibility(indexedLocation.Index);
                // The old page's close clip has to finish before DoActivate swaps the page
                // contents.
                await CloseAnimation(false);
                photoWallCollection.DoActivate(indexedLocation.Value);

                IndexedValue<int, PhotoWallEntry> unlockedEntry = photoWallCollection.GetFirstUnlockedEntry();
                CreateCollectionController(unlockedEntry.Index, ScrollPosition.Center);
                SetupHeader();
                header.Show();
                await photoWallCollection.AwaitAllActiveEntriesLoaded();

                PlayAnimationClip("open");

                await Task.Delay(TimeSpan.FromMilliseconds(photoWallCollection.DelayBeforeScrollOnOpen.Milliseconds));

                if (this.scrollBar != null)
                {
                    this.scrollBar.UpdateManually(collectionController.ViewRatio, collectionController.PositionRatio, true);
                    this.scrollBar.Alpha = 0;
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Turns reward pool rows into quantified rewards through the reward facade's Parse, pushes
        /// the reward screen, and completes only when that screen leaves the stage.
        /// </summary>
        private async Task ShowRewardScreen(string titleLocId, RewardImageData imageData, IReadOnlyList<RewardPoolData> rewardPoolData)
        {
            var rewardFacade = Root.Instance.RewardFacade;
            var items = rewardPoolData.Select(reward =>
                                new QuantifiedReward(rewardFacade.Parse(reward.Id), reward.Amount, false));

            var rewardScreen = RewardScreenFactory.CreateFromData(new Data()
            {
                EntryId = string.Empty,
                ImageData = imageData,
                Rewards = items.ToList(),
                TitleId = titleLocId
            });
            Root.Instance.MenuStack.Push(rewardScreen);
            await rewardScreen.WhenRemovedFromStage();
        }

        /// <summary>
        /// Event pages use the fixed page id "TLE" and the event album label. Island pages use
        /// their location id, with "POIs." + id as the label key. The completed and total story
        /// counts come from the active collection.
        /// </summary>
        private void SetupHeader()
        {
            string photoWallCurrentPage;
            string locLabel;

            if (currentLocation.Value.Type == CampaignDataTable.LocationType.TLE)
            {
                locLabel = "UI.EventAlbumCollection";
                photoWallCurrentPage = "TLE";
            }
            else
            {
                photoWallCurrentPage = currentLocation.Value.Id;
                locLabel = "POIs." + currentLocation.Value.Id;
            }

            this.header.Init(photoWallCurrentPage, locLabel, this.photoWallCollection.CompletedStoriesCount, this.photoWallCollection.StoriesCount);
        }

        private void HideRevealParticle()
        {
            if (photoWallCollection.RevealParticle != null)
            {
                photoWallCollection.RevealParticle.Enabled = false;
            }
        }

        /// <summary>
        /// Chooses the particle sequence by the photo's slot. If the slot matches none of the three
        /// cases, the last assigned sequence stays in place. The particle is enabled only when it
        /// has a SequenceAnimatorComponent.
        /// </summary>
        private void ShowRevealParticle()
        {
            var sequenceAnimator = photoWallCollection.RevealParticle?.GetComponent<SequenceAnimatorComponent>();
            if (sequenceAnimator != null)
            {
                switch (photoWallCollection.GetPhotoPosition(CurrentNarrativeId))
                {
                    case PhotoWallCollection.PhotoPosition.Left:
                        sequenceAnimator.Sequence = revealSequenceLeft;
                        break;
                    case PhotoWallCollection.PhotoPosition.Mid:
                        sequenceAnimator.Sequence = revealSequenceMid;
                        break;
                    case PhotoWallCollection.PhotoPosition.Right:
                        sequenceAnimator.Sequence = revealSequenceRight;
                        break;
                }

                photoWallCollection.RevealParticle.Enabled = true;
            }
        }

        /// <summary>
        /// Walks photo object, then PhotoWallPicture, then character reference, then its first
        /// child's animation controller. It stops silently at any missing link, otherwise forces
        /// the "waving" animation with loop 0.
        /// </summary>
        private void PlayCharacterAnim(string narrativeId)
        {
            var photoObj = photoWallCollection.GetPhotoObject(narrativeId);

            if (photoObj == null) return;

            var photowallPicture = photoObj.GetComponent<PhotoWallPicture>();

            if (photowallPicture == null) return;

            var characterObj = photowallPicture.CharacterReference;

            if (characterObj == null) return;

            characterObj.Children.FirstOrDefault()
                ?.GetComponent<Game.Characters.Animators.CharacterAnimationController>()
                ?.ForceAnimation("waving", loop: 0);
        }

        /// <summary>
        /// The same clip name goes both to the animation conductor as an event and to the root's
        /// cinematic component.
        /// </summary>
        private void PlayAnimationClip(string clipName)
        {
            photoWallCollection?.AnimationConductor.TriggerEvent(clipName);
            photoWallCollection?.CollectionSettings.Root.GetComponent<CinematicComponent>().Play(clipName);
        }

        /// <summary>
        /// Narrative the wall is focused on. It is set in the constructor and InitCurrentNarrative,
        /// and reveal, scroll and particle placement all use it.
        /// </summary>
        public string CurrentNarrativeId { get; private set; }

        /// <summary>
        /// Returns the first location, with its index in the data table, that has a POI whose main
        /// or either customization narrative equals narrativeId. When none match, FirstOrDefault's
        /// default is returned, and callers test Value for null.
        /// </summary>
        private IndexedValue<int, CampaignDataTable.LocationData> GetIndexedLocationByNarrative(string narrativeId)
        {
            var campaignDataTable = Root.GetGlobalComponent<CampaignDataTable>();

            var locationData = campaignDataTable.Locations.Indexed()
                .FirstOrDefault(kv => kv.Value.Pois
                    .Any(poiData => poiData.Narrative == narrativeId || poiData.CustomizationNarrative1 == narrativeId || poiData.CustomizationNarrative2 == narrativeId));

            return locationData;
        }

        /// <summary>
        /// On the event page, any index returns the last campaign location with its index.
        /// Otherwise idx must be a valid position in AllLocations, since ElementAt throws outside
        /// that range.
        /// </summary>
        private IndexedValue<int, CampaignDataTable.LocationData> GetIndexedLocationAt(int idx)
        {
            var campaign = Root.GetGlobalComponent<Game.Components.Campaign>();

            if (currentLocation.Value.Type == CampaignDataTable.LocationType.TLE)
            {
                return campaign.Locations.Indexed().Last();
            }
            else
            {
                return campaign.AllLocations.Indexed().ElementAt(idx);
            }
        }

        /// <summary>
        /// Completed stories open the photo confirmation. Unfinished event stories take the event
        /// path, checked before the unlocked test. Unlocked or in-progress main stories redirect to
        /// their narrative, and locked ones show the unlock dialog.
        /// </summary>
        private void PhotoWallCollection_PhotoTap(GameObject tappedPhoto, Story story, bool tappedButton)
        {
            var isStoryCompleted = Root.GetGlobalComponent<Progression>().IsNarrativeCompleted(story.NarrativeId);
            var isInProgress = Root.GetGlobalComponent<Game.Components.Campaign>().IsNarrativeInProgress(story.NarrativeId);

            if (isStoryCompleted)
            {
                HandlePhotoConfirmation(tappedPhoto, story);
            }
            else
            {
                if (story is TLEStory tleStory)
                {
                    HandleUnfinishedTLETap(tappedPhoto, tleStory, tappedButton);
                }
                else if (story.Unlocked || isInProgress)
                {
                    HandleMainStoryRedirection(story);
                }
                else if (!story.Unlocked)
                {
                    HandleLockedStory(story);
                }
            }
        }

        private async void HandleLockedStory(Story story)
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tap_lock_photo");
            await FlashTools.PushScreenWithBlurAsync(new UnlockPhoto(story));
        }

        /// <summary>
        /// Remembers the photo background's local transform, shows the confirmation, flies the
        /// photo forward, waits until the confirmation closes, and then flies the photo back to the
        /// saved transform.
        /// </summary>
        private async void HandlePhotoConfirmation(GameObject tappedPhoto, Story story)
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_select_ball");

            GameObject photo = tappedPhoto.GetChildByName("photo_bg", true);
            Transform originalTransform = photo.LocalTransform;

            PhotoConfirmation photoConfirmation = await this.ShowPhotoConfirmation(story);
            await this.FlyPhotoForward(photo, story);
            await photoConfirmation.WhenRemovedFromStage();
            await this.FlyPhotoBack(photo, originalTransform);
        }

        private void HandleMainStoryRedirection(Story story)
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");

            if (story is CustomizationStory customizationStory)
            {
                this.Redirect(new POICustomization.POIRedirection(story.POIAndCustomization.POI, story.NarrativeId));
            }
            else
            {
                this.Redirect(new MainMenu.NarrativeRedirection(story.POIAndCustomization, false));
            }
        }

        /// <summary>
        /// When the purchase overlay is visible and the button itself was tapped, it buys the
        /// story's photo price tier. On success it hides the overlay, moves the narrative to its
        /// first step and opens the event. A tap on an unlocked picture opens the event without a
        /// purchase, and a tap on a locked picture without the button does nothing.
        /// </summary>
        private async void HandleUnfinishedTLETap(GameObject tappedPhoto, TLEStory story, bool tappedButton)
        {
            var photoWallPicture = tappedPhoto.GetComponent<PhotoWallPicture>();
            var purchasePhoto = photoWallPicture.PhotoPurchaseReference.GameObject;

            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
            if (purchasePhoto.Enabled && tappedButton)
            {
                var storeItem = Root.Instance.StoreManager.GetStoreItem(story.POIAndCustomization.POI.PhotoPriceTier);
                var success = await storeItem.Buy(arg => { /* Empty since this is a free unlock after purchase */ });

                if (success)
                {
                    purchasePhoto.Enabled = false;

                    CampaignDataTable.LocationData location = Root.GetGlobalComponent<Game.Components.Campaign>().FindLocationForNarrative(story.NarrativeId);

                    CampaignDataTable.PoiData outroPoi = story.POIAndCustomization.POI;
                    CampaignDataTable.PoiData introPoi = location.Pois.Where(p => p.POI == outroPoi.UnlockBy.First()).First();

                    NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();

                    narrativeMode.AccelerateToFirstStep(story.POIAndCustomization.NarrativeID);

                    this.TLERedirection(story);
                }
            }
            else if (!photoWallPicture.Locked)
            {
                this.TLERedirection(story);
            }
        }

        /// <summary>
        /// Looks up the location that owns the narrative and redirects to the event screen with
        /// NumberOfStoriesToForce set to 2.
        /// </summary>
        private void TLERedirection(Story story)
        {
            CampaignDataTable.LocationData location = Root.GetGlobalComponent<Game.Components.Campaign>().FindLocationForNarrative(story.NarrativeId);

            this.Redirect(new EventMain.TLERedirection
            {
                NumberOfStoriesToForce = 2,
                TLELocation = location
            });
        }

        /// <summary>
        /// Moves the photo in global space to a point from PhotoRetakeFlyToPosition and rotates it
        /// to the left or right pose; middle photos use the right one. Its render layer is switched
        /// to Foreground_Picture for the flight.
        /// </summary>
        private async Task FlyPhotoForward(GameObject photo, Story story)
        {
            try
            {
                FlashTools.DisableUiInput(true);

                // Dividing by the applied scale and multiplying by the local scale gives a world
                // scale of PhotoRetakeFlyToScale. For example, a fly-to scale of 1.5, an applied
                // scale of 0.5 and a local scale of 1 give a local scale of 3.
                Vector3 targetScale = new Vector3(photoWallCollection.PhotoRetakeFlyToScale / photo.AppliedScale.X, photoWallCollection.PhotoRetakeFlyToScale / photo.AppliedScale.Y, 1f) * photo.LocalScale;
                photo.RenderLayers = $"{RenderLayer.Foreground_Picture}";
                Game.PhotoWall.PhotoWallCollection.PhotoPosition position = photoWallCollection.GetPhotoPosition(story.NarrativeId);
                Quaternion endRotation = position == Game.PhotoWall.PhotoWallCollection.PhotoPosition.Left ? photoWallCollection.RotationLeft : photoWallCollection.RotationRight;
                Transform flyToTransform = new Ixtarex.Engine.Transform
                {
                    Translation = Root.Instance.Stage.World.MainCamera.ScreenRatioToWorld(photoWallCollection.PhotoRetakeFlyToPosition)
                        .NearestPointToPosition(photo.WorldPosition - photo.WorldRotation * Vector3.Front),
                    Scale = targetScale,
                    Rotation = endRotation
                };

                await this.TransformPhoto(photo, flyToTransform, positionReferenceMode: ReferenceMode.Global);
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Restores the saved local transform and clears the render layer override. Input is
        /// re-enabled only if this screen is still on a stage.
        /// </summary>
        private async Task FlyPhotoBack(GameObject photo, Transform originalTransform)
        {
            try
            {
                FlashTools.DisableUiInput(true);
                await this.TransformPhoto(photo, originalTransform);
                photo.RenderLayers = string.Empty;
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                if (this.Stage != null)
                {
                    FlashTools.DisableUiInput(false);
                }
            }
        }

        private async Task<PhotoConfirmation> ShowPhotoConfirmation(Story story)
        {
            PhotoConfirmation photoConfirmation = new PhotoConfirmation(true, false);
            photoConfirmation.SetNarrative(story.NarrativeId);
            // The photo is cleared each time the confirmation is added to the stage; the narrative
            // was set before the push.
            photoConfirmation.AddedToStage += (photoSender, photoArgs) =>
            {
                photoConfirmation.SetPhoto(null);
            };
            await FlashTools.PushScreenWithBlurAsync(photoConfirmation);
            return photoConfirmation;
        }

        /// <summary>
        /// Builds a transition on the photo's transform toward the target over transitionDuration
        /// and returns its completion task. Position and rotation are local unless the caller asks
        /// otherwise.
        /// </summary>
        private Task TransformPhoto(GameObject photo, Transform to, ReferenceMode positionReferenceMode = ReferenceMode.Local, ReferenceMode rotationReferenceMode = ReferenceMode.Local)
        {
            return Transitioning.Builder
                .Transform(photo, positionReferenceMode, rotationReferenceMode)
                .To(to)
                .Duration(transitionDuration)
                .AsCompletionTask;
        }

        /// <summary>
        /// Each frame, steps the controller by the world delta time and syncs the scroll bar to the
        /// controller's view and position ratios.
        /// </summary>
        private void LevelIntro_EnterFrame(object sender, EventArgs e)
        {
            if (this.collectionController != null)
            {
                Time deltaTime = Root.Instance.Stage.World.DeltaTime;
                this.collectionController.Update(deltaTime);
                this.scrollBar?.UpdateManually(this.collectionController.ViewRatio, this.collectionController.PositionRatio);
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // Starts the beach ambience again; the wall stopped the main menu ambience when it
            // gained focus.
            Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_main_menu_beach");

            this.SuspendLayout();
            this.EnterFrame -= this.LevelIntro_EnterFrame;
            this.scrollBar?.Hide();

            if (collectionController != null)
            {
                collectionController.StateChanged -= StageChanged;
                collectionController.Dispose();
                collectionController = null;
            }
            this.photoWallCollection.RewardTap -= PhotoWallCollection_RewardTap;
            this.photoWallCollection.PhotoTap -= PhotoWallCollection_PhotoTap;
            this.photoWallCollection.GameObject.Enabled = false;

            // The camera is reset and unfrozen only when the wall holds control (PHOTOWALL). If
            // another owner had already frozen it, only the earlier FOV is restored.
            if (Root.GetGlobalComponent<MainMenuLogic>() is MainMenuLogic mainMenuLogic)
            {
                CameraBrain cameraBrain = mainMenuLogic.CameraBrain;

                if (cameraBrain.Controller == CameraBrain.ControlType.PHOTOWALL)
                {
                    cameraBrain.ResetCamera();
                    cameraBrain.FreezeCamera(false, CameraBrain.ControlType.NONE);
                }
                else
                {
                    cameraBrain.SetLastFOV();
                }
            }
        }

        /// <summary>
        /// The back key acts on the close button, so it follows the same Close path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => this.btnClose;

        /// <summary>
        /// Turns the tap's global position into a camera ray and hands it to the collection without
        /// awaiting the result.
        /// </summary>
        private void TouchAreaTapped(object sender, TouchEventArgs touchEvent)
        {
            var ray = this.Stage.World.MainCamera.ScreenToWorld(touchEvent.GlobalPos);
            MoreAsync.FireAndForgetTask(this.photoWallCollection.Tap(ray));
        }

        /// <summary>
        /// currentLocation must be updated before SwitchTo, because SetupHeader and the button
        /// visibility read it.
        /// </summary>
        private async void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            currentLocation = GetIndexedLocationAt(currentLocation.Index - 1);

            if (currentLocation.Value != null)
            {
                await SwitchTo(currentLocation);
            }
        }

        private async void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            currentLocation = GetIndexedLocationAt(currentLocation.Index + 1);

            if (currentLocation.Value != null)
            {
                await SwitchTo(currentLocation);
            }
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            MoreAsync.FireAndForgetTask(Close());
        }

        /// <summary>
        /// Plays the fading close animation and raises OnClose. Popping the menu happens in
        /// finally, so it also runs after a cancellation.
        /// </summary>
        private async Task Close()
        {
            try
            {
                await CloseAnimation(true);
                OnClose?.Invoke();
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                Root.Instance.MenuStack.Pop();
            }
        }

        /// <summary>
        /// Input is disabled here and not re-enabled; the caller's finally block or the menu pop
        /// ends this state. When the screen exits, the first numeric argument to the 450 ms
        /// fade-out is delayAfterClose minus 250; for example, 600 gives 350.
        /// </summary>
        private async Task CloseAnimation(bool exitScreen)
        {
            FlashTools.DisableUiInput(true);
            PlayAnimationClip("close");
            header.Hide();
            int delayAfterClose = (int)photoWallCollection.DelayAfterClose.Milliseconds;
            if (exitScreen)
            {
                await Tween.To(this, delayAfterClose - 450f + 200f, new TweenProperties(target: new { alpha = 0f }, duration: 450f, easing: Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut)
                {
                    OnUpdate = _ => SetBackgroundFade(Alpha)
                }).WhenComplete();
            }
            else
            {
                await Task.Delay(delayAfterClose);
            }
        }

        /// <summary>
        /// True only if the first story matching the predicate sits as the left or right story of
        /// some entry that is not a reward entry.
        /// </summary>
        public bool HasValidEntry(Func<Story, bool> predicate)
        {
            var story = this.photoWallCollection.Page.EnumerateStories().FirstOrDefault(predicate);

            if (story != null)
            {
                var include = this.photoWallCollection.Page.Entries.Where(kv => !kv.Value.IsReward).FirstOrDefault(kv => (kv.Value.Left != null && kv.Value.Left == story) || (kv.Value.Right != null && kv.Value.Right == story)).Value != null;

                if (include)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any event location's event is running now or the player has joined it; this adds
        /// the extra page to pageCount.
        /// </summary>
        private bool CanShowEventPage()
        {
            SideProgressManager sideProgressManager = Root.GetGlobalComponent<SideProgressManager>();
            return Root.GetGlobalComponent<Game.Components.Campaign>().EventLocations.Any(eventLocation => sideProgressManager.IsEventActiveNow(eventLocation.GetEventName()) || sideProgressManager.HasParticipatedInEvent(eventLocation.GetEventName()));
        }

        // Returns offset between required and scrolled to index.
        public int ShowTutorialHandOnFirstStory(Func<Story, bool> predicate, Vector2 offset = default, bool tap = true, Range<int> scrollingTolerance = default, CancellationToken cancellationToken = default)
        {
            var story = this.photoWallCollection.Page.EnumerateStories().FirstOrDefault(predicate);

            // Reward and segment-name rows are skipped, so only photo entries can receive the
            // hand.
            var entry = this.photoWallCollection.Page.Entries.Where(kv => !kv.Value.IsReward && !kv.Value.IsSegmentName).FirstOrDefault(kv => (kv.Value.Left != null && kv.Value.Left == story) || (kv.Value.Right != null && kv.Value.Right == story));
            int entryIndex = GameMath.RoundInt(this.collectionController.Position);
            int offsetIndex = entryIndex - entry.Index;

            if (!(scrollingTolerance.Min < offsetIndex && offsetIndex < scrollingTolerance.Max))
            {
                entryIndex = entry.Index;
            }

            this.collectionController.ScrollTo(entryIndex);
            this.collectionController.StateChanged += StateChanged;

            // Runs on the first state change after the scroll starts. If cancellation has been
            // requested, it returns without unsubscribing or drawing anything.
            void StateChanged(ICollectionControllerState state)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                this.collectionController.StateChanged -= StateChanged;

                Sprite container = new Sprite();
                container.Name = "tutorialHelper";
                this.AddChild(container);

                // The photo object is found by the name given by its POIAndCustomization ToString.
                GameObject photo = this.photoWallCollection.CollectionSettings.Root.GetChildByName(story.POIAndCustomization.ToString(), true);

                var scnenNodes =
                    photo.EnumerateRecursively(_ => true).Where(o => !o.EditorOnly && o.Enabled)
                        .SelectMany(o => o.Components.OfType<SceneNodeComponent>());

                var scnenNodesBoxes = scnenNodes.Select(m => m.WorldBoundingBox);

                // The union of the world bounding boxes of all enabled, non-editor scene nodes
                // gives the area the hand points at, and its centre places the container.
                var bbox = scnenNodesBoxes.Aggregate(AxisBox3.Empty, (box1, box2) => AxisBox3.Union(box1, box2));
                container.SetPositionFromWorldPos(bbox.Center);

                // A tappable container gets a transparent rectangle the size of the projected box.
                // Tapping it behaves like tapping the photo, with tappedButton false.
                if (tap)
                {
                    container.Graphics.BeginFill(Color32.Black.WithA(0));

                    var localMinEdge = this.WorldToLocal(bbox.MaxEdge);
                    var localMaxEdge = this.WorldToLocal(bbox.MinEdge);
                    var localSize = localMinEdge - localMaxEdge;

                    container.Graphics.DrawRect(-localSize.X * 0.5f, -localSize.Y * 0.5f, localSize.X, localSize.Y);
                    container.Graphics.EndFill();
                    container.TouchTap += (s, e) => this.PhotoWallCollection_PhotoTap(photo, story, false);
                }

                var hand = Tutorial.ShowTutorialHandOnMc(container, tap: tap); // don't specify cancellation token to avoid cancellation out of context
                hand.X += offset.X;
                hand.Y += offset.Y;
            }

            return entryIndex - entry.Index;
        }

        /// <summary>
        /// Like ShowTutorialHandOnFirstStory, but it matches any entry, scrolls it to the bottom
        /// and adds no tap target. The box uses only mesh components that allow implicit bounding
        /// box updates.
        /// </summary>
        public void ShowTutorialHandOnFirstEntry(Func<PhotoWallEntry, bool> predicate, Vector2 offset = default, CancellationToken cancellationToken = default)
        {
            var entry = this.photoWallCollection.Page.Entries.FirstOrDefault(kv => predicate(kv.Value));

            this.collectionController.ScrollToFloat(ConvertPositionTo(entry.Index, collectionController.EntriesPerScreen, ScrollPosition.Bottom));
            this.collectionController.StateChanged += StateChanged;

            void StateChanged(ICollectionControllerState state)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                this.collectionController.StateChanged -= StateChanged;

                Sprite container = new Sprite();
                container.Name = "tutorialHelper";
                this.AddChild(container);

                GameObject photo = this.photoWallCollection.GetCollectionEntryAt(entry.Index);

                IEnumerable<MeshComponent> meshComponents = photo.EnumerateRecursively(_ => true)
                    .Where(o => !o.EditorOnly && o.Enabled)
                    .SelectMany(o => o.Components.OfType<MeshComponent>());

                var scnenNodesBoxes = meshComponents
                    .Where(m => m.AllowImplicitBoundingBoxUpdate)
                    .Select(m => m.WorldBoundingBox);

                var bbox = scnenNodesBoxes.Aggregate(AxisBox3.Empty, (box1, box2) => AxisBox3.Union(box1, box2));
                container.SetPositionFromWorldPos(bbox.Center);

                var hand = Tutorial.ShowTutorialHandOnMc(container); // don't specify cancellation token to avoid cancellation out of context
                hand.X += offset.X;
                hand.Y += offset.Y;
            }
        }

        /// <summary>
        /// Removes and disposes one container named "tutorialHelper" per call, if there is one.
        /// </summary>
        public void HideTutorialHand()
        {
            var tutorialContainer = this.GetChildByName("tutorialHelper");

            if (tutorialContainer != null)
            {
                this.RemoveChild(tutorialContainer);
                tutorialContainer.Dispose();
            }
        }

        /// <summary>
        /// The controller is created by the open, reveal or page-switch sequences, so this must not
        /// be called before one of them has run.
        /// </summary>
        public void EnableScrolling(bool enable)
        {
            this.collectionController.EnableScrolling(enable);
        }
    }
}
