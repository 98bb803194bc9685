// Stand-in for the Ixtarex engine's UI value provider interface.
namespace Ixtarex.Engine.UI.Animation
{
	public interface IValueProvider<T>
	{
		T Value { get; set; }
		void SetInitValue(T value);
	}
}
