/*
 * Component over OnlineOnlySaveData, serialized as "online_only", with no behaviour of its own.
 */
using Game.Components;
using Game.SaveData;
using Ixtarex.Engine;

namespace Game.Online
{
	[Component("Online/Online only", false)]
	public class OnlineOnlyComponent : PermanentComponent<OnlineOnlySaveData>
	{
		public override string SerializedName { get { return "online_only"; } }
	}
}
