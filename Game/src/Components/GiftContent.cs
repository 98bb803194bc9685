using Ixtarex.Engine;

namespace Game.Components
{
	/// <summary>
	/// Gift content info for a container. 
	/// </summary>
	public class GiftContent : Component
	{
		/// <summary>
		/// True if the container may hold a gift.
		/// </summary>
		public bool MayContainGift { get; set;}
	}
}
