/*
 * Drives tutorial overlays on the top UI layer: one speech bubble, an optional pulsing button
 * inside it, a dark cover with an optional circular hole, and a hand or arrow over a target. All
 * state is kept in static fields, so at most one bubble, cover and hand are tracked at a time, and
 * each Show call replaces or reuses what is already there. A target placed under the hand is moved
 * into the top layer. HideTutorialHand later returns it to its original parent and child index.
 * Non-sticky bubbles close on any stage tap, and board tiles and the hero can be darkened through
 * global managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.BoardEffects;
using Game.Characters;
using Game.DataTables;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Screens = UserInterface.Screens;
using UserInterface.Buttons;
using UserInterface.MovieClips;
using static UserInterface.Screens.Narrative;

using UserInterface.Components;

namespace UserInterface
{
    static class Tutorial
	{
		/// <summary>
		/// Hidden selects an InfoBubble with no character. Left and Right select a NarrativeBubble
		/// and the side its character render appears on.
		/// </summary>
		public enum CharacterPosition
		{
			Hidden = 0,
			Left,
			Right
		};

		const string kTutorialSpeechBubbleName = "TutorialSpeechBubble";
		/// <summary>
		/// Duration handed to every fade-in and fade-out Tween call here.
		/// </summary>
		const float kAnimTime = 300;

		/// <summary>
		/// Raised only once a fade-out tween has finished and the bubble has been removed and
		/// disposed. It is not raised by Reset.
		/// </summary>
		public static Action OnTutorialSpeechBubbleHide;

		static Control tutorialBubble;
		static UIButton tutorialButton;
		static Action tutorialButtonCallback;

		static Sprite cover;
		static DisplayObject tutorialMc;
		static DisplayObjectContainer originalParent;
		/// <summary>
		/// Holds -1 while no target is moved; otherwise it is the target's child index in
		/// originalParent, used to restore its stacking order.
		/// </summary>
		static int tutorialHandMcIndex = -1;
		static MovieClip tutorialHand;

		/// <summary>
		/// True for as long as any cover exists, including the alpha-0 cover that SetTutorialHand
		/// creates, until HideCover runs.
		/// </summary>
		public static bool IsMandatoryTutorial => cover != null;

		public static Control ShowTutorialSpeechBubble(string TextId = "", CharacterData character = null,
                    VerticalAnchor alignPosition = VerticalAnchor.Bottom, CharacterPosition characterPosition = CharacterPosition.Hidden,
					string characterPose = "idle", bool sticky = false, BubbleArrowPosition arrowPosition = BubbleArrowPosition.left,
					bool hideIconContinue = false, string buttonText = "", Action buttonCallback = null)
		{
			// An existing bubble is kept only when its kind matches the request: an InfoBubble for
			// Hidden, any other kind otherwise. A mismatch is removed and disposed so that a
			// bubble of the right kind is built below.
			if (tutorialBubble != null)
			{
                if ((tutorialBubble is InfoBubble && characterPosition != CharacterPosition.Hidden) || (!(tutorialBubble is InfoBubble) && characterPosition == CharacterPosition.Hidden) )
                {
                    tutorialBubble.Parent.RemoveChild(tutorialBubble);
                    tutorialBubble.Dispose();
                    tutorialBubble = null;
                }
			}
			if (tutorialBubble == null)
			{
				if (characterPosition == CharacterPosition.Hidden)
				{
					tutorialBubble = new InfoBubble();
					(tutorialBubble as InfoBubble).LabelID = TextId;
				}
				else
				{
					tutorialBubble = new NarrativeBubble(arrowPosition, character?.NameLocId, TextId, null, hideIconContinue);
				}

				tutorialBubble.Name = kTutorialSpeechBubbleName;
				Layers.TopLayer.AddChild(tutorialBubble);
                Tween.From(tutorialBubble, kAnimTime, new TweenProperties(new { Alpha = 0f }, 0, Easing.Cubic.EaseOut));

				// The stage tap handler is attached only when the bubble is created. On reuse, the
				// earlier subscription stays as it was, whatever the new sticky value is.
				if (!sticky)
					Root.Instance.Stage.TouchTap += Stage_TouchTap;
			}
			else
			{
				NarrativeBubble bubble;
				if ((bubble = tutorialBubble as NarrativeBubble) != null)
				{
					// A reused NarrativeBubble reads character directly, so character must be
					// non-null here.
					bubble.SpeakerNameID = (string)character.NameLocId;
					bubble.LabelID = TextId;
				}
				else
				{
					InfoBubble infoBubble;
					if ((infoBubble = tutorialBubble as InfoBubble) != null)
					{
						infoBubble.LabelID = TextId;
					}
				}
			}

			// For Left or Right, character must be non-null, because its Id and the pose pick what
			// ShowCharacter draws.
			if (characterPosition != CharacterPosition.Hidden)
			{
                NarrativeBubble.Side side = (characterPosition == CharacterPosition.Right) ? NarrativeBubble.Side.Right : NarrativeBubble.Side.Left;
                (tutorialBubble as NarrativeBubble).ShowCharacter(side, character.Id, characterPose);
			}
			else
			{
				NarrativeBubble bubble2;
				if ((bubble2 = tutorialBubble as NarrativeBubble) != null)
					bubble2.renderLeft.Visible = bubble2.renderRight.Visible = false;
			}

			// An empty buttonText detaches any previous button and drops the reference without
			// disposing it.
			if (buttonText == "")
			{
				if (tutorialButton != null)
				{
					tutorialButton.Parent?.RemoveChild(tutorialButton);
					tutorialButton = null;
				}
			}
			else
			{
				// The button is created once and moved into whichever bubble is current.
				if (tutorialButton == null)
				{
					tutorialButton = new ButtonGreen558x152();
					tutorialButton.Name = "tutorialButton";
					tutorialButton.Y = 64;
				}

                tutorialBubble.AddChild(tutorialButton);
                tutorialButton.Label = buttonText;
				// Removing the handler before adding it keeps exactly one subscription when the
				// same button is shown again.
				tutorialButton.TouchTap -= TutorialButton_TouchTap;
				tutorialButton.TouchTap += TutorialButton_TouchTap;
				tutorialButtonCallback = buttonCallback;

				NarrativeBubble nBubble;
				if ((nBubble = tutorialBubble as NarrativeBubble) != null)
				{
					// The text field is shortened by the button height, which makes room for the
					// button placed at Y 64. Each call that shows a button subtracts the height
					// again from the field's current value.
					nBubble.tf.Height -= tutorialButton.Height;
				}
				else
				{
					InfoBubble iBubble;
					if ((iBubble = tutorialBubble as InfoBubble) != null)
					{
						iBubble.tf.Height -= tutorialButton.Height;
					}
				}

                // The pulse tween is stopped once the button leaves the stage. Each call adds
                // another RemovedFromStage handler for its own tween.
                var tutorialButtonTween = FlashTools.AnimatePulse(tutorialButton, 400, -1);
                
                tutorialButton.RemovedFromStage += (sender, e) => {
                    tutorialButtonTween.Stop();
                };
			}
            var infoBubble2 = tutorialBubble as InfoBubble;
            var topMenu = Root.Instance.MenuStack.Top;
            
			// On the in-game HUD, a top-aligned InfoBubble is placed above the target character,
			// with Y taken as the bubble's centre, and is clamped to stay at least 16 below the
			// layer top. Example: target Y 300 and height 100 give 300 - 50 - 16 = 234. Target Y
			// 80 gives 14, which is clamped to 66.
			if (infoBubble2 != null && alignPosition == VerticalAnchor.Top && topMenu.GetType() == typeof(Screens.IngameHUD))
            {
                var targetCharacter = Root.GetGlobalComponent<CharacterManager>().FindTargetNode();
                var localtargetPos = Layers.TopLayer.WorldToLocal(targetCharacter.WorldPosition);

                tutorialBubble.Y = localtargetPos.Y - tutorialBubble.Height * 0.5f - 16f;

                var minBubblePos = tutorialBubble.Height * 0.5f + 16f;
                if (tutorialBubble.Y < minBubblePos)
                {
                    tutorialBubble.Y = minBubblePos;
                }  
            }
            else
            {
                // In all other cases the bubble is anchored with a margin of 16, or its height
                // minus 16 for a top-anchored InfoBubble.
                tutorialBubble.Anchor(alignPosition, 
                    (tutorialBubble is InfoBubble && alignPosition == VerticalAnchor.Top) ? tutorialBubble.Height - 16 : 16);
            }
			return tutorialBubble;
		}

		static void TutorialButton_TouchTap(object sender, TouchEventArgs touchEvent)
		{
            // The handler unsubscribes itself, so the callback fires at most once for each
            // ShowTutorialSpeechBubble call that set up the button.
            tutorialButton.TouchTap -= TutorialButton_TouchTap;
			tutorialButtonCallback?.Invoke();
		}

		/// <summary>
		/// Builds a fresh bubble beside the LevelCompleted rewards text, so that screen must be on
		/// the menu stack. The bubble is assigned to tutorialBubble outright, and any bubble
		/// already shown is not removed here.
		/// </summary>
		public static NarrativeBubble ShowTutorialSpeechBubbleForStarReward(string TextId, CharacterData character, bool sticky=false, bool hideIconContinue=false)
		{
			Screens.LevelCompleted levelCompleted = Root.Instance.MenuStack.GetMenuByType(typeof(Screens.LevelCompleted)) as Screens.LevelCompleted;
			// Converts the rewards text position from the LevelCompleted screen's space into
			// top-layer space.
			Vector2 anchorPosition = FlashTools.LocalToOtherLocal(levelCompleted, Layers.TopLayer, new Vector2(levelCompleted.textRewards.X, levelCompleted.textRewards.Y));

			TutorialBubbleForStarReward bubble = new TutorialBubbleForStarReward();
			tutorialBubble = bubble;
			bubble.Name = kTutorialSpeechBubbleName;
			bubble.SpeakerNameID = character.NameLocId;
			bubble.LabelID = TextId;
			bubble.iconContinue.Visible = !hideIconContinue;
			Layers.TopLayer.AddChild(tutorialBubble);

			// Adjust bubble position to animate to correct start position.
			tutorialBubble.Y = anchorPosition.Y - bubble.tag.Y;

			Tween.From(tutorialBubble, kAnimTime, new TweenProperties(new { Alpha = 0f }, 0, Easing.Cubic.EaseOut));

			if (!sticky)
				Root.Instance.Stage.TouchTap += Stage_TouchTap;

			bubble.SpeakerNameID = character.NameLocId;
			bubble.LabelID = TextId;
			// Only the horizontal anchor is set here; the Y computed from the rewards text is
			// assigned before this call.
			bubble.Anchor(HorizontalAnchor.Right, 0);

			return bubble;
		}

		/// <summary>
		/// Tears everything down at once, with no tweens and no OnTutorialSpeechBubbleHide event.
		/// HideTutorialHand must run before originalParent is cleared, because it reinserts the
		/// target into that parent.
		/// </summary>
		internal static void Reset()
		{
			HideCover();
			HideTutorialHand();
			originalParent = null;
			Root.Instance.Stage.TouchTap -= Stage_TouchTap;
			tutorialBubble?.Parent?.RemoveChild(tutorialBubble);
			tutorialBubble?.Dispose();
			tutorialBubble = null;
		}

		public static void HideTutorialSpeechBubble()
		{
			// The stage tap handler is removed even when no bubble exists, so a sticky or missing
			// bubble never leaves a handler behind.
			Root.Instance.Stage.TouchTap -= Stage_TouchTap;
			if (tutorialBubble != null)
			{
				var props = new TweenProperties(new { Alpha = 0f }, 100, Easing.Cubic.EaseOut);

                // The tap sound plays only when a bubble is actually being hidden.
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tap_dialog");
                
				NarrativeBubble bubble;
				if ((bubble = tutorialBubble as NarrativeBubble) != null)
				{
					Tween.To(bubble.renderLeft, kAnimTime, props);
					Tween.To(bubble.renderRight, kAnimTime, props);
				}

                props.OnCompleteParam = tutorialBubble;
                props.OnComplete = param =>
                {
               		DisplayObject dObj = param as DisplayObject;
					dObj.Parent.RemoveChild(dObj);
					dObj.Dispose();
			
					OnTutorialSpeechBubbleHide?.Invoke();
                };

				Tween.To(tutorialBubble, kAnimTime, props);
				// The field is cleared at once while the fading bubble lives on through
				// OnCompleteParam. A Show call during the fade therefore builds a new bubble
				// instead of reusing the fading one.
				tutorialBubble = null;
			}
		}

		/// <summary>
		/// The default alpha is (byte)(0.5 × 256) = 128. Any existing cover is replaced, and the
		/// new cover spans the whole stage viewport.
		/// </summary>
		public static void ShowCover(byte alpha = (byte)(0.5f * 256))
		{
			HideCover();
			cover = FlashTools.CreateCover(Root.Instance.Stage.LocalViewport, alpha);
			Layers.TopLayer.AddChild(cover);
		}


		/// <summary>
		/// Does not call HideCover, so an existing cover reference is overwritten. The band from
		/// top to bottom gets a vertical gradient: full alpha at both edges and transparent between
		/// 20% and 80% of its height. For example, with top 100 and bottom 500 it is clear from 180
		/// to 420.
		/// </summary>
		public static void ShowCharacterSelectorCover(float top, float bottom, byte alpha = (byte)(0.5f * 256))
		{
			cover = FlashTools.CreateCover(Root.Instance.LocalViewport, alpha);
			Layers.TopLayer.AddChild(cover);

			Rectangle middleRect = new Rectangle(cover.LocalBounds.Left, top, cover.Width, bottom - top);
			cover.Graphics.DrawRect(middleRect);

			Sprite borderLinearGradient = new Sprite();
			Matrix mtx = Matrix.Identity;
			// The 90° rotation, together with the rectangle built with swapped coordinates, makes
			// the gradient run down the band instead of across it.
			mtx *= Matrix.RotationZ(Matrix.Deg2Rad(90));

			Rectangle aux = new Rectangle(
				top,
				cover.LocalBounds.Left,
				bottom - top,
				cover.Width
			);

			borderLinearGradient.Graphics.BeginGradientFill(GradientType.Linear,
														   new Color32[] { Color32.Black.WithA(alpha), Color32.Black.WithA(0), Color32.Black.WithA(0), Color32.Black.WithA(alpha) },
														   new float[] { 0, 0.2f, 0.8f, 1 },
                                                           aux, mtx);
			borderLinearGradient.Graphics.DrawRect(middleRect);
			cover.AddChild(borderLinearGradient);
		}

		/// <summary>
		/// Removes the cover without disposing it, and does nothing when there is no cover.
		/// </summary>
		public static void HideCover()
		{
			if (cover != null)
			{
				cover.Parent.RemoveChild(cover);
				cover = null;
			}
		}

		/// <summary>
		/// SetTutorialHand creates the cover first. SetTutorialMc then records the target's parent
		/// and index before the target is moved. Adding the target and then the hand to the top
		/// layer stacks them above the cover in that order.
		/// </summary>
		public static MovieClip ShowTutorialHandOnMc(DisplayObject mc, float CoverHoleRadius=0, bool showCover = true, bool forceVisibleCover = false, bool tap = false, Tile followableTile = null, bool calculateTopNotchSize = false)
		{
			SetTutorialHand(CoverHoleRadius, showCover, forceVisibleCover, tap);
			SetTutorialMc(mc);

			Vector2 position = FlashTools.LocalToOtherLocal(originalParent, Layers.TopLayer, new Vector2(tutorialMc.X, tutorialMc.Y));
			tutorialHand.X = mc.X = position.X;
			// With calculateTopNotchSize, the hand and target shift down by Root.topNotchSize, but
			// the cover hole below still uses the unshifted position.
			tutorialHand.Y = mc.Y = position.Y + (calculateTopNotchSize? Root.topNotchSize : 0);

			Layers.TopLayer.AddChild(mc);
			Layers.TopLayer.AddChild(tutorialHand);

			SetCoverHole(position, CoverHoleRadius);
			SetTileFollowing(followableTile);

			return tutorialHand;
		}
		public static MovieClip ShowTutorialHandOnPosition(Vector2 position, float CoverHoleRadius=0, bool showCover = true, bool forceVisibleCover = false, bool tap = false)
		{
			SetTutorialHand(CoverHoleRadius, showCover, forceVisibleCover, tap);

			tutorialHand.X = position.X;
			tutorialHand.Y = position.Y;

			Layers.TopLayer.AddChild(tutorialHand);

			SetCoverHole(position, CoverHoleRadius);

			return tutorialHand;
		}

		/// <summary>
		/// The cover alpha is 128 when a hole is requested or forced, and 0 otherwise; the cover
		/// still exists in that case. A tap hand uses ClickTutorialArrow on console during either
		/// drag interaction and TapTutorialHand otherwise. Without tap, AnimTutorialHand is used. A
		/// previous hand is not removed here.
		/// </summary>
		static void SetTutorialHand(float CoverHoleRadius=0, bool showCover = true, bool forceVisibleCover = false, bool tap = false)
		{
			if (showCover)
			{
				ShowCover(CoverHoleRadius > 0 || forceVisibleCover ? (byte)128 : (byte)0);
			}

			if (tap)
			{
				if (Ixtarex.Engine.PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Console)
				{
					if (GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType()
						== InputManager.WCPInteraction.DRAG_GAMEPLAY_BLOCK_HORIZONTAL
						|| GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType()
						== InputManager.WCPInteraction.DRAG_COLLECT)
					{
						tutorialHand = new ClickTutorialArrow();
					}
					else
					{
						tutorialHand = new TapTutorialHand();
					}
				}
				else
				{
					tutorialHand = new TapTutorialHand();
				}
			}
			else
			{
				tutorialHand = new AnimTutorialHand();
			}
			// Mouse input is disabled on the hand so it does not catch touches meant for the
			// target.
			tutorialHand.MouseChildren = tutorialHand.MouseEnabled = false;
		}

		/// <summary>
		/// A radius of 0 leaves the cover unchanged. Otherwise a circle is drawn, then a radial
		/// gradient that is clear up to 80% of the radius and reaches alpha 128 at the edge. With
		/// radius 100, it is clear within 80 and darkens toward 100.
		/// </summary>
		static void SetCoverHole(Vector2 position, float CoverHoleRadius )
		{
			if (CoverHoleRadius > 0)
			{
				cover.Graphics.DrawCircle(position.X, position.Y, CoverHoleRadius);
				Rectangle holeGradientRect = new Rectangle(position.X - CoverHoleRadius, position.Y - CoverHoleRadius, CoverHoleRadius * 2, CoverHoleRadius * 2);
				cover.Graphics.BeginGradientFill(GradientType.Radial,
												 new Color32[] { Color32.Black.WithA(0), Color32.Black.WithA((byte)128) },
												 new float[] { 0.8f, 1 },
                                                 holeGradientRect);
				cover.Graphics.DrawCircle(position.X, position.Y, CoverHoleRadius);
			}
		}

		static void SetTileFollowing(Tile followableTile)
		{
			if (followableTile != null)
			{
				Root.Instance.UIComponents.AddComponent<Coroutine>(FollowTileWithTutorialHand(followableTile));
			}
		}

		/// <summary>
		/// Runs once per frame as a Coroutine component. It stops when the hand is hidden, which
		/// sets the field to null, or when the tile is destroyed. The tile's world position is
		/// converted with Root.Instance.WorldToLocal, not with the top layer.
		/// </summary>
		public static IEnumerator FollowTileWithTutorialHand(Tile tile)
		{
			while (tutorialHand != null && !tile.Destroyed)
			{
				var screenPosition = Root.Instance.WorldToLocal(tile.GameObject.WorldPosition);
				if (tutorialHand.X != screenPosition.X)
				{
					tutorialHand.X = screenPosition.X;
				}
				if (tutorialHand.Y != screenPosition.Y)
				{
					tutorialHand.Y = screenPosition.Y;
				}
				yield return null;
			}
		}

		/// <summary>
		/// The bounds are read before the target is moved. The cover band extends 150 above and
		/// below them, and the hand sits at the viewport's horizontal centre, level with the
		/// target's vertical centre.
		/// </summary>
		public static MovieClip ShowSwipeTutorialHandOnMc(MovieClip target)
		{
			Rectangle bounds = target.GetBounds(Layers.TopLayer);
			ShowCharacterSelectorCover(bounds.Top - 150, bounds.Bottom + 150);

			tutorialHand = new SwipeTutorialHand();
			tutorialHand.MouseChildren = tutorialHand.MouseEnabled = false;
			SetTutorialMc(target);

			Vector2 position = FlashTools.LocalToOtherLocal(target.Parent, Layers.TopLayer, new Vector2(target.X, target.Y));
			Vector2 center = new Vector2(bounds.Center.X, bounds.Center.Y);

			target.X = position.X;
			target.Y = position.Y;
			tutorialHand.X = Root.Instance.LocalViewport.Width / 2;
			tutorialHand.Y = center.Y;

			Layers.TopLayer.AddChild(target);
			Layers.TopLayer.AddChild(tutorialHand);

			return tutorialHand;
		}

		/// <summary>
		/// The target is converted back into originalParent's space and reinserted at the saved
		/// index, clamped to the current child count. Example: a saved index of 5 with 3 children
		/// inserts at 3. The hand is removed without being disposed.
		/// </summary>
		public static void HideTutorialHand()
		{
			HideCover();

			if (tutorialMc != null)
			{
				Vector2 position = FlashTools.LocalToOtherLocal(Layers.TopLayer, originalParent, new Vector2(tutorialMc.X, tutorialMc.Y));
				tutorialMc.X = position.X;
				tutorialMc.Y = position.Y;

				originalParent.AddChildAt(tutorialMc, GameMath.Min(tutorialHandMcIndex, originalParent.NumChildren));
				tutorialHandMcIndex = -1;
				tutorialMc = null;
			}
			if (tutorialHand != null)
			{
				tutorialHand.Parent.RemoveChild(tutorialHand);
				tutorialHand = null;
			}
		}

		/// <summary>
		/// mc must already have a parent, because both the parent and the child index are read from
		/// it.
		/// </summary>
		static void SetTutorialMc(DisplayObject mc)
		{
			tutorialMc = mc;
			originalParent = mc.Parent;
			tutorialHandMcIndex = mc.Parent.GetChildIndex(mc);
		}

		static void Stage_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			HideTutorialSpeechBubble();
		}

		/// <summary>
		/// Darkens the whole board, then highlights each given tile. RestoreHighlight undoes both
		/// through RestoreBoard.
		/// </summary>
		public static void HighlightTiles(IEnumerable<Tile> tiles)
		{
			var boardEffectManager = Root.GetGlobalComponent<BoardEffectManager>();
			boardEffectManager.DarkenTiles();
			tiles.ForEach(boardEffectManager.HighlightSkillTile);
		}

		public static void RestoreHighlight()
		{
			var boardEffectManager = Root.GetGlobalComponent<BoardEffectManager>();
			boardEffectManager.RestoreBoard();
		}

		/// <summary>
		/// Tints the hero with the same fade colour and alpha target used for darkened tiles.
		/// Unlike RestoreCharacter, it has no null check, so a character must exist.
		/// </summary>
		public static void DarkenCharacter()
		{
			var characterManager = Root.GetGlobalComponent<CharacterManager>();

			GameObject hero = characterManager.Character.AnimationController.GameObject;
			BoardEffectManager boardEffectManager = Root.GetGlobalComponent<BoardEffectManager>();
			Color colorTarget = BoardFader.kTileFadeColor.WithA(boardEffectManager.SkillTileDarkenFadeTarget);

			hero.SetFadeToColorEnabled(true);
			hero.SetFadeToColorShaderParam(colorTarget);
		}

		public static void RestoreCharacter()
		{
			var characterManager = Root.GetGlobalComponent<CharacterManager>();

			if (characterManager.Character != null)
			{
				GameObject hero = characterManager.Character.AnimationController.GameObject;
				hero.SetFadeToColorEnabled(false);
			}
		}
	}
}
