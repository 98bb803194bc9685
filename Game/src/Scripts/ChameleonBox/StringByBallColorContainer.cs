/*
 * A component that registers the generic ball-color container with string values.
 */
using Game.Scripts.ColorMixerLevelMechanic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.ChameleonBox
{
	[Component("Scripts/LevelMechanics/ChameleonBox/StringByBallColorContainer")]
	public class StringByBallColorContainer : GenericValueByBallColorContainer<string>
	{
	}
}
