// Stand-in for the Ixtarex engine's CheckBox control (native engine library absent).
namespace Ixtarex.Engine.UI.Controls
{
	public class CheckBox : Button
	{
		private bool isChecked;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				bool old = isChecked;
				isChecked = value;
				TriggerChange(old, value);
			}
		}

		protected override void OnTap(object sender, Flash.Display.TouchEventArgs touchEvent)
		{
			Checked = !Checked;
		}
	}
}
