// Stand-in for the Ixtarex engine's ContainerControl: a control whose children follow its layout (native engine library absent).
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class ContainerControl : Control
	{
		private ILayout layout;

		public ILayout Layout
		{
			get { return layout; }
			set
			{
				layout = value;
				if (layout != null) layout.Container = this;
				UpdateLayout();
			}
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();
			layout?.UpdateLayout();
		}
	}
}
