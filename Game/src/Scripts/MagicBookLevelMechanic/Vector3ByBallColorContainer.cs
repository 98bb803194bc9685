/*
 * Specializes GenericValueByBallColorContainer for Vector3 values so it can be registered as a
 * component.
 */
using Game.Scripts.ColorMixerLevelMechanic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/Vector3ByBallColorContainer")]
    public class Vector3ByBallColorContainer : GenericValueByBallColorContainer<Vector3>
    { }
}
