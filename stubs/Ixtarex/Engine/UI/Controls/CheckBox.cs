// Stand-in for the Ixtarex engine's CheckBox control (native engine library absent).
namespace Ixtarex.Engine.UI.Controls
{
	public class CheckBox : Button
	{
		private bool isChecked;

		public event System.EventHandler CheckedChanged;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				bool old = isChecked;
				isChecked = value;
				TriggerChange(old, value);
				if (old != value) CheckedChanged?.Invoke(this, System.EventArgs.Empty);
			}
		}

		protected override void OnTap(object sender, Flash.Display.TouchEventArgs touchEvent)
		{
			Checked = !Checked;
		}
	}
}
