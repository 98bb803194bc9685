/*
 * Ball-color lookup containers: an abstract base with an untyped lookup and a change callback, a
 * generic list-backed version, and a registered Vector2 variant. Only replacing the whole list
 * raises OnContainerChanged; edits inside the list do not.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	public abstract class ValueByBallColorContainer : Component
	{
		public Action OnContainerChanged { get; set; }

		public abstract bool ContainsBallColor( Game.Utils.BallColorUtils.BallColor ballColor );

		public abstract object GetValueByBallColor( Game.Utils.BallColorUtils.BallColor ballColor );
	}

	public class GenericValueByBallColorContainer<TValue> : ValueByBallColorContainer
	{
		[Expose, ShowInEditor, InspectorOrder( 1 )]
		public List<ValueByBallColorPair<TValue>> Dictionary { get => dictionary; set { dictionary = value; OnContainerChanged?.Invoke(); } }

		private List<ValueByBallColorPair<TValue>> dictionary;

		/// <summary>
		/// False when no list is set.
		/// </summary>
		public override bool ContainsBallColor( Game.Utils.BallColorUtils.BallColor ballColor ) => Dictionary != null && Dictionary.Any( valueByBallColorPair => valueByBallColorPair.BallColor == ballColor );

		/// <summary>
		/// Takes the first matching pair, so later duplicates are ignored. First throws on a null
		/// list or an absent color, so check ContainsBallColor beforehand.
		/// </summary>
		public override object GetValueByBallColor( Game.Utils.BallColorUtils.BallColor ballColor ) => Dictionary.First( valueByBallColorPair => valueByBallColorPair.BallColor == ballColor ).Value;
	}

	[Component( "Scripts/LevelMechanics/ColorMixer/Vector2ByBallColorContainer" )]
	public class Vector2ByBallColorContainer : GenericValueByBallColorContainer<Vector2>
	{
	}
}
