/*
 * Recolors a material from a ball color. The color is looked up in a ValueByBallColorContainer,
 * and the resulting value is handed to an IMaterialPropertyHandler, which applies it. The lookup
 * reruns whenever BallColor is assigned and, between OnStart and OnStop, whenever the container
 * raises OnContainerChanged.
 */
using System.Reactive.Linq;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using static Game.Utils.BallColorUtils;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/MaterialBallColorHandler")]
    public class MaterialBallColorHandler : Component
    {
        public IMaterialPropertyHandler MaterialPropertyHandler { get; set; }
        public ValueByBallColorContainer ValueByBallColorContainer { get; set; }

        private BallColor ballColor;
        public BallColor BallColor { get => ballColor; set => SetBallColor(value); }

        public override void OnStart() => ListenBallColorContainer(true);
        public override void OnStop() => ListenBallColorContainer(false);

        private void UpdateMaterialPropertyHandler()
        {
            // Skips silently when either collaborator is unset or the container has no entry for
            // the current color, so the material keeps its previous value.
            if (!CanUpdateMaterialPropertyHandler())
            {
                return;
            }
            // The value must be assigned before the update call, because the handler applies
            // whatever MaterialPropertyValue it holds at that moment.
            MaterialPropertyHandler.MaterialPropertyValue = ValueByBallColorContainer.GetValueByBallColor(BallColor);
            MaterialPropertyHandler.UpdateMaterialComponentProperty();
        }

        private bool CanUpdateMaterialPropertyHandler()
        {
            return MaterialPropertyHandler != null && ValueByBallColorContainer != null && ValueByBallColorContainer.ContainsBallColor(BallColor);
        }

        private void SetBallColor(BallColor value)
        {
            ballColor = value;
            UpdateMaterialPropertyHandler();
        }

        private void ListenBallColorContainer(bool listen)
        {
            // With no container at start nothing is subscribed, so later container changes are not
            // picked up.
            if (ValueByBallColorContainer == null)
            {
                return;
            }
            else if (listen)
            {
                ValueByBallColorContainer.OnContainerChanged += UpdateMaterialPropertyHandler;
            }
            else
            {
                ValueByBallColorContainer.OnContainerChanged -= UpdateMaterialPropertyHandler;
            }
        }
    }
}
