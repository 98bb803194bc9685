/*
 * Forces the story scene on one fixed point of interest once the main menu and its map exist. The
 * steps wait for main menu entry, then for the map to be created, then start the narrative on the
 * "Loc1_Building1" point of interest, and advance when the first narrative step event arrives.
 * Manual closing of the narrative is switched off in the first step and switched back on when
 * WaitForNarrative ends. StartStep and EndStep both choose their case from CurrentStep, not from
 * their step argument.
 */
using System.Linq;
using Game;
using Game.DataTables;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

namespace UserInterface.Tutorials
{
    public sealed class RepairPOITutorial : TutorialBase<RepairPOITutorial.Step>
    {
        public enum Step
        {
            EnterMainMenu,
            WaitForMap,
            WaitForNarrative,
            Finished
        }

        /// <summary>
        /// Key looked up in CampaignDataTable.POIs to get the data passed to StartNarrativeOnPOI.
        /// </summary>
        private const string kTutorialPOI = "Loc1_Building1";

        public override string ID => "RepairPOITutorial";

        protected override void StartStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    // Prevent the narrative from being closed manually
                    NarrativeCloseEnabled = false;
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnEnterMainMenu += GoToNextStep;
                    break;
                case Step.WaitForMap:
                    // The narrative is started only after this event, so it runs on a main menu
                    // whose map has been created.
                    Root.GetGlobalComponent<EventManager>().MainMenuMapCreated += GoToNextStep;
                    break;
                case Step.WaitForNarrative:
                    // The handler is attached before the narrative starts, so the first narrative
                    // step event it raises is caught.
                    Root.GetGlobalComponent<EventManager>().OnNarrativeStep += GoToNextStep;
                    CampaignDataTable campaignTable = Root.GetGlobalComponent<CampaignDataTable>();
                    CampaignDataTable.PoiData data = campaignTable.POIs[kTutorialPOI];
                    MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
                    mainMenu.StartNarrativeOnPOI(new POIAndCustomization(data, 0, false), null);
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnEnterMainMenu -= GoToNextStep;
                    break;
                case Step.WaitForNarrative:
                    // Restore the ability to manually close the narrative
                    NarrativeCloseEnabled = true;
                    EventManager eventManager2 = Root.GetGlobalComponent<EventManager>();
                    eventManager2.OnNarrativeStep -= GoToNextStep;
                    break;
            }
        }
    }
}
