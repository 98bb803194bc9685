/*
 * Registered container that maps ball colors to Color values through the generic list lookup.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	[Component( "Scripts/LevelMechanics/ColorMixer/ColorByBallColorContainer" )]
	public class ColorByBallColorContainer : GenericValueByBallColorContainer<Color>
	{
	}
}
