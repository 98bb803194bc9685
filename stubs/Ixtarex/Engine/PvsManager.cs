// Stand-in for the Ixtarex engine's potentially-visible-set manager (native engine library absent).
namespace Ixtarex.Engine
{
	public class PvsManager
	{
		public enum VisibleSetObjectType
		{
			Static,
			Dynamic,
		}

		public class ObjectInfo
		{
			public GameObject GameObject { get; set; }
			public Vector3 Position { get; set; }
			public VisibleSetObjectType Type { get; set; }
		}
	}
}
