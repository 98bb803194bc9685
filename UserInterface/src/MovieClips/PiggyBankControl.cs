/*
 * IAPControl subclass that passes its store item straight to the base constructor.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class PiggyBankControl : IAPControl
	{
		#region Constructor
		public PiggyBankControl(IapStoreItem item) : base(item){}
		#endregion

		#region Public Methods
		/// <summary>
		/// The empty body means enable and disable requests change nothing on this control.
		/// </summary>
		public override void SetEnable(bool enable){}
		#endregion
	}
}
