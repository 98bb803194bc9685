// Stand-in for the Ixtarex engine's Button control (native engine library absent).
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	public class Button : Control
	{
		private bool lastVisible = true;

		public Button()
		{
			if (GetChildByName("tf") == null)
				AddChild(new Ixtarex.Engine.UI.Flash.Text.Textfield { Name = "tf" });
			LabelSprite = GetChildByName("tf");
			TouchTap += (s, e) => OnTap(s, e);
			TouchBegin += (s, e) => OnPress(s, e);
			TouchEnd += (s, e) => OnRelease(s, e);
			TouchOver += (s, e) => OnOver(s, e);
			TouchOut += (s, e) => OnOut(s, e);
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			if (Visible != lastVisible)
			{
				lastVisible = Visible;
				VisibilityChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler VisibilityChanged;

		public string LabelID { get; set; }
		public DisplayObject LabelSprite { get; set; }
		public virtual string Label { get; set; }
		public string Text { get { return Label; } set { Label = value; } }

		protected virtual void OnTap(object sender, TouchEventArgs touchEvent) { }
		protected virtual void OnPress(object sender, TouchEventArgs touchEvent) { }
		protected virtual void OnRelease(object sender, TouchEventArgs touchEvent) { }
		protected virtual void OnOver(object sender, TouchEventArgs touchEvent) { }
		protected virtual void OnOut(object sender, TouchEventArgs touchEvent) { }

		protected static int gec(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int fzv(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int fvr(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int geg(FastTokenKey fastTokenKey, int level) { return -1; }
	}
}
