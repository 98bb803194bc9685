/*
 * A tutorial's contract: its identity and current step, a forced character, and flags that switch
 * game features such as skills, boosters, pause, closing, camera blocking and edge fade, plus the
 * main menu commands it allows. Start and CancelTutorial begin and cancel it, OnFinished and
 * OnCancelled report those outcomes, and OnAppFocusLost takes focus loss. EventID is the only
 * settable property.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Game.DataTables;

namespace Game.Tutorials
{
    public interface ITutorial
    {
        string ID { get; }
        string EventID { get; set; }
        bool Finished { get; }
        string CurrentStepName { get; }
        CharacterData ForcedCharacter { get; }
        bool StartWithLevel { get; }
        bool ShowLevelRequirements { get; }
        bool SkillEnabled { get; }
        bool BoostersEnabled { get; }
        bool PauseEnabled { get; }
        bool NarrativeCloseEnabled { get; }
        bool ShouldBlockCamera { get; }
        bool FakeNarrativeCost { get; }
        bool ShowCharacterTokenReward { get; }
        bool ShowCharacterSelectorToTopSceneAnimation { get; }
        bool BoardEdgeFadeEnabled { get; }
        string GeneratablePowerUp { get; }
        bool ShowTopBarAfter { get; }
        bool CanGenerateBoosters { get; }
        bool HideBoostersAtStart { get; }
        bool CloseEnabled { get; }
        bool IsLevelEndSequenceSkippable { get; }
        IReadOnlyList<ICommand> AllowedMainMenuCommands { get; }

        event Action OnFinished;
        event Action OnCancelled;

        IEnumerable<string> EnumerateStepNames();
        void Start();
        void OnAppFocusLost();
        void CancelTutorial();
    }
}
