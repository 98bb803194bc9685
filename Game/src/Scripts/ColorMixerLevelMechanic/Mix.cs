/*
 * Holds a ball color and pushes each assignment to two optional MaterialBallColorHandler targets,
 * one for the ball mesh and one for the particle system, so both show the same color.
 */
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Game.Utils.BallColorUtils;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/Mix")]
    public class Mix : Component
    {
        public MaterialBallColorHandler BallMeshMaterialBallColorHandler { get; set; }
        public MaterialBallColorHandler ParticleSystemMaterialBallColorHandler { get; set; }
        
        private BallColor ballColor;
        public BallColor BallColor { get => ballColor; set => SetBallColor(value); }

        private void SetBallColor(BallColor value)
        {
            ballColor = value;
            // Either handler may be unset; the stored color still updates and the other handler
            // still receives it.
            if (BallMeshMaterialBallColorHandler != null)
            {
                BallMeshMaterialBallColorHandler.BallColor = value;
            }
            if (ParticleSystemMaterialBallColorHandler != null)
            {
                ParticleSystemMaterialBallColorHandler.BallColor = value;
            }
        }
    }
}
