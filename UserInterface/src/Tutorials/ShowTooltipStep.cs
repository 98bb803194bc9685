/*
 * Runs one soft-tutorial tooltip step. StartStep subscribes to cluster-collected events, runs a
 * StartShowTooltipStep and keeps the hole sprite it made. FinishStep unsubscribes, passes that
 * hole to a FinishShowTooltipStep and then drops it. While the step is active, collecting any
 * cluster raises OnFinished.
 */
using System;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Tutorials
{
    public class ShowTooltipStep
    {
        private readonly SoftTutorialType tutorialType;
        private readonly StartShowTooltipStep startStep;
        private readonly FinishShowTooltipStep finishStep;

        private readonly EventManager eventManager;
        private Sprite hole;

        public Action OnFinished { get; set; }

        public ShowTooltipStep(SoftTutorialType tutorialType)
        {
            this.tutorialType = tutorialType;
            startStep = new StartShowTooltipStep {TutorialType = tutorialType};
            finishStep = new FinishShowTooltipStep {TutorialType = tutorialType};

            eventManager = Root.GetGlobalComponent<EventManager>();
        }

        public void StartStep(int step)
        {
            // Calling StartStep twice without FinishStep adds a second handler, so OnFinished
            // would then fire twice for each collected cluster.
            eventManager.OnClusterCollected += OnCLusterCollected;

            startStep.Step = step;
            startStep.Invoke();
            hole = startStep.Hole;
        }

        public void FinishStep(int step)
        {
            eventManager.OnClusterCollected -= OnCLusterCollected;

            finishStep.Step = step;
            finishStep.Hole = hole;
            finishStep.Invoke();
            hole = null;
        }

        private void OnCLusterCollected(Cluster cluster)
        {
            OnFinished?.Invoke();
        }
    }
}
