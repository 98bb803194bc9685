/*
 * Runs the lottery wheel menu. When the menu is added to the stage it takes the current reward
 * setup's segments, draws them as coloured wedges on a rotating turntable, plays an intro
 * animation, and only then hooks up the spin and close buttons. A tap runs SpinSequence. It asks
 * LotteryVideoSequence for a reward, finds the matching segment, tweens the turntable to land on
 * it and pushes a reward popup. A null reward switches the menu to the Fetching state, which waits
 * for the ads manager's reward event to sync transactions. The state, segments, turntable and lamp
 * fields are shared by all of these paths, and a per-frame handler animates the lamps according to
 * LampProgram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Ads;
using Game.Boosters;
using Game.Components;
using static Game.Components.LifeManager;
using Game.Inventories;
using Game.Items.AdTokens;
using Game.Lottery;
using Game.Lottery.Data;
using Game.Online;
using Game.Rewards;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using Color = Ixtarex.Engine.Color32;
using Tween = Ixtarex.Engine.UI.Animation.Tween;

namespace  UserInterface.Screens
{
    public class LotteryWheel : UIMenu
    {
        /// <summary>
        /// Each wheel segment's WheelSegment value counts 10-degree units (360 / 36), and one lamp
        /// is placed per unit.
        /// </summary>
        private const int numSegments = 36;
        private const int degreesInSegment = 360 / numSegments;
 
        /// <summary>
        /// Outer radius of the drawn wedges; the lamps sit at 396 and the reward icons at 246.4,
        /// both inside this radius.
        /// </summary>
        private const float radius = 440f;

		private const string turntableName = "turntable";
		private const string adsCategory = "Ads";

		public TemplateBg bg;
		public MovieClip wheel;
		public Textfield textDesc;
		public Textfield textFetch;
		public Godray godray;

		public UIButton btnWatch;
		public UIButton btnClose;

		/// <summary>
		/// DrawCircle picks a colour by segment index, so the setup may hold at most five segments.
		/// </summary>
		private readonly Color[] segmentColors = new []
		{
			new Color(242, 120, 197, 255), 
			new Color(32, 100, 132, 255),
	        new Color(0, 209, 202, 255), 
			new Color(246, 124, 15, 255), 
			new Color(201, 0, 53, 255)
		};

		/// <summary>
		/// Both tokens are cancelled in OnRemovedFromStage. The first stops the spin and fetch
		/// tasks, and the second stops the intro tween sequence.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		private readonly TweenCancellationToken tweenCancellationToken = new TweenCancellationToken();

		/// <summary>
		/// Idle waits for a tap, Viewing covers the video and the spin, and Fetching hides btnWatch
		/// and shows textFetch until a reward sync yields a token.
		/// </summary>
		private enum State
		{
			Idle,
			Viewing,
			Fetching
		}

		private State state = State.Idle;

		private Inventory inventory;
		private GameAdsManager gameAdsManager;
		private LotteryRewardGiver lotteryRewardGiver;
		private TransactionHandler transactionHandler;
		private IReadOnlyList<LotterySegment> segments;

		/// <summary>
		/// The segments must be loaded before DrawCircle runs. The tap handlers are attached later,
		/// only once the intro animation has finished unless it was cancelled.
		/// </summary>
		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_spinning_wheel_idle_loop_start");
			inventory = Root.GetGlobalComponent<Inventory>();
			gameAdsManager = Root.GetGlobalComponent<GameAdsManager>();
			transactionHandler = Root.GetGlobalComponent<TransactionHandler>();
			Topbar.Instance.topbarStar.Visible = false;
			wheel.Y += Root.topNotchSize;
			godray.Y += Root.topNotchSize;
			pin = wheel.GetChildByName("pin");

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			Anchor(HorizontalAnchor.CENTER, 0);
			SuspendLayout();

			// These subscriptions are removed again in OnRemovedFromStage.
			gameAdsManager.OnVideoAvailabilityChanged += UpdateVideoAvailability;
			gameAdsManager.OnReward += RewardDelivered;

			// btnWatch is anchored first because the next line reads its bounds. textDesc is
			// centred in the gap between the wheel and the button: with the wheel bottom at 800
			// and the button top at 1000, its centre lands at 900.
			btnWatch.Anchor(VerticalAnchor.BOTTOM, 228);
			textDesc.Y = (wheel.GetBounds(this).Bottom + (btnWatch.GetBounds(this).Top - wheel.GetBounds(this).Bottom) / 2) - (textDesc.Height / 2); 
			textDesc.AntiSpillType = AntiSpillType.CROP;
			textDesc.VAlign = TextFormatVAlign.CENTER;
			
			textFetch.HtmlText = Root.Instance.Localization.FormatString("UI.LotteryFetching");
			textFetch.Y = btnWatch.Y - (btnWatch.Height / 2);
			textFetch.VAlign = TextFormatVAlign.CENTER;

			lotteryRewardGiver = Root.GetGlobalComponent<LotteryRewardGiver>();
			segments = lotteryRewardGiver.CurrentSetup.Segments;

			DrawCircle();

			SetState(State.Idle);
			CheckConnectionstatus();
			MoreAsync.FireAndForgetTask(StartShowAnimation(tweenCancellationToken));
		}

		private void SetState(State state)
		{
			this.state = state;
			UpdateState();
		}

		private void UpdateState()
		{
			UpdateTextDesc();
			UpdateBtnWatch();
			UpdateTextFetch();
		}

		private void UpdateTextDesc()
		{
			// The wider description is shown whenever a spin is possible, either from a held token
			// or from an available video.
			var localizationId = HasToken() || HasVideo()
				? "UI.LotteryWheelDesc" 
				: "UI.LotteryWheelDescNoVideo";
			textDesc.HtmlText = Root.Instance.Localization.FormatString(localizationId);
		}

		private void UpdateBtnWatch()
		{
			// A held token takes priority: the label offers a free spin, and the button stays
			// enabled even with no video.
			btnWatch.LabelID = HasToken() 
				? "UI.LotteryFreeSpin" 
				: "UI.LotteryWatchButton";
			btnWatch.Enabled = HasToken() || HasVideo();
			btnWatch.Visible = state != State.Fetching;
		}

		private void UpdateTextFetch()
		{
			textFetch.Visible = state == State.Fetching;
		}

		private bool HasToken()
		{
			// Reads the global inventory rather than the field and checks it against a fresh
			// LotteryToken instance.
			var inventory = Root.GetGlobalComponent<Inventory>();
			var token = new LotteryToken();
			return inventory.HasItem(token);
		}

		private bool HasVideo()
		{
			return gameAdsManager.IsVideoAvailable("IV_Lottery");
		}

		private async void CheckConnectionstatus()
		{
			var easyOnline = Stage.World.GetGlobalComponent<EasyOnlineComponent>();
			await easyOnline.CheckConnectionStatus();
		}

		/// <summary>
		/// Cancelling here makes any pending spin or fetch task throw before it touches the removed
		/// display objects again.
		/// </summary>
		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_spinning_wheel_idle_loop_stop");
			cancellationTokenSource.Cancel();
			tweenCancellationToken.Invoke();

			gameAdsManager.OnVideoAvailabilityChanged -= UpdateVideoAvailability;
			gameAdsManager.OnReward -= RewardDelivered;
			Topbar.Instance.topbarStar.Visible = true;
		}

		private void UpdateVideoAvailability(object sender, VideoAvailabilityChangedEventArgs args)
		{
			// Availability changes for other ad sections are ignored.
			if (args.Section == "IV_Lottery")
			{
				UpdateState();
			}
		}

		private void RewardDelivered(object sender, EventArgs args)
		{
			// Reward events matter only while the menu is waiting in Fetching after a sequence
			// returned no reward.
			if (state == State.Fetching)
			{
				MoreAsync.FireAndForgetTask(UpdateFetching(cancellationTokenSource.Token));
			}
		}

		private async Task UpdateFetching(CancellationToken cancellationToken)
		{
			// After the sync, the menu returns to Idle only if a token arrived; otherwise it stays
			// in Fetching until the next reward event.
			await transactionHandler.SyncAdTransactions().WithCancellation(true, cancellationToken);

			if (HasToken())
			{
				SetState(State.Idle);
			}
		}

		private async Task StartShowAnimation(TweenCancellationToken tweenCancellationToken)        
		{
			// Input stays disabled for the whole intro. The tweens run for 650, 650 and 900 ms,
			// fading in the background and scaling up the wheel and the godray from 0.2.
			FlashTools.DisableUiInput();
			
			var tweenList = new List<Tween>
			{
				new Tween(
					bg,  650,
					new TweenProperties
					{
						FromValues = new { Alpha = 0f },
						ToValues = new { Alpha = 1f },
						Ease = Easing.Cubic.EaseOut
					}
				),
				new Tween(
					wheel, 650,
					new TweenProperties
					{
						FromValues = new { ScaleX = 0.2f, ScaleY = 0.2f, ScaleZ = 0f },
						ToValues = new { ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f },
						Ease = Easing.Cubic.EaseOut
					}
				),
				new Tween(
					godray, 900,
					new TweenProperties
					{
						FromValues = new { ScaleX = 0.2f, ScaleY = 0.2f, ScaleZ = 0f },
						ToValues = new { ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f },
						Ease = Easing.Back.EaseOut
					}
				)
			};

			var tweens = new TweenSequence(tweenList, tweenCancellationToken);

			tweens.Play();
			await tweens.WhenCompleteOrCancelled();

			// If the menu was removed during the intro, input is not re-enabled and no button
			// handlers are attached.
			if (!tweenCancellationToken.HasBeenInvoked)
			{
				FlashTools.DisableUiInput(false);
				btnWatch.TouchTap += LotteryWheel_TouchTap;
				btnClose.TouchTap += BtnClose_TouchTap;
			}
		}

		/// <summary>
		/// Rebuilds the 36 lamps on a new container, so each call to DrawCircle replaces them. Lamp
		/// k sits at angle (k+1)*10 measured clockwise from the top: degree 90 gives (396, 0), and
		/// degree 360 gives (0, -396).
		/// </summary>
		private void CreateLamps()
		{
			LampProgram = 0;
			lampContainer = new Sprite();

			lotteryWheelLamps = new List<LotteryWheelLamp>();
			var angle = new Angle();

			var distance = 396f;
			
			for (var degree = degreesInSegment; degree <= 360 ; degree += degreesInSegment)
			{
				angle.Degrees = degree;

				var lamp = new LotteryWheelLamp();
				lamp.X = GameMath.Sin(angle) * distance;
				lamp.Y = -GameMath.Cos(angle) * distance;
				lampContainer.AddChild(lamp);

				lotteryWheelLamps.Add(lamp);
			}

			turntable.AddChild(lampContainer);
			
			// Removing the handler before adding it keeps repeated redraws from registering
			// LampAnimation more than once per frame.
			EnterFrame -= LampAnimation;
			EnterFrame += LampAnimation;
		}

		private void ShowHideUI(bool show)
		{
			// Only the alpha of the three controls is tweened, over 400 ms; their Visible and
			// Enabled flags stay unchanged.
			const float duration = 400;
			float visible = show ? 1f : 0f;
			var tweenProperties = new TweenProperties(new { Alpha = visible });
			Ixtarex.Engine.UI.Animation.Tween.To(textDesc, duration, tweenProperties);
			Ixtarex.Engine.UI.Animation.Tween.To(btnWatch, duration, tweenProperties);
			Ixtarex.Engine.UI.Animation.Tween.To(btnClose, duration, tweenProperties);
		}

		private void LotteryWheel_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			MoreAsync.FireAndForgetTask(SpinSequence(true, cancellationTokenSource.Token));
		}

		private async Task SpinSequence(bool mayWatchVideo, CancellationToken cancellationToken)
		{
			// Switches the lamps to the spinning chase, hides the controls, and detaches the tap
			// handler so a second tap cannot start a parallel spin.
			LampProgram = 1;
			ShowHideUI(false);
			SetState(State.Viewing);
			MouseChildren = false;
			btnWatch.TouchTap -= LotteryWheel_TouchTap;

			var sequence = new LotteryVideoSequence();
			var reward = await sequence.Start(mayWatchVideo);

			if (reward is not null)
			{
				const int defaultSegmentOnError = 0;
				// If no single segment matches, the wheel still spins and stops on segment 0.
				var winnerSegmentIndex = FindWinnerSegment(reward) ?? defaultSegmentOnError;

				await SpinWheel(winnerSegmentIndex, cancellationToken);
				// After a cancellation the method throws here, so the handler is not re-attached
				// and MouseChildren stays false on the removed menu.
				cancellationToken.ThrowIfCancellationRequested();

				var popup = new GetReward(reward, "UI.LotteryWheelRewardTitle");
				popup.OnShown += () =>
				{
					// The setup is read again and the wheel redrawn once the popup is shown, so
					// the next spin uses the current segments.
					segments = lotteryRewardGiver.CurrentSetup.Segments;
					DrawCircle();
					ShowHideUI(true);
				};
				Root.Instance.MenuStack.Push(popup);
				
				SetState(State.Idle);
			}
			else
			{
				ShowHideUI(true);
				SetState(State.Fetching);
			}

			btnWatch.TouchTap += LotteryWheel_TouchTap;
			MouseChildren = true;
		}

		/// <summary>
		/// A segment matches when both the reward Id and the Amount are equal. The method returns
		/// the index only if exactly one segment matches; zero or several matches give null.
		/// </summary>
		private int? FindWinnerSegment(QuantifiedReward quantifiedReward)
		{
			var matchingIndexes = segments
				.Select(segment => segment.Reward)
				.Indexed()
				.Where(indexedReward => indexedReward.Value.Reward.Id == quantifiedReward.Reward.Id)
				.Where(indexedReward => indexedReward.Value.Amount == quantifiedReward.Amount)
				.ToList();

			if (matchingIndexes.Count == 1)
			{
				var index = matchingIndexes.Single().Index;
				return index;
			}
			else
			{
				
				var message = matchingIndexes.Count == 0
					? $"Lottery winner segment of reward {quantifiedReward} was not found!"
					: $"Lottery had multiple winner segments for reward {quantifiedReward}!";

				var segmentDetails = string.Join(Environment.NewLine, segments);
				return null;
			}
		}

		private async Task SpinWheel(int winnerSegment, CancellationToken cancellationToken)
		{
			try
			{
				Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_spinning_wheel_activate");
				PlatformInfo.KeepScreenOn(true);

				// The target angle is the start of the winning wedge plus a random offset within
				// it. For example, earlier segments of widths 3 and 4 give 7 units, which is 70
				// degrees; a winner of width 5 then adds between 0.5 and 49, so the wheel stops
				// between 70.5 and 119 degrees.
				var segment = segments[winnerSegment];

				var segmentsLeftBehind = segments.Take(winnerSegment).Select(s => s.WheelSegment).Sum();
				float winnerDegree = segmentsLeftBehind * degreesInSegment;

				winnerDegree += Game.Random.Range(0.5f, segment.WheelSegment * degreesInSegment - 1);

				// These are the lamp indexes that lie over the winning wedge; lamp k sits at
				// (k+1)*10 degrees. LampProgram 2 blinks them.
				firstLight = segmentsLeftBehind; 
				lastLight = firstLight + segment.WheelSegment - 1; 

				// A 500 ms ease-in to one full turn is followed by a second tween with 500 where
				// this one has 0. That tween eases out over 7500 ms to eight turns minus
				// winnerDegree, which brings the winning point back to the zero angle where the
				// wedges start.
				Tween.To(turntable, 500, new TweenProperties(new { RotationZ = 360 }, 0f, Easing.Cubic.EaseIn));
				var tp = new TweenProperties(new { RotationZ = 360 * 8 - winnerDegree }, 500, Easing.Cubic.EaseOut);
				tp.OnUpdate = OnLotteryWheelSpinUpdate;
				// The spin update handler measures each frame's turn against this value.
				previousRotation = turntable.RotationZ;

				await Tween.To(turntable, 7500, tp).WhenComplete();

				cancellationToken.ThrowIfCancellationRequested();

				LampProgram = 2;

				Tween.To(pin, 200, new { RotationZ = 0f });

				// Keeps the result on screen for two seconds while the lamps blink; the finally
				// block restores the screen timeout even on cancellation.
				await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);

				cancellationToken.ThrowIfCancellationRequested();
			}
			finally
			{
				PlatformInfo.KeepScreenOn(false);
			}
		}

		private void OnLotteryWheelSpinUpdate(object obj)
		{
			// Adding 360 turns a negative frame delta into a non-negative one.
			var turnDegree = turntable.RotationZ - previousRotation;

			while (turnDegree < 0)
			{
				turnDegree += 360;
			}

			// When the wheel turned more than 5 degrees since the last update, the pin jitters
			// randomly. When it is slower, the pin bends back near each 10-degree boundary. For
			// example, a rotation of 1233 is 3 past a boundary, which gives a pin angle of -9;
			// farther from a boundary the pin angle is halved towards 0.
			if (turnDegree > 5)
			{
				pin.RotationZ = Game.Random.Range(-25f, -1f);
			}
			else
			{
				var degreeFromSegment = turntable.RotationZ % degreesInSegment;
				if (degreeFromSegment < 5)
				{
					pin.RotationZ = -degreeFromSegment * 3;
				}
				else
				{
					pin.RotationZ = pin.RotationZ / 2f;
				}
			}

			previousRotation = turntable.RotationZ;
		}
		
		/// <summary>
		/// Replaces any previous turntable. Wedges are laid clockwise from the top, each starting
		/// where the previous one ended.
		/// </summary>
		private void DrawCircle()
		{
			if (turntable != null)
			{
				wheel.RemoveChild(turntable);
			}
			
			turntable = new Sprite();
			turntable.Name = turntableName;
			turntable.RotationZ = 5;
			
			var distanceFromCenter = 246.4f;

			var segmentDegree = 0;
			
			for (int i = 0; i < segments.Count; i++)
			{
				var segmentColor = segmentColors[i];
				turntable.Graphics.BeginFill(segmentColor);

				LotterySegment segment = segments[i];

				turntable.Graphics.EnableAntiAliasing = true;
				DrawWedge(turntable.Graphics, segmentDegree, segment.WheelSegment * degreesInSegment);

				// Each icon sits at the middle of its wedge and is rotated to face outwards: a
				// wedge starting at 70 with width 5 centres at 95 degrees.
				var rewardAngle = new Angle { Degrees = segmentDegree + (segment.WheelSegment * degreesInSegment / 2) };
				var rewardPos = new Vector2(GameMath.Sin(rewardAngle) * distanceFromCenter, -GameMath.Cos(rewardAngle) * distanceFromCenter);
				
				var rewardMc = new LotteryWheelReward();
				rewardMc.X = rewardPos.X;
				rewardMc.Y = rewardPos.Y;
				rewardMc.tf.AntiSpillType = AntiSpillType.CROP;
				rewardMc.RotationZ = rewardAngle.Degrees;
				FlashTools.ShowReward(segment.Reward.Reward, rewardMc.icon, 1.7f);

				// Infinite-lives rewards show a formatted duration instead of an amount.
				if (segment.Reward.Reward is InfiniteLivesItemTimeData infiniteTimeReward)
				{
					var time = Ixtarex.Engine.Time.FromMinutes(infiniteTimeReward.Minutes);
					var timeString = Root.Instance.Localization.FormatDuration(time);
					rewardMc.tf.HtmlText = timeString;
				}
				else
				{
					var amountString = Root.Instance.Localization.FormatNumber(segment.Reward.Amount);
					rewardMc.tf.HtmlText = amountString;
				}

				if (segment.Reward.Reward is Booster booster && booster.Type == BoosterType.BoosterBomb)
				{
					rewardMc.icon.RotationZ -= 24;
				}

				rewardMc.Name = "Reward_" + i;
				// Inserting at index 0 puts each icon below the ones added before it.
				turntable.AddChildAt(rewardMc, 0);

				segmentDegree += segment.WheelSegment * degreesInSegment;
			}
			
			CreateLamps();

			// The new wheel starts at a random angle. Inserting it at index 0 keeps it behind the
			// other wheel children such as the pin.
			turntable.RotationZ = Game.Random.Next() % 360;
			wheel.AddChildAt(turntable, 0);
		}

		private void RotateRewardMcs()
		{
			// Counter-rotates every child except the lamp container by the turntable's angle, so
			// the icons keep a fixed orientation on screen.
			foreach (var rewardMc in turntable.Children.Where(mc => mc != lampContainer))
			{
				rewardMc.RotationZ = -turntable.RotationZ;
			}
		}

		/// <summary>
		/// The caller begins the fill. The edge is traced one degree at a time at the radius, then
		/// closed to the centre: start 70 with size 50 draws points at 70 through 119.
		/// </summary>
		private void DrawWedge(Graphics graphics, int startDegree, int sizeInDegrees)
		{
			graphics.LineStyle(Ixtarex.Engine.Color32.Gray, thickness: 0);

			for (var d = new Angle { Degrees = startDegree }; d.Degrees < startDegree + sizeInDegrees; d.Degrees++)
			{
				graphics.LineTo(GameMath.Sin(d) * radius, -GameMath.Cos(d) * radius);
			}

			graphics.LineTo(0, 0);

			graphics.EndFill();
		}

		/// <summary>
		/// 0 is the idle chase, 1 the spin chase and 2 the winner blink. CurrentLampIndex is shared
		/// by all three programs.
		/// </summary>
		private int LampProgram;
		private int CurrentLampIndex;

		private Ixtarex.Engine.UI.Flash.Display.Sprite lampContainer;
		private List<LotteryWheelLamp> lotteryWheelLamps;
		private Ixtarex.Engine.UI.Flash.Display.Sprite turntable;

		private DisplayObject pin;
		private float previousRotation;
		private int LampAnimationDelay;
		private int firstLight;
		private int lastLight;
		private void LampAnimation(object sender, EventArgs e)
		{
			switch (LampProgram)
			{
				case 0:
					// The counter is reset once it reaches 3, so the idle chase steps backwards
					// one lamp every third frame. An index of 0 becomes -1, which wraps to 35.
					if (++LampAnimationDelay > 2)
					{
						LampAnimationDelay = 0;

						CurrentLampIndex--;
						NormalizeLampIndex();

						var mc = lotteryWheelLamps[CurrentLampIndex];
						mc.GotoAndPlay(0);
					}

					break;
				case 1:
					CurrentLampIndex++;
					// The index cycles from 0 to 42. At 0 it starts at 0/21 = 0 and plays the even
					// lamps; at 21 it starts at 21/21 = 1 and plays the odd lamps. The two halves
					// therefore alternate every 21 frames.
					if (CurrentLampIndex > numSegments + 6)
					{
						CurrentLampIndex = 0;
					}

					if (CurrentLampIndex == 0 || CurrentLampIndex == numSegments / 2 + 3)
					{
						for (var i = CurrentLampIndex / (numSegments / 2 + 3); i < lotteryWheelLamps.Count; i += 2)
						{
							var mc = lotteryWheelLamps[i];
							mc.GotoAndPlay(0);
						}
					}
					break;
				case 2:
					CurrentLampIndex++;
					// Every 11 frames, the lamps from firstLight up to lastLight, excluding
					// lastLight itself, are restarted.
					if (CurrentLampIndex > 10)
					{
						CurrentLampIndex = 0;
						for (var i = firstLight; i < lastLight; i++)
						{
							lotteryWheelLamps[i].GotoAndPlay(0);
						}
					}
					break;
			}	
		}

		private void NormalizeLampIndex()
		{
			// Wraps the index into the lamp range by adding or subtracting the lamp count.
			while (CurrentLampIndex < 0)
			{
				CurrentLampIndex += lotteryWheelLamps.Count;
			}

			while (CurrentLampIndex > lotteryWheelLamps.Count)
			{
				CurrentLampIndex -= lotteryWheelLamps.Count;
			}
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// The handler is detached and input disabled so the close animation cannot be started
			// twice.
			btnClose.TouchTap -= BtnClose_TouchTap;
			FlashTools.DisableUiInput();
			Topbar.Instance.Hide();

			var tweens = new TweenSequence();

			var durationIn = 150f;
			var durationWait = 25f;
			var timeMultiplier = 0f;
			// Each child, in display order, gets a tween whose second argument grows by 25 per
			// child. The wheel and the godray shrink to 0.01, the background fades through its
			// MaterialFade component, and all other children fade to alpha 0. The menu is popped
			// when the sequence completes.
			foreach (var child in Children)
			{
				if (child == godray || child == wheel)
				{
					tweens.Add(new Tween(child,
						durationIn,
						new TweenProperties(
							new { ScaleX = 0.01f, ScaleY = 0.01f },
							timeMultiplier
						)
					));
				}
				else if (child != bg)
				{
					tweens.Add(new Tween(child, durationIn, new TweenProperties(new { Alpha = 0f }, timeMultiplier)));
				}
				else
				{
					tweens.Add(new Tween(bg.gameObject.GetComponent<MaterialFade>(), durationIn, new TweenProperties(new { Fade = 0f }, timeMultiplier)));
				}

				timeMultiplier += durationWait;
			}

			tweens.OnComplete = _ => Root.Instance.MenuStack.Pop();
			tweens.Play();
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);
			// Brings back the topbar that the close animation hid.
			Topbar.Instance.Show();
		}

		/// <summary>
		/// Exposes btnClose as the back-key handler; its tap handler is attached only after the
		/// intro animation finishes.
		/// </summary>
		public override InteractiveObject BackKeyHandler => btnClose;
	}
}
