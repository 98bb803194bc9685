using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine.Math;
using Ixtarex.Aspects.Metadata;
using Ixtarex.Aspects.Sharing;
using System.ComponentModel;
using Ixtarex.SvgImporterFramework;

namespace Game.Components
{
	/// <summary>
	/// Put on a stage's object to set how many gifts that stage receives; a stage without it gets
	/// none.
	/// </summary>
	public class GiftAmountOnStage : Component
	{
		public int GiftAmountToPlace { get;set;}   
	}
}
