/*
 * Builds the tutorial set for test group B in the same shape as group A, passing version B to
 * every constructor that takes one. Its eight entries put the three narrative tutorials first and
 * add RepairPOITutorial, which group A's list lacks. GoldTutorial is again the only entry with a
 * Condition. Every call to Booters creates a new list and a new Condition object.
 */
using System.Collections.Generic;

using Game.Tutorials;


namespace UserInterface.Tutorials
{
    internal static class HardTutorialListB
    {
        const TutorialABTestVersion kABTestVersion = TutorialABTestVersion.B;

        internal static IEnumerable<Booter> Booters() =>
            new List<Booter>
            {
                new Booter
                {
                    // Listed ahead of FirstTimeTutorial and PowerupTutorial, the reverse of group
                    // A's order for these entries.
                    TutorialID = "NarrativeIntroTutorial",
                    Constructor = booter => new NarrativeIntroTutorial(TutorialABTestVersion.B)
                },
                new Booter
                {
                    TutorialID = "FirstCharacterUnlockTutorial",
                    Constructor = booter => new FirstCharacterUnlockTutorial()
                },
                new Booter
                {
                    TutorialID = "NarrativeActionPointTutorial",
                    Constructor = booter => new NarrativeActionPointTutorial()
                },
                new Booter
                {
                    TutorialID = "FirstTimeTutorial",
                    Constructor = booter => new GamePlayTutorial(TutorialABTestVersion.B),
                },
                new Booter
                {
                    TutorialID = "PowerupTutorial",
                    Constructor = booter => new PowerupTutorial(TutorialABTestVersion.B)
                },
                new Booter
                {
                    TutorialID = "CharacterSkillTutorial",
                    Constructor = booter => new CharacterSkillTutorial(TutorialABTestVersion.B)
                },
                new Booter
                {
                    TutorialID = "RepairPOITutorial",
                    Constructor = booter => new RepairPOITutorial()
                },
                new Booter
                {
                    TutorialID = "GoldTutorial",
                    Constructor = booter => new GoldTutorial(TutorialABTestVersion.B),
                    Condition = new GoldTutorial.Condition(),
                }
            };
    }
}
