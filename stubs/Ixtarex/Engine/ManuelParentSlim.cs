// Stand-in for the Ixtarex engine's ManuelParentSlim reset event (native engine library absent).
using System.Threading;

namespace Ixtarex.Engine
{
	public class ManuelParentSlim : ManualResetEventSlim
	{
		public ManuelParentSlim() { }

		public ManuelParentSlim(bool initialState) : base(initialState) { }
	}
}
