/*
 * Holds how many gifts to place on one stage.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using System.ComponentModel;

namespace Game.Components
{
	public class GiftAmountOnStage : Component
	{
		/// <summary>
		/// If this is zero or the component is missing, the stage's containers are left unchanged.
		/// </summary>
		public int GiftAmountToPlace { get;set;}   
	}
}
