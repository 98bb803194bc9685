/*
 * A pre-level booster button that shows how many of one booster type the player holds, whether
 * that booster is picked for the next level, or that it is still locked. Init stores the type and
 * lock state. Refresh then chooses the icon frame and recomputes Amount from the inventory, and
 * the Amount setter redraws the background and badges. A tap toggles the booster in the PlayerSave
 * pre-level list when there is stock or the slot is infinite, opens a buy screen when there is
 * none, or shows an unlock hint when the slot is locked. The displayed count and the selection
 * test both subtract one when the current random reward booster has this type.
 */
namespace UserInterface.MovieClips
{
	using System.Linq;
	using Game.Components;
	using Game.Rewards;
	using UserInterface.Screens;

	public class BoosterSlot : UserInterface.Components.UIButton
	{
		public BoosterSlot ()
		{
			// The default touch sound is cleared because the tap handler picks its own sound for
			// each case: kDefaultTouchEndAudio for a toggle, and separate sounds for a buy or a
			// locked tap.
			TouchEndAudio = string.Empty;

			bg.Stop ();

			TouchTap += BoosterSlot_TouchTap;

			// The icon and badges start fully transparent until Show fades them in with its pop
			// tween.
			icon.Alpha = 0;
			btnAdd.Alpha = 0;
			iconTick.Alpha = 0;
			boosterSlotAmount.Alpha = 0;

			// The amount badge and the tick ignore touches, so taps on them reach the slot itself.
			boosterSlotAmount.MouseChildren = boosterSlotAmount.MouseEnabled = iconTick.MouseChildren = iconTick.MouseEnabled = false;
		}

		public Ixtarex.Engine.UI.Flash.Display.MovieClip bg;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip icon;
		public BoosterSlotAmount boosterSlotAmount;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconTick;
		public UserInterface.Buttons.ButtonAdd btnAdd;

		public const float kBoosterScale = 2.2f;

		/// <summary>
		/// Used only as the argument to the locked floating-text message.
		/// </summary>
		int? unlockLevel;

		/// <summary>
		/// When true, the slot counts as stocked even at Amount 0: the add button stays hidden, the
		/// badge shows an infinity icon instead of a number, and a tap toggles selection.
		/// </summary>
		public bool IsInfinite;

		static readonly Ixtarex.Engine.Color kLockedColor = new Ixtarex.Engine.Color (0.4f, 0.4f, 0.4f, 0.5f);

		/// <summary>
		/// Init does not redraw anything; Refresh must follow so the lock state and count appear.
		/// </summary>
		public void Init (Game.Boosters.BoosterType type, bool isLocked = false, int? unlockLevel = null)
		{
			this.BoosterType = type;
			this.IsLocked = isLocked;
			this.unlockLevel = unlockLevel;
		}

		new public void Refresh ()
		{
			// Update icon.
			string iconName = BoosterType.ToString ();
			// SPECIAL_BOOSTER uses a frame named with a "Slot" suffix; every other type uses its
			// enum name as is.
			if (BoosterType == Game.Boosters.BoosterType.SPECIAL_BOOSTER) {
				iconName += "Slot";
			}
			icon.GotoAndStop (iconName);
			Game.Inventories.Inventory inventory = Root.GetGlobalComponent<Game.Inventories.Inventory> ();
			var randomBoosterGiver = Root.GetGlobalComponent<RandomBoosterRewardGiver> ();
			// For example, holding 3 while the random reward booster has this type gives Amount 2;
			// holding 0 would give -1, which Max clamps to 0.
			var boosterNumMod = randomBoosterGiver.CurrentRandomBooster?.Type == BoosterType ? 1 : 0;
			Amount = Ixtarex.Engine.GameMath.Max (0, inventory.GetKeyValuePair (Game.Tutorials.TutorialUtils.GetBoosterId(BoosterType)).Value - boosterNumMod);
		}

		public void Toggle ()
		{
			var boosters = Root.GetGlobalComponent<PlayerSave> ().PreLevelBoosters;

			// HasSelectedBooster ignores one entry for a matching random booster, so selecting
			// such a type adds a second entry and deselecting removes one, leaving one entry in
			// place.
			if (HasSelectedBooster ()) {
				boosters.Remove (BoosterType);
			} else {
				boosters.Add (BoosterType);
			}

			UpdateBgAndIcons ();
		}

		public override void Show ()
		{
			icon.Alpha = 1;
			btnAdd.Alpha = 1;
			iconTick.Alpha = 1;
			boosterSlotAmount.Alpha = 1;

			Ixtarex.Engine.UI.Animation.TweenProperties tweenProps = new Ixtarex.Engine.UI.Animation.TweenProperties (new {
				ScaleX = 0.5f,
				ScaleY = 0.5f,
				Rotation = 0f,
			}, 150, Ixtarex.Engine.UI.Animation.Easing.Elastic.EaseOut);

			// After the icon tween, Delay is raised by 100 so the add button, tick and badge pop
			// in together just after the icon.
			Ixtarex.Engine.UI.Animation.Tween.From (icon, 350, tweenProps);
			tweenProps.Delay += 100;
			Ixtarex.Engine.UI.Animation.Tween.From (btnAdd, 350, tweenProps);
			Ixtarex.Engine.UI.Animation.Tween.From (iconTick, 350, tweenProps);
			Ixtarex.Engine.UI.Animation.Tween.From (boosterSlotAmount, 350, tweenProps);

			FlashTools.ShowEffect ("_SPLASH_btn_round", this, default (Ixtarex.Engine.Vector2));
		}

		void UpdateBgAndIcons ()
		{
			// Saturation on bg and on the badge background is reset before a state is chosen, and
			// only the locked branch greys the icon.
			Ixtarex.Engine.UI.Flash.Filters.Colorize.SetSaturation (bg, 1);
			Ixtarex.Engine.UI.Flash.Filters.Colorize.SetSaturation (boosterSlotAmount.GetChildByName ("bg"), 1);

			if (IsLocked) {
				bg.GotoAndStop ("locked");
				Ixtarex.Engine.UI.Flash.Filters.Colorize.Desaturate (icon);
				boosterSlotAmount.Visible = false;
				btnAdd.Visible = false;
				iconTick.Visible = false;
			} else {
				bool isSelected = HasSelectedBooster ();

				// Only one of the tick, add button and badge is shown. Amount 2 and selected shows
				// the tick; Amount 2 and not selected shows the badge with "2"; Amount 0 and not
				// infinite shows the add button; Amount 0 and infinite shows the badge with the
				// infinity icon.
				iconTick.Visible = Amount > 0 ? isSelected : false;
				btnAdd.Visible = Amount == 0 && IsInfinite == false;	
				boosterSlotAmount.Visible = !iconTick.Visible && !btnAdd.Visible;

				if (boosterSlotAmount.Visible) {
					boosterSlotAmount.iconInfinity.Visible = IsInfinite;
					boosterSlotAmount.tf.Visible = IsInfinite == false;
					boosterSlotAmount.Label = Root.Instance.Localization.FormatNumber(Amount);
				}

				// Update bg.
				if (iconTick.Visible) {
					bg.GotoAndStop ("selected");
				} else if (Amount > 0 || IsInfinite) {
					bg.GotoAndStop ("have");
				} else {
					bg.GotoAndStop ("buy");
				}
			}
		}

		public bool HasSelectedBooster ()
		{
			var boosters = Root.GetGlobalComponent<PlayerSave>().PreLevelBoosters;
			var randomBoosterGiver = Root.GetGlobalComponent<RandomBoosterRewardGiver> ();
			var boosterNumMod = randomBoosterGiver.CurrentRandomBooster?.Type == BoosterType ? 1 : 0;
			// For example, two entries of this type plus a matching random booster gives a count
			// of 1, so the booster counts as selected.
			var count = boosters.Count (b => b == BoosterType) - boosterNumMod;
			return count > 0;
		}

		public int Amount {
			get {
				return amount;
			}
			// Every assignment redraws the slot, even when the value does not change.
			private set {
				amount = value;
				UpdateBgAndIcons ();
			}
		}

		int amount = 0;

		new public bool IsLocked { get; private set; } = false;

		public Game.Boosters.BoosterType BoosterType { get; set; }

		protected void BoosterSlot_TouchTap (object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			if (IsLocked == false) {
				if (Amount > 0 || IsInfinite) {
					Root.Instance.AudioGlobalActor?.StartAction (kDefaultTouchEndAudio);
					Toggle ();
				} else {
					BuyBooster buyBoosterScreen = new BuyBooster (BoosterType);
					// For tutorial booster types the close buttons are hidden, so the buy screen
					// cannot be dismissed that way.
					buyBoosterScreen.btnClose.Visible = buyBoosterScreen.btnCloseOFT.Visible = !Game.Tutorials.TutorialUtils.IsTutorialBoosterType (BoosterType);

					var existingMenu = Root.Instance.MenuStack.GetMenuByType (typeof(UserInterface.Screens.LevelIntro));
					var levelIntro = existingMenu as UserInterface.Screens.LevelIntro;

					// Without a LevelIntro in the menu stack the buy screen is pushed directly.
					// Otherwise LevelIntro's visible children are hidden and handed to the blurred
					// push.
					if (levelIntro == null) {
						Root.Instance.MenuStack.Push (buyBoosterScreen);
					} else {
						var visibleParts = new System.Collections.Generic.List<Ixtarex.Engine.UI.Flash.Display.DisplayObject> ();

						foreach (var child in levelIntro.Children) {
							if (child.Visible) {
								child.Visible = false;
								visibleParts.Add (child);
							}
						}

						Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_powerup_anim_selected");

						Ixtarex.Util.MoreAsync.FireAndForgetTask (FlashTools.PushScreenWithBlurAsync (buyBoosterScreen, visibleParts));
					}
				}
			} else {
				Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_locked_booster");
				string floatText = Root.Instance.Localization.FormatString ("UI.BoosterLocked", unlockLevel);
				Root.Instance.ShowFloatingText (GetBounds (Stage).Center, floatText);
			}
		}
	}
}
