// Stand-in for the Ixtarex engine's GameObjectPool (native engine library absent).
using System;
using System.Threading.Tasks;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class GameObjectPool
	{
		public class PoolInstancingOptions
		{
			public bool SuspendCreate { get; set; }
		}

		private readonly World world;

		public GameObjectPool(World world, TObject template)
		{
			this.world = world;
			Template = template;
		}

		public TObject Template { get; }
		public bool Mandatory { get; set; }
		public int MinSize { get; set; }

		public Task SetMinSizeAsync(int size)
		{
			MinSize = size;
			return Task.CompletedTask;
		}

		public void Clean() { }

		public GameObject Spawn(Vector3 position, Quaternion? rotation, PoolInstancingOptions options)
		{
			var createOptions = CreateOptions.ForceUnpooled | (options != null && options.SuspendCreate ? CreateOptions.SuspendCreate : CreateOptions.None);
			return GameObject.Create(world, Template, default(IntPtr), null, null, position, rotation, createOptions);
		}

		public static void Unspawn(GameObject gameObject)
		{
			gameObject.SetFlag(GameObject.FlagsType.Pooled, false);
			gameObject.Destroy();
		}
	}
}
