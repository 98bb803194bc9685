using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MainMenuCommands
{
	public partial class TriggerMapPointcutCommand
	{
		/// <summary>
		/// Only a screen brought on top (pushed or switched to) can arm the report.
		/// </summary>
		private bool IsAllowanceResetByAction(StackAction action) => action == StackAction.Push || action == StackAction.Switch;
	}
}
