/*
 * Walks the player through unlocking a character from the main menu in two steps, each advancing
 * on OnEnterMainMenu. The first step blocks closing the narrative and logs a tracking interaction.
 * The second allows the main menu's unchecked-characters command, adds the character's data to the
 * progression's unchecked story rewards, and logs a tap when it ends. The camera is blocked for
 * the whole tutorial, and StartStep and EndStep choose their case from CurrentStep.
 */
using System;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Object = System.Object;
using static Game.DataTables.TutorialDataExtensions;
using Random = Game.Random;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Text = Ixtarex.Engine.UI.Flash.Text.Text;
using UserInterface.Utils;
using static Game.Tracking.GameTrackingComponent;
using GameTrackingComponent = Game.Tracking.GameTrackingComponent;

namespace UserInterface.Tutorials {
	public sealed class FirstCharacterUnlockTutorial : TutorialBase<FirstCharacterUnlockTutorial.Step> {
		public enum Step {
			EnterMainMenu, // When the player enters the main menu
			UnlockCharacter, // Unlock the new character
			Finished
		}

		public override string ID {
			get {
				return "FirstCharacterUnlockTutorial";
			}
		}

		public FirstCharacterUnlockTutorial() {
			ShouldBlockCamera = true;
		}

		protected override void StartStep(Step step) {
			switch (CurrentStep) {
				case Step.EnterMainMenu:
					NarrativeCloseEnabled = false;
					EventManager eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnEnterMainMenu += GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = TutorialAction.AnyAction, tutorialProgress = TutorialProgress.UnlockCharacter });
					break;
				case Step.UnlockCharacter:
					MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
					// Adds the unchecked-characters handler to the main menu commands the tutorial
					// allows during this step.
					allowedMainMenuCommands.Add(mainMenu.HandleUncheckedCharactersCommand);

					CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
					CharacterData characterData = characterDataTable.Characters["C_Mickey"];
					Progression progression = Root.GetGlobalComponent<Progression>();
					// Queues the character, looked up by key, as an unchecked story reward; the
					// step then waits for the next main menu entry.
					progression.UncheckedStoryRewards.Add(characterData);

					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnEnterMainMenu += GoToNextStep;
					break;
			}
		}

		/// <summary>
		/// Each case removes the OnEnterMainMenu handler its StartStep case added, so only the
		/// current step's handler stays hooked.
		/// </summary>
		protected override void EndStep(Step step) {
			switch (CurrentStep) {
				case Step.EnterMainMenu:
					EventManager eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnEnterMainMenu -= GoToNextStep;
					break;
				case Step.UnlockCharacter:
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnEnterMainMenu -= GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = TutorialAction.Tap, tutorialProgress = TutorialProgress.UnlockCharacter });
					break;
			}
		}
	}
}
