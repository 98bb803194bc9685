// Stand-in for the Ixtarex engine's text enums (native engine library absent); spellings used by callers share values.
namespace Ixtarex.Engine.UI.Flash.Text
{
	public enum TextFormatAlign { Left, Center, Right, Justify, LEFT = Left, CENTER = Center, RIGHT = Right }

	public enum TextFormatVAlign { Top, Middle, Bottom, TOP = Top, VALIGN_TOP = Top, MIDDLE = Middle, CENTER = Middle, Center = Middle, BOTTOM = Bottom }

	public enum TextfieldType { DYNAMIC, INPUT, Dynamic = DYNAMIC, Input = INPUT }

	public enum AntiSpillType
	{
		None, NoAntiSpill = None,
		Scale, SCALE = Scale, ANTI_SPILL_SCALE = Scale, SCALE_X_AND_TR_TO_FIT = Scale, Shrink = Scale, ShrinkToFit = Scale, SHRINK_FONT_SIZE = Scale, Fit = Scale, ADD_DOTS_AND_RESIZE = Scale,
		Truncation, TRAILING = Truncation, CutText = Truncation, CROP = Truncation, TRIM = Truncation, Ellipsis = Truncation,
		MultiLine, MULTI_LINE = MultiLine, MULTILINE = MultiLine, TEXT_WRAP = MultiLine, WORD = MultiLine, BREAK_WORD = MultiLine,
		Height, HeightFit = Height, FIT_HEIGHT_LINE_SPACING = Height, V = Height, VERTICAL_BOTTOM_CENTER = Height, FitOnYCentered = Height, CheckReferenceHeight = Height, Top = Height, Middle = Height,
		Horizontal, H = Horizontal, HORIZONTAL = Horizontal, X = Horizontal, Left = Horizontal, Center = Horizontal, Align = Horizontal, LEFTAFTERSPACE = Horizontal, AtFullWidth = Horizontal,
		All, ALL = All, ANTI_SPILL_ALL = All, BOTH = All, BALANCED = All, Auto = All, ON = All, True = All, HIGH = All, GENERIC = All, SIMPLE = All, Defensive = All, Hard = All, Spill = All,
		Resize = All, ResizeWhenCollideWithOther = All, UseViewport = All, USE_AntiSpillSolution = All, Manual_2 = All, ListItem = All, EMBEDDED_TEXT = All, Facial = All,
		OpenTag = All, CloseAllTags = All, HTML_CHARS_DISJOINT = All, Shadow = All, Red = All, Yellow = All, PremultipliedAlpha = All
	}

	public struct TextFormat
	{
		public Color32 Color32;
		public float FontSize;
		public string Font;
		public TextFormatAlign Align;
		public TextFormatVAlign VAlign;
		public TextFormatVAlign Valign { get { return VAlign; } set { VAlign = value; } }
	}

	public static class NativeTextfield
	{
		public enum SoftKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, DecimalPad }
	}
}
