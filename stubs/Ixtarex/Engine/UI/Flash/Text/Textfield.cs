// Stand-in for the Ixtarex engine's Textfield (text is kept; glyph layout is estimated, not rendered).
using System;
using System.Text.RegularExpressions;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Text
{
	public class Textfield : InteractiveObject
	{
		private string text = "";
		private string htmlText = "";
		private TextFormat textFormat = new TextFormat { Color32 = Color32.White, FontSize = 20 };

		public event EventHandler TextChanged;

		public string Text
		{
			get { return text; }
			set { SetText(value ?? "", WebUtilityEncode(value ?? "")); }
		}

		public string HtmlText
		{
			get { return htmlText; }
			set { SetText(StripTags(value ?? ""), value ?? ""); }
		}

		private void SetText(string plain, string html)
		{
			if (plain == text && html == htmlText) return;
			text = MaxChars > 0 && plain.Length > MaxChars ? plain.Substring(0, MaxChars) : plain;
			htmlText = html;
			TextChanged?.Invoke(this, EventArgs.Empty);
		}

		private static string StripTags(string html)
		{
			var s = Regex.Replace(html, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, "<[^>]*>", "");
			return System.Net.WebUtility.HtmlDecode(s);
		}

		private static string WebUtilityEncode(string s) { return System.Net.WebUtility.HtmlEncode(s); }

		public TextFormat TextFormat { get { return textFormat; } set { textFormat = value; } }
		public float FontSize { get { return textFormat.FontSize; } set { textFormat.FontSize = value; } }
		public Color32 TextColor32 { get { return textFormat.Color32; } set { textFormat.Color32 = value; } }
		public TextFormatAlign Align { get { return textFormat.Align; } set { textFormat.Align = value; } }
		public TextFormatVAlign VAlign { get { return textFormat.VAlign; } set { textFormat.VAlign = value; } }
		public uint TextColor
		{
			get { var c = textFormat.Color32; return (uint)(c.R << 16 | c.G << 8 | c.B); }
			set { textFormat.Color32 = new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255); }
		}
		public AntiSpillType AntiSpillType { get; set; }
		public string Restrict { get; set; }
		public NativeTextfield.SoftKeyboardType KeyboardType { get; set; }
		public TextfieldType TextfieldType { get; set; }
		public bool Multiline { get; set; }
		public bool WordWrap { get; set; }
		public int MaxChars { get; set; }
		public int Length { get { return text.Length; } }
		public int NumLines { get { return text.Split('\n').Length; } }

		public float TextWidth
		{
			get
			{
				int longest = 0;
				foreach (var line in text.Split('\n')) longest = System.Math.Max(longest, line.Length);
				return longest * FontSize * 0.5f;
			}
		}

		public float TextHeight { get { return text.Length == 0 ? 0 : NumLines * FontSize * 1.2f; } }

		public void FormatText() { }

		public void CenterPivot()
		{
			var b = LocalBounds;
			if (b.IsValid) Pivot = b.Center;
		}

		public override Rectangle UpdateLocalBounds()
		{
			var r = base.UpdateLocalBounds();
			return r.IsValid ? r : new Rectangle(0, 0, TextWidth, TextHeight);
		}
	}
}
