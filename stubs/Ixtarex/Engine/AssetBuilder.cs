// Stand-in for the Ixtarex engine's AssetBuilder system (native engine library absent).
namespace Ixtarex.Engine
{
	public class AssetBuilder : ISystem
	{
		void ISystem.OnCreate() { }
		void ISystem.OnUpdate(double dt) { }
		void ISystem.OnDestroy() { }
	}
}
