// Stand-in for the Ixtarex engine's TemplateSystem (native engine library absent).
namespace Ixtarex.Engine
{
	public class TemplateSystem : ISystem
	{
		public Ixtarex.Util.ThreadPool ThreadPool { get; private set; }

		public void SetThreadPool(Ixtarex.Util.ThreadPool threadPool) => ThreadPool = threadPool;

		void ISystem.OnCreate() { }
		void ISystem.OnUpdate(double dt) { }
		void ISystem.OnDestroy() { }
	}
}
