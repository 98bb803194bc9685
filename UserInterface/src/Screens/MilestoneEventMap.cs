/*
 * Runs the full-screen map for a collection saga event. It shows eight milestone tiers, a token
 * progress bar and a chest, and places the event character beside the tier the player is working
 * toward. On entering the stage it builds the layout and starts the show animation. If rewards are
 * waiting to be claimed, it plays a chain of timed steps: fill the bar, complete the tier, bounce
 * the chest. It then claims the rewards and pushes a reward screen. When focus comes back, it
 * resumes the chain and either advances the map to the next milestone or shows the event-completed
 * screen. Pending awaits and tweens stop through the shared cts and tct when the screen leaves the
 * stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Screens.RewardSummaries;
using Game.Characters;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.CaptainPlanet;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Collections;
using Game.Components;
using Game.Characters.Animators;
using Game.DataTables;
using Game.SocialEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Scoring;
using Game.Utils;

namespace UserInterface.Screens
{
  public class MilestoneEventMap : UIMenu, IFastAccess
  {
    /// <summary>
    /// Visual parts of the screen; SetFastValue assigns them through tokens 1 to 23, and
    /// GetMilestoneEventTier also finds the milestone icons by their child names.
    /// </summary>
    public TemplateBg bg;
    public UITimer timer;
    public Textfield textTitle;
    public Textfield textDesc;
    public Textfield textProgress;
    public UIProgressBar progressBar;
    public MovieClip iconEvent;
    public IconChestMilestoneEvent iconChest;
    public MovieClip stars;
    public MovieClip renderMap;
    public MovieClip renderCharacter;
    public MovieClip iconTokenTick;
    public IconMilestoneEventTier milestone_1;
    public IconMilestoneEventTier milestone_2;
    public IconMilestoneEventTier milestone_3;
    public IconMilestoneEventTier milestone_4;
    public IconMilestoneEventTier milestone_5;
    public IconMilestoneEventTier milestone_6;
    public IconMilestoneEventTier milestone_7;
    public IconMilestoneEventTier milestone_8;
    public CharacterUnlockToken token;
    public UIButton btnInfo;
    public UIButton btnClose;

    /// <summary>
    /// Created in OnAddedToStage and cancelled in OnRemovedFromStage, so every awaited delay and
    /// asset load here stops once the screen is gone.
    /// </summary>
    CancellationTokenSource cts;
    /// <summary>
    /// Shared by both token-tick tweens, so a single Invoke(false) on removal stops them both.
    /// </summary>
    TweenCancellationToken tct;

    /// <summary>
    /// Four groups that FlashTools animates as a set when the screen opens and closes; fadeObjects
    /// keeps growing after setup, as milestones and the loaded character are added to it.
    /// </summary>
    DisplayObject[] topObjects;
    List<DisplayObject> bottomObjects;
    DisplayObject[] buttonObjects;
    List<object> fadeObjects;

    CollectionSagaMapEvent collectionSagaMapEvent;
    GameObject characterObject;
    ChestContentTooltipBubble chestContentTooltipBubble;
    Bitmap topMask;

    /// <summary>
    /// The rewarding index of the current milestone; the properties and methods below read it
    /// either as is or minus one, depending on whether unclaimed rewards exist.
    /// </summary>
    private int CurrentMilestoneProgress
    {
      get
      {
        return collectionSagaMapEvent.Rewarding.Progress;
      }
    }

    /// <summary>
    /// While rewards are still unclaimed, Progress already points past the milestone just reached,
    /// so that milestone (Progress - 1) supplies the requirement. Example: Progress 3 with
    /// unclaimed rewards reads milestone 2; with none it reads milestone 3.
    /// </summary>
    private int CurrentRequiredTokenCount
    {
      get
      {
        return collectionSagaMapEvent.Rewarding.AllUnclaimedRewards.Any() ? collectionSagaMapEvent.Rewarding.GetRequiredTokenCountForMilestone(CurrentMilestoneProgress - 1) : collectionSagaMapEvent.Rewarding.GetRequiredTokenCountForMilestone(CurrentMilestoneProgress);
      }
    }

    /// <summary>
    /// Uses the same Progress versus Progress - 1 choice as CurrentRequiredTokenCount, so that bar
    /// and text compare values from the same milestone.
    /// </summary>
    private int CurrentTokenProgress
    {
      get
      {
        return collectionSagaMapEvent.Rewarding.AllUnclaimedRewards.Any() ? collectionSagaMapEvent.Rewarding.GetTokenProgressForMilestone(CurrentMilestoneProgress - 1) : collectionSagaMapEvent.Rewarding.GetTokenProgressForMilestone(CurrentMilestoneProgress);
      }
    }

    /// <summary>
    /// All the logic in this class reads from this event, so it must not be null.
    /// </summary>
    public MilestoneEventMap(CollectionSagaMapEvent collectionSagaMapEvent)
    {
      this.collectionSagaMapEvent = collectionSagaMapEvent;
    }

    /// <summary>
    /// Falls back to the event that SEMComponent reports as running.
    /// </summary>
    public MilestoneEventMap()
      : this(Root.GetGlobalComponent<SEMComponent>().RunningEvent<CollectionSagaMapEvent>())
    {
    }

    protected override void OnAddedToStage(object sender, EventArgs e)
    {
      base.OnAddedToStage(sender, e);

      // Input stays blocked until the show animation's callback turns it back on, or until the
      // reward chain's finally block does so.
      FlashTools.DisableUiInput(true, Name);

      // Must exist before InitCharacter and LoadMap start, because both pass cts.Token into their
      // loads.
      cts = new CancellationTokenSource();

      // Runs synchronously until its first await, so the character is placed before the remaining
      // setup continues.
      InitCharacter().FireAndForgetTask();

      bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

      Topbar.Instance.Hide(true);

      Anchor(HorizontalAnchor.CENTER);

      LoadMap().FireAndForgetTask();

      UpdateProgressText();

      textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.X;

      textTitle.HtmlText = Root.Instance.Localization.FormatString(collectionSagaMapEvent.Title);

      var scoreIndicator = Root.Instance.Localization.FormatString("Items." + collectionSagaMapEvent.Scoring.ScoreIndicatorTag);
      var characterName = Root.Instance.Localization.FormatString("Characters." + collectionSagaMapEvent.ShowableCharacter);

      textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventMainTopSagaMapCollection" + collectionSagaMapEvent.Theme, scoreIndicator, characterName);

      // Sets an initial label at once; from then on MilestoneEventMap_EnterFrame refreshes it
      // every frame from the server time.
      TimeSpan timeLeft = Root.GetGlobalComponent<TimeManager>().GetRemainingTime(collectionSagaMapEvent.EndTime);
      timer.Label = Root.Instance.Localization.FormatDuration(timeLeft, 2);

      btnClose.TouchTap += BtnClose_TouchTap;
      btnInfo.TouchTap += BtnInfo_TouchTap;

      // The tick and the completed chest appear statically only when the event is finished and no
      // reward is waiting to be checked; otherwise the tick is hidden until ContinueInMap reveals
      // it with an animation.
      if (collectionSagaMapEvent.Rewarding.MaxProgressReached() && !collectionSagaMapEvent.Rewarding.HasUncheckedRewards())
      {
        ShowTokenTick(false);
        iconChest.ShowCompleted();
      }
      else {
        iconTokenTick.Visible = false;
      }

      InitProgressBar();

      iconChest.TouchTap += IconChest_TouchTap;

      EnterFrame += MilestoneEventMap_EnterFrame;

      // From design, the top notch background block should stick with the top, move down when there's up/down scrolling
      if (Root.topNotchSize > 0f)
      {
        // These three keep their positions, and every other child shifts down by the notch height.
        var notStickWithTop = new DisplayObject[]
        {
          bg,
          renderMap,
          btnClose
        };

        Children.Except(notStickWithTop).ForEach((DisplayObject mc) => mc.Y += Root.topNotchSize);
      }

      topObjects = new DisplayObject[]
      {
        textTitle,
        textDesc,
        timer,
      };

      bottomObjects = new List<DisplayObject>();

      buttonObjects = new DisplayObject[]
      {
        btnInfo,
        btnClose
      };

      fadeObjects = new List<object>()
      {
        renderMap,
        bg,
        renderCharacter,
        iconChest,
        stars,
        progressBar,
        textProgress,
        iconEvent,
        token,
        iconTokenTick
      };

      // Adds the eight milestone tiers to fadeObjects, so it has to run after the list is built
      // and before the show animation starts.
      UpdateMilestones();

      FlashTools.StartShowAnimation(topObjects,
                                    bottomObjects,
                                    buttonObjects,
                                    fadeObjects,
                                    callback: () =>
        {
          // When unclaimed rewards exist, input stays disabled and the reward chain takes over;
          // ContinueInMap's finally re-enables input later.
          if (collectionSagaMapEvent.Rewarding.AllUnclaimedRewards?.Count() > 0)
          {
            ShowRewardingAnimation();
          }
          else
          {
            FlashTools.DisableUiInput(false, Name);
          }
        });
    }

    /// <summary>
    /// Shows what the next milestone's chest contains. Any bubble still on stage is removed and
    /// disposed first, so only one exists at a time. Nothing happens once max progress is reached.
    /// </summary>
    void IconChest_TouchTap(object sender, TouchEventArgs touchEvent)
    {
      if (!collectionSagaMapEvent.Rewarding.MaxProgressReached())
      {
        if (chestContentTooltipBubble != null && chestContentTooltipBubble.Parent != null)
        {
          RemoveChild(chestContentTooltipBubble);
          chestContentTooltipBubble.Dispose();
        }

        // Indexes the milestone list with Progress itself; this handler is reached only while max
        // progress has not been reached.
        var milestoneRewards = collectionSagaMapEvent.Rewarding.Milestone[CurrentMilestoneProgress].Reward;
        chestContentTooltipBubble = new ChestContentTooltipBubble(milestoneRewards, iconChest.X, iconChest.Y - iconChest.Height / 2f);
        AddChild(chestContentTooltipBubble);
        chestContentTooltipBubble.StartShowAnimation(true);

        Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tapping_chest_icon");
      }
    }

    /// <summary>
    /// First half of the reward chain. Each delay is followed by a cancellation check, so removing
    /// the screen ends the chain through the caught OperationCanceledException.
    /// </summary>
    async void ShowRewardingAnimation()        
    {

      try
      {
        TaskCompletionSource<bool> tcs;

        // Update completion point
        // ---------------------------------
        UpdateProgressBarValue(true);
        // Shows required over required, for example 10/10, to match the bar being filled to 1.
        textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", CurrentRequiredTokenCount, CurrentRequiredTokenCount);

        await Task.Delay(800, cts.Token);
        cts.Token.ThrowIfCancellationRequested();


        // With unclaimed rewards, the tiers drawn as done go up to Progress - 1, so the tier at
        // Progress is the one that plays its completion.
        var currentMilestoneEventTier = GetMilestoneEventTier(CurrentMilestoneProgress);
        currentMilestoneEventTier.PlayCompleteAnimation();
        await Task.Delay(800, cts.Token);
        cts.Token.ThrowIfCancellationRequested();

        // Play Claim milestone event
        // --------------------------------
        tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        iconChest.PlayBounce();
        // Declared before it is assigned so that the lambda can unsubscribe itself after one call.
        Action onAnimationEnded = null;
        onAnimationEnded = () => { 
          iconChest.OnAnimationEnded -= onAnimationEnded;
          tcs.SetResult(true);
        };
        iconChest.OnAnimationEnded += onAnimationEnded;
        await tcs.Task;

        // Subscribed before the reward screen is pushed, so that the map regains focus when that
        // screen is closed and the chain continues in OnFocusInFromReward.
        FocusIn += OnFocusInFromReward;
        ClaimAllUnclaimedRewards();
      }
      catch (OperationCanceledException)
      {

      }

    }

    /// <summary>
    /// Unsubscribes at once, so that only the first return of focus after a claim continues the
    /// chain.
    /// </summary>
    void OnFocusInFromReward(object sender, EventArgs e)
    {
      FocusIn -= OnFocusInFromReward;

      async void ContinueInMap()
      {
        try
        {
          TaskCompletionSource<bool> tcs;

          // Called without the screen name here, unlike the calls in OnAddedToStage; the finally
          // block makes the matching call with false.
          FlashTools.DisableUiInput(true);
        
          UpdateMilestones();
          UpdateCharacterPosition();
          await Task.Delay(500, cts.Token);
          cts.Token.ThrowIfCancellationRequested();

          if (collectionSagaMapEvent.Rewarding.MaxProgressReached())
          {
            // A final milestone plays the long celebration; any other milestone waves.
            characterObject.GetComponent<CharacterAnimationController>().ForceAnimation("celebration_long", 0, false, -1);
          }
          else
          {
            characterObject.GetComponent<CharacterAnimationController>().ForceAnimation("waving", 0, false, 0);
          }

          // Play open the next milestone
          // --------------------------------
          tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
          // The lambda reads the variable tcs when it is invoked, not when it is created, so it
          // also completes the new source assigned before PlaySwitch.
          Action onAnimationEnded = () => tcs.SetResult(true);
          iconChest.PlayCompleted();
          iconChest.OnAnimationEnded += onAnimationEnded;

          await tcs.Task;

          // Show Event completion if last milestone
          if (collectionSagaMapEvent.Rewarding.MaxProgressReached())
          {
            iconChest.OnAnimationEnded -= onAnimationEnded;
            ShowTokenTick(true);
            await Task.Delay(2000, cts.Token);
            cts.Token.ThrowIfCancellationRequested();
            ShowEventCompleted();
          }
          else
          {
            // Resets the bar to empty and then sets Value to the fraction for the new milestone.
            // Example: 4 tokens of 10 required gives 0.4.
            progressBar.SetInitValue(0f);
            progressBar.Value = 1f / CurrentRequiredTokenCount * CurrentTokenProgress;
            UpdateProgressText();

            tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Waits for the chest's switch animation to raise OnAnimationEnded through the same
            // handler, then unsubscribes it.
            iconChest.PlaySwitch();

            await tcs.Task;
            iconChest.OnAnimationEnded -= onAnimationEnded;
          }
        }   

        catch (OperationCanceledException) {}
        finally
        {
          // Runs on success, on cancellation and on any other exception, so the input disabled at
          // the start of ContinueInMap is always enabled again.
          FlashTools.DisableUiInput(false);
        }      
      }
      ContinueInMap();
    }

    /// <summary>
    /// Loads the event's map background into renderMap. When the viewport is taller than the map,
    /// or a notch exists, it pushes the map down and fills the band above it.
    /// </summary>
    async Task LoadMap()
    {
      string bgPath = collectionSagaMapEvent.MainScreenBg?.AssetPath;
      if (!string.IsNullOrEmpty(bgPath))
      {
        if (await FlashTools.LoadIrisAssetAsync(bgPath, renderMap, cts.Token))
        {
          // Takes out the first child of renderMap before searching it for the loaded Bitmap.
          renderMap.RemoveChildAt(0);

          // Align map
          // --------------
          var map = renderMap.Children.OfType<Bitmap>().FirstOrDefault();
          if (map != null)
          {
            map.X = -map.Width / 2;

            // The spare height below the map, never negative. Example: a viewport of 1400 with a
            // map of 1200 gives 200.
            float offset = Math.Max(0f, Root.Instance.LocalViewport.Height - renderMap.Height);
            if (Root.topNotchSize > 0f || offset > 0f)
            {
              // A 1×1 bitmap drawn from the map and stretched across the gap, so the band takes
              // its colour from the map.
              var topMaskBitmapData = new BitmapData(1, 1, false);
              topMaskBitmapData.Draw(map);

              topMask = new Bitmap(topMaskBitmapData, true);
              topMask.Name = "topMask";

              topMask.Width = map.Width;
              // Continuing the example with a notch of 40: the mask is 240 tall and the map starts
              // at Y 240.
              topMask.Height = offset + Root.topNotchSize;
              topMask.X = map.X;

              map.Y = offset + Root.topNotchSize;

              renderMap.AddChild(topMask);

              var offsetMcs = new DisplayObject[]
              {
                milestone_1,
                milestone_2,
                milestone_3,
                milestone_4,
                milestone_5,
                milestone_6,
                milestone_7,
                milestone_8
              };

              var smallOffsetMcs = new DisplayObject[]
              {
                iconEvent,
                textProgress,
                progressBar,
                iconChest,
                stars,
                token,
                iconTokenTick
              };

              // Milestones move by the full offset to stay on their map spots (200 in the
              // example); the HUD elements move by a third of it (66).
              offsetMcs.ForEach((DisplayObject mc) => mc.Y += offset);

              smallOffsetMcs.ForEach((DisplayObject mc) => mc.Y += offset * 0.33f);
            }
          }
        }
      }
    }

    protected override void OnRemovedFromStage(object sender, EventArgs e)
    {
      base.OnRemovedFromStage(sender, e);


      EnterFrame -= MilestoneEventMap_EnterFrame;

      // Cancelling ends any pending delays and loads; the async methods catch the resulting
      // exception without reporting it.
      cts?.Cancel();
      tct?.Invoke(false);

      topMask?.Dispose();
    }     

    void MilestoneEventMap_EnterFrame(object sender, EventArgs e)
    {
      // Runs every frame, so the countdown shown stays current; a null event shows a zero
      // duration.
      TimeManager timeManager = Root.GetGlobalComponent<TimeManager>();

      TimeSpan timeLeft = TimeSpan.Zero;
      if (collectionSagaMapEvent != null)
      {
        timeLeft = timeManager.GetRemainingServerTime(collectionSagaMapEvent.EndTime);
      }

      timer.Label = Root.Instance.Localization.FormatDuration(timeLeft, 2);
    }

    void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
    {
      // Blocks input for this screen before the info screen is pushed on top of it.
      FlashTools.DisableUiInput(true, Name);
      Root.Instance.MenuStack.Push(new MilestoneEventInfo(collectionSagaMapEvent));
    }

    void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
    {
      // Blocks input so that no second tap starts another hide; the screen leaves the menu stack
      // only after the hide animation has finished.
      FlashTools.DisableUiInput(true, Name);

      FlashTools.StartHideAnimation(topObjects,
                                    bottomObjects,
                                    buttonObjects,
                                    fadeObjects,
                                    callback: () =>
      {
        Root.Instance.MenuStack.Remove(this);
      });
    }

    /// <summary>
    /// Loads the event's main character twice: once as the animated figure on the map, and once
    /// into the token's render slot, where its animator is disabled on the neutral pose. Nothing
    /// loads if the data table has no entry for the reward id.
    /// </summary>
    async Task InitCharacter()
    {
      CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
      characterDataTable.Characters.TryGetValue(collectionSagaMapEvent.MainCharacter.Reward.Id, out CharacterData characterData);
      if (characterData != null)
      {
        // Placed before the await, so the render container is already in position when the
        // character arrives.
        UpdateCharacterPosition();
        characterObject = await FlashTools.LoadCharacterAsync(renderCharacter, characterData, false, null, cts.Token);
        if (characterObject != null)
        {
          // The fade group gets the character only after loading, so a character that arrives
          // after the show animation has started misses that animation.
          fadeObjects.Add(characterObject);
          characterObject.GetComponent<CharacterAnimationController>().ForceAnimation("pose_neutral", 0, true);
        }

        await FlashTools.LoadCharacterAsyncAndContinueWith(
          render: token.render,
          character: characterData,
          useKeychain: false,
          scale: null,
          continueWith: (characterObject, b) =>
          {
            characterObject.GetComponent<CharacterAnimationController>().DisableAnimatorWithClip("pose_neutral", 0);
          });
        
      }
    }

    void InitProgressBar()
    {
      var eventInfo = collectionSagaMapEvent;

      // The event icon is loaded only when a score indicator tag is set; the bar value is applied
      // in either case.
      if (!string.IsNullOrEmpty(eventInfo.Scoring.ScoreIndicatorTag))
      {
        FlashTools.LoadItem(iconEvent, eventInfo.Scoring.ScoreIndicatorTag, null, false, 150f, 0f);
      }

      UpdateProgressBarValue();
    }

    /// <summary>
    /// Each tier up to the completed count is marked done, and every later tier gets its number as
    /// its label. Example: Progress 3 with unclaimed rewards gives tier 2, so tiers 1 and 2 are
    /// done and tiers 3 to 8 read "3" to "8". Each call also appends the eight tiers to
    /// fadeObjects.
    /// </summary>
    void UpdateMilestones()
    {
      int tier = collectionSagaMapEvent.Rewarding.AllUnclaimedRewards.Any() ? CurrentMilestoneProgress - 1 : CurrentMilestoneProgress;

      for (int i = 1; i <= 8; i++)
      {
        var mc = GetMilestoneEventTier(i);
        fadeObjects.Add(mc);

        if (i <= tier)
        {
          mc.SetStatus(true);
        }
        else
        {
          mc.Label = i.ToString();
          mc.SetStatus(false);
        }
      }
    }

    /// <summary>
    /// Puts the character one tier-width to the left of a tier. It uses the reached tier while a
    /// reward is pending or max progress is reached, and the next tier otherwise. Example: Progress
    /// 2 with nothing unclaimed puts it at tier 3. If no child carries that tier's name, the
    /// position stays as it was.
    /// </summary>
    void UpdateCharacterPosition()
    {
      int positionIndex = 1;
      if (collectionSagaMapEvent.Rewarding.AllUnclaimedRewards.Any() || collectionSagaMapEvent.Rewarding.MaxProgressReached())
      {
        positionIndex = CurrentMilestoneProgress;
      }
      else
      {
        positionIndex = CurrentMilestoneProgress + 1;
      }

      var currentMilestoneEventTier = GetMilestoneEventTier(positionIndex);
      if(currentMilestoneEventTier != null)
      {
        renderCharacter.X = currentMilestoneEventTier.X - currentMilestoneEventTier.Width;
        renderCharacter.Y = currentMilestoneEventTier.Y;
      }
    }
    
    /// <summary>
    /// The check skips milestones that require no tokens, which would otherwise divide by zero.
    /// toNewProgress fills the bar completely for the reward chain. Otherwise the value is the
    /// progress fraction: 3 of 12 gives 0.25.
    /// </summary>
    void UpdateProgressBarValue(bool toNewProgress = false)
    {
      if (CurrentRequiredTokenCount > 0)
      {
        float usedProgress = 0;
        if (toNewProgress)
        {
          usedProgress = 1f;
        }
        else
        {
          usedProgress = 1f / CurrentRequiredTokenCount * CurrentTokenProgress;
        }

        progressBar.SetInitValue(usedProgress);
      }
    }

    void UpdateProgressText()
    {
      // Clamps the shown count at the requirement, so 12 tokens of 10 reads 10/10.
      textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", Math.Min(CurrentTokenProgress, CurrentRequiredTokenCount), CurrentRequiredTokenCount);
    }

    /// <summary>
    /// Opens the completed-state status screen with a blurred background, without waiting for the
    /// push to finish.
    /// </summary>
    void ShowEventCompleted()
    {
      var status = new EventStatus(collectionSagaMapEvent, EventStatus.EventStatusStates.Completed);
      FlashTools.PushScreenWithBlurAsync(status).FireAndForgetTask();
    }

    /// <summary>
    /// Flattens every group of unclaimed rewards, marks them claimed in the event's rewarding data,
    /// and shows the merged result on one reward screen. That screen is pushed only if the factory
    /// returns one.
    /// </summary>
    void ClaimAllUnclaimedRewards()
    {
      var rewards = collectionSagaMapEvent.Rewarding.AllUnclaimedRewards.SelectMany((unclaimedRewards) => unclaimedRewards.Select(reward => reward));

      collectionSagaMapEvent.Rewarding.ClaimAllUnclaimedRewards();

      RewardScreen screen = RewardScreenFactory.CreateFromData(new Data()
      {
        EntryId = string.Empty,
        Rewards = rewards.CombineRewards().ToList(),
        TitleId = "UI.MilestoneCompleted"
      });

      if (screen != null)
      {
        Root.Instance.MenuStack.Push(screen);
      }
    }

    /// <summary>
    /// Without animation the tick just appears. With animation it bounces from half scale to full
    /// scale over 1000 ms while fading in over 500 ms, both under tct.
    /// </summary>
    void ShowTokenTick(bool showAnimation)
    {
      iconTokenTick.Visible = true;

      if (showAnimation)
      {
        tct = new TweenCancellationToken();
        Tween.FromTo(iconTokenTick, 1000, new TweenProperties(null, 0f, Bounce.EaseOut), new { scaleX = 0.5f, scaleY = 0.5f }, new { scaleX = 1f, scaleY = 1f }, tct);
        Tween.From(iconTokenTick, 500, new TweenProperties(new { alpha = 0f }, 0f, Cubic.EaseOut), tct);
      }
    }

    /// <summary>
    /// Finds a tier by its child name, for example "milestone_3". The result is null when no
    /// matching child of that type exists, such as for tier 9.
    /// </summary>
    IconMilestoneEventTier GetMilestoneEventTier(int tier)
    {
      return GetChildByName($"milestone_{tier}") as IconMilestoneEventTier;
    }

    /// <summary>
    /// The back key acts on the close button, so it runs the same hide-and-remove path.
    /// </summary>
    public override InteractiveObject BackKeyHandler
    {
      get { return btnClose; }
    }

    /// <summary>
    /// Writes a member by its numeric token. Any level other than 0 belongs to a base class, so the
    /// call goes up with the level reduced by one. Tokens 32 to 35 are read-only properties and are
    /// ignored; an unknown token throws.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (0 != level) {base.SetFastValue(token, level - 1, value); return; }
      switch (token)
      {
        case 32:
          break;
        case 33:
          break;
        case 34:
          break;
        case 35:
          break;
        case 1:
          this.bg = (TemplateBg)value;
          break;
        case 2:
          this.timer = (UITimer)value;
          break;
        case 3:
          this.textTitle = (Textfield)value;
          break;
        case 4:
          this.textDesc = (Textfield)value;
          break;
        case 5:
          this.textProgress = (Textfield)value;
          break;
        case 6:
          this.progressBar = (UIProgressBar)value;
          break;
        case 7:
          this.iconEvent = (MovieClip)value;
          break;
        case 8:
          this.iconChest = (IconChestMilestoneEvent)value;
          break;
        case 9:
          this.stars = (MovieClip)value;
          break;
        case 10:
          this.renderMap = (MovieClip)value;
          break;
        case 11:
          this.renderCharacter = (MovieClip)value;
          break;
        case 12:
          this.iconTokenTick = (MovieClip)value;
          break;
        case 13:
          this.milestone_1 = (IconMilestoneEventTier)value;
          break;
        case 14:
          this.milestone_2 = (IconMilestoneEventTier)value;
          break;
        case 15:
          this.milestone_3 = (IconMilestoneEventTier)value;
          break;
        case 16:
          this.milestone_4 = (IconMilestoneEventTier)value;
          break;
        case 17:
          this.milestone_5 = (IconMilestoneEventTier)value;
          break;
        case 18:
          this.milestone_6 = (IconMilestoneEventTier)value;
          break;
        case 19:
          this.milestone_7 = (IconMilestoneEventTier)value;
          break;
        case 20:
          this.milestone_8 = (IconMilestoneEventTier)value;
          break;
        case 21:
          this.token = (CharacterUnlockToken)value;
          break;
        case 22:
          this.btnInfo = (UIButton)value;
          break;
        case 23:
          this.btnClose = (UIButton)value;
          break;
        case 24:
          this.cts = (CancellationTokenSource)value;
          break;
        case 25:
          this.tct = (TweenCancellationToken)value;
          break;
        case 26:
          this.bottomObjects = (List<DisplayObject>)value;
          break;
        case 27:
          this.fadeObjects = (List<object>)value;
          break;
        case 28:
          this.collectionSagaMapEvent = (CollectionSagaMapEvent)value;
          break;
        case 29:
          this.characterObject = (GameObject)value;
          break;
        case 30:
          this.chestContentTooltipBubble = (ChestContentTooltipBubble)value;
          break;
        case 31:
          this.topMask = (Bitmap)value;
          break;
        default:
          throw new FastAccessException(token);
      }
    }

    /// <summary>
    /// Reads a member by its token and uses the same level rule as SetFastValue. Here tokens 32 to
    /// 35 return the computed properties and the back-key handler.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level)
    {
      if (0 != level) return base.GetFastValue(token, level - 1);
      switch (token)
      {
        case 1:
          return this.bg;
        case 2:
          return this.timer;
        case 3:
          return this.textTitle;
        case 4:
          return this.textDesc;
        case 5:
          return this.textProgress;
        case 6:
          return this.progressBar;
        case 7:
          return this.iconEvent;
        case 8:
          return this.iconChest;
        case 9:
          return this.stars;
        case 10:
          return this.renderMap;
        case 11:
          return this.renderCharacter;
        case 12:
          return this.iconTokenTick;
        case 13:
          return this.milestone_1;
        case 14:
          return this.milestone_2;
        case 15:
          return this.milestone_3;
        case 16:
          return this.milestone_4;
        case 17:
          return this.milestone_5;
        case 18:
          return this.milestone_6;
        case 19:
          return this.milestone_7;
        case 20:
          return this.milestone_8;
        case 21:
          return this.token;
        case 22:
          return this.btnInfo;
        case 23:
          return this.btnClose;
        case 24:
          return this.cts;
        case 25:
          return this.tct;
        case 26:
          return this.bottomObjects;
        case 27:
          return this.fadeObjects;
        case 28:
          return this.collectionSagaMapEvent;
        case 29:
          return this.characterObject;
        case 30:
          return this.chestContentTooltipBubble;
        case 31:
          return this.topMask;
        case 32:
          return this.CurrentMilestoneProgress;
        case 33:
          return this.CurrentRequiredTokenCount;
        case 34:
          return this.CurrentTokenProgress;
        case 35:
          return this.BackKeyHandler;
        default:
          throw new FastAccessException(token);
      }
    }

    /// <summary>
    /// Maps each member name of this class to its token, 1 to 35; names missing here are looked up
    /// in UIMenu by GetFastToken.
    /// </summary>
    static Dictionary<FastTokenKey, int> FastAccessMap = new Dictionary<FastTokenKey, int>(35)
    {
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "bg"), 1 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "timer"), 2 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "textTitle"), 3 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "textDesc"), 4 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "textProgress"), 5 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "progressBar"), 6 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "iconEvent"), 7 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "iconChest"), 8 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "stars"), 9 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "renderMap"), 10 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "renderCharacter"), 11 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "iconTokenTick"), 12 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_1"), 13 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_2"), 14 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_3"), 15 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_4"), 16 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_5"), 17 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_6"), 18 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_7"), 19 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "milestone_8"), 20 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "token"), 21 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "btnInfo"), 22 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "btnClose"), 23 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "cts"), 24 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "tct"), 25 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "bottomObjects"), 26 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "fadeObjects"), 27 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "collectionSagaMapEvent"), 28 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "characterObject"), 29 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "chestContentTooltipBubble"), 30 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "topMask"), 31 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "CurrentMilestoneProgress"), 32 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "CurrentRequiredTokenCount"), 33 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "CurrentTokenProgress"), 34 },
      { new FastTokenKey("[UserInterface.dll]UserInterface.Screens.MilestoneEventMap", "BackKeyHandler"), 35 },
    };

    /// <summary>
    /// A name found here returns its token with the level packed into the bits from 24 up. Example:
    /// "bg" at level 1 gives 1 | (1 &lt;&lt; 24) = 16777217. A name not found is passed to UIMenu
    /// with the level raised by one, so the level in the result tells which class in the chain owns
    /// the member.
    /// </summary>
    protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
    {
      if (!MilestoneEventMap.FastAccessMap.TryGetValue(fastTokenKey, out int token)) token = UserInterface.Components.UIMenu.GetFastToken(fastTokenKey, level + 1); else token |= (level << 24);
      return token;
    }

  }
}
