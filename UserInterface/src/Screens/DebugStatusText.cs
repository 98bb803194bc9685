/*
 * Toggles a single-line white debug text field on the debug layer, found by name, and refreshes it
 * every ticker tick through a caller-supplied callback.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;


namespace UserInterface.Screens
{
	internal class DebugStatusText
	{
		public bool Value {
			get {
				return value;
			}

			set {
				// Assigning the current value does nothing; true creates the field and subscribes
				// Update, false removes and disposes an existing field and unsubscribes.
				if (value != this.value) {
					this.value = value;
					Textfield textField;
					textField = Layers.DebugLayer.GetChildByName(textFieldName) as Textfield;
					if (textField != null) {
						if (!value) {
							textField.Parent.RemoveChild(textField);
							textField.Dispose();
							textField = null;
							Ticker.Instance.Tick -= Update;
						}
					} else if (value) {
						textField = new Textfield();
						textField.MouseEnabled = false;
						TextFormat format = textField.TextFormat;
						format.Color32 = Ixtarex.Engine.Color32.White;
						format.FontSize = 40;
						textField.TextFormat = format;
						textField.Multiline = false;
						textField.AntiSpillType = AntiSpillType.Truncation;
						textField.Name = textFieldName;
						textField.Text = " ";
						// Places the field near the viewport bottom, e.g. a viewport 1080 high, a
						// field 50 high and font size 40 give Y = 1080 - 25 - 40 = 1015.
						textField.Y = Layers.DebugLayer.Stage.LocalViewportSize.Y - (textField.Height * 0.5f) - textField.FontSize;
						Layers.DebugLayer.AddChild(textField);
						Ticker.Instance.Tick += Update;
					}
				}
			}
		}
        private bool value = false;

        private string textFieldName;
        private Action<Textfield> updateTextField = null;
        
		public DebugStatusText(string textFieldName, Action<Textfield> updateTextField)
		{
			this.textFieldName = textFieldName;
			this.updateTextField = updateTextField;
		}
		
		private void Update(object sender, EventArgs e)
		{
			Textfield textField;
			textField = Layers.DebugLayer.GetChildByName (textFieldName) as Textfield;
			if (textField != null) {
				if (updateTextField != null)
					updateTextField (textField);
			} else if (Value) {
				Value = false;
				Value = true;
			}
		}
	}

}
