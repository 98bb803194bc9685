/*
 * Teaches the player to swipe through the character list on the level intro screen. The Condition
 * passes level intro loads on to its base only when the character selector holds more than one
 * entry. ShowSwipe records the collection's current center index, shows a swipe hand and a speech
 * bubble, and advances once the center index differs from the recorded one. The CharacterList and
 * CollectionController properties look up the LevelIntro menu on every access rather than caching
 * it. EndStep hides the hand and bubble, detaches the change handler and sends the skip tracking
 * event.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Manhattan;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using Game.Scripts;
using Game.Characters;
using Game.CharacterSkills;
using Game.Tracking;
using Game.Tracking.DataClasses;
using UserInterface.Tutorials;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
	public class CharacterSelectorTutorial : TutorialBase<CharacterSelectorTutorial.Step>
	{
		public enum Step
		{
			ShowSwipe,
			Finished
		}

		public class Condition : TutorialLevelCondition
		{
			public Condition(SoftTutorialType targetTutorialType) : base(targetTutorialType) {}

			protected override void OnLevelIntroLoaded(string levelId)
			{
				// Needs at least two entries to have anything to swipe to: a Length of 1 skips the
				// base call, while a Length of 2 lets it through.
				if (Root.GetGlobalComponent<CharacterSelector>().Entries.Length > 1)
				{
					base.OnLevelIntroLoaded(levelId);
				}
			}
		}

		/// <summary>
		/// Center index at the start of ShowSwipe; the swipe counts only when the center moves away
		/// from this value.
		/// </summary>
		int selectedIndex;

		public override string ID => "CharacterSelectorTutorial";

		MovieClip CharacterList
		{
			get { return Root.Instance.MenuStack?.GetMenuByType<LevelIntro>().characterAreaMask; }
		}
		CollectionController CollectionController
		{
			get { return Root.Instance.MenuStack?.GetMenuByType<LevelIntro>().CollectionController; }
		}

		protected override void StartStep(Step step)
		{
			switch (step)
			{
				case Step.ShowSwipe:
					{
						selectedIndex = CollectionController.CenterIndex;
						var arrowMc = Tutorial.ShowSwipeTutorialHandOnMc(CharacterList);
						// Shifts the swipe hand along Y by its own height, away from the list's
						// origin.
						arrowMc.Y += arrowMc.Height;
						Tutorial.ShowTutorialSpeechBubble("Tutorial.CharacterSelect_1", null, VerticalAnchor.Bottom, characterPosition: Tutorial.CharacterPosition.Hidden);
						CollectionController.OnValueChanged += CollectionControllerValueChanged;
						Tracking.TutorialInteraction(new TutorialInteractionArgs()
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
							tutorialProgress = GameTrackingComponent.TutorialProgress.PowerupIntro,
						});
					}
					break;
			}
		}

		void CollectionControllerValueChanged(int centerIndex)
		{
			// Compares the live CenterIndex, not the callback argument, with the recorded index,
			// so a change event that leaves the center where it was does not advance.
			if (CollectionController.CenterIndex != selectedIndex)
			{
				// Detaches before advancing so further value changes during the step transition
				// cannot call GoToNextStep again.
				CollectionController.OnValueChanged -= CollectionControllerValueChanged;
				GoToNextStep();
			}
		}

		protected override void EndStep(Step step)
		{
			switch (step)
			{
				case Step.ShowSwipe:
					Tutorial.HideTutorialSpeechBubble();
					Tutorial.HideTutorialHand();
					CollectionController.OnValueChanged -= CollectionControllerValueChanged;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.PowerupIntro,
					});
					break;
			}
		}
	}
}
