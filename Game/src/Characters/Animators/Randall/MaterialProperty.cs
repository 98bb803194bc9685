/*
 * Typed handle to one named material property: every read and write goes straight to the material,
 * and reads are cast to T.
 */
using Ixtarex.Engine;

namespace Game.Characters.Animators.Randall
{
	public class MaterialProperty<T>
	{
		private readonly MaterialComponent materialComponent;
		private readonly string name;

		public T Value
		{
			get => (T) materialComponent.GetPropertyValue(name);
			set => materialComponent.SetPropertyValue(name, value);
		}

		public MaterialProperty(MaterialComponent materialComponent, string name)
		{
			this.materialComponent = materialComponent;
			this.name = name;
		}
	}
}
