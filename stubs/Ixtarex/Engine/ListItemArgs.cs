// Stand-in for the Ixtarex engine's scene list event arguments (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public class ComponentListItemArgs : EventArgs
	{
		public Component Component { get; set; }
		public GameObject GameObject { get; set; }
		public int Index { get; set; }
	}

	public class GameObjectListItemArgs : EventArgs
	{
		public GameObject GameObject { get; set; }
		public GameObject Parent { get; set; }
		public int Index { get; set; }
	}

	public struct IndexedGameObjectListItemArgs
	{
		public GameObject Item { get; set; }
		public int Index { get; set; }
	}

	public delegate void IndexedGameObjectListItemDelegate(IndexedGameObjectListItemArgs args);
	public delegate void ComponentItemDelegate(ComponentListItemArgs args);
	public delegate void ChildItemDelegate(GameObjectListItemArgs args);
}
