// Stand-in for the missing half of the Ixtarex engine's partial GameObject (native engine library absent).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class GameObject
	{
		public static GameObject CreateFromFile(World world, string path, GameObject parent = null, string name = null, Vector3? position = null,
			Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			if (string.IsNullOrEmpty(path))
			{
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"File \"{path}\" not found, no object created.", "Engine");
				return null;
			}
			var template = TObject.FromFile(path);
			if (template == null)
			{
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"File \"{path}\" could not be read, no object created.", "Engine");
				return null;
			}
			return Create(world, template, default(IntPtr), parent, name, position, rotation, options);
		}

		public static GameObject CreateFromStream(World world, Stream stream, string sourceName, GameObject parent = null, string name = null, Vector3? position = null,
			Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			return CreateFromStreamAsync(world, stream, sourceName, parent, name, position, rotation, options).GetAwaiter().GetResult();
		}

		public GameObject AddGameObject(TObject template = null, string name = null, Vector3? position = null, Quaternion? rotation = null,
			CreateOptions options = CreateOptions.None, IProgress<float> progress = null)
		{
			return Create(World, template, default(IntPtr), this, name, position, rotation, options, progress);
		}

		// A placeholder for missing art has the named children and the components that lookups on it ask for.
		private bool IsPlaceholder
		{
			get
			{
				for (int i = 0; i < components.Count; ++i)
					if (components[i] is PlaceholderMeshComponent)
						return true;
				return false;
			}
		}

		// A child made on lookup has none of its own name, so a walk that looks the name up at each level ends.
		private GameObject PlaceholderChild(string name)
		{
			if (!IsPlaceholder || Name == name)
				return null;
			var child = AddGameObject(null, name);
			child.AddComponent<PlaceholderMeshComponent>();
			return child;
		}

		// The missing art's animators are blank ones: the engine's (made on a native node, here on none) and the components
		// listed under the engine's Animation menu that drive them.
		private object PlaceholderComponent(Type type)
		{
			if (type.IsAbstract || !IsPlaceholder || !typeof(BaseAnimatorComponent).IsAssignableFrom(type)
				&& !(typeof(Component).IsAssignableFrom(type) && type.GetCustomAttribute<ComponentAttribute>(false)?.MenuPath?.StartsWith("Animation") == true))
				return null;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			if (type.GetConstructor(flags, null, Type.EmptyTypes, null) != null)
				return AddComponent(type);
			return type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null) != null ? AddComponent(type, IntPtr.Zero) : null;
		}

		public TObject CreateOverrideTemplate(TemplateContext context = null) => TemplatableExtensions.CreateOverrideTemplate(this, context);

		public GameObject Clone()
		{
			return Create(World, TObject.FromObject(this), default(IntPtr), Parent, Name, null, null, CreateOptions.RenameDuplicate);
		}

		class ObservableComponentList : ObservableComponentCollection, IList<Component>
		{
			private readonly List<Component> list = new List<Component>();

			public ObservableComponentList() { }

			public ObservableComponentList(IComponentCollectionObserver observer) : base(observer) { }

			public Component this[int index]
			{
				get => list[index];
				set => list[index] = value;
			}

			public int Count => list.Count;

			bool ICollection<Component>.IsReadOnly => false;

			public void Add(Component item) => Insert(list.Count, item);

			public void Insert(int index, Component item)
			{
				OnBeforeItemAdded(item, index);
				list.Insert(index, item);
				OnItemAdded(item, index);
			}

			public bool Remove(Component item)
			{
				var index = list.IndexOf(item);
				if (index < 0)
					return false;
				RemoveAt(index);
				return true;
			}

			public void RemoveAt(int index)
			{
				var item = list[index];
				OnBeforeItemRemoved(item, index);
				list.RemoveAt(index);
				OnItemRemoved(item, index);
			}

			public void Clear()
			{
				for (int i = list.Count - 1; i >= 0; i--)
					RemoveAt(i);
			}

			public int IndexOf(Component item) => list.IndexOf(item);

			public bool Contains(Component item) => list.Contains(item);

			public void CopyTo(Component[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

			public List<Component>.Enumerator GetEnumerator() => list.GetEnumerator();

			IEnumerator<Component> IEnumerable<Component>.GetEnumerator() => list.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
		}
	}
}
