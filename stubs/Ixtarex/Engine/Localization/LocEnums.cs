// Stand-in for the Ixtarex engine's localization enums (engine library absent).
namespace Ixtarex.Engine
{
	public enum SetLanguageResult { Success, SameLanguage, Failed }
	public enum TimeFormat { Default, Round }
	public enum LocDirection { LeftToRight, RightToLeft }
	public enum LocAlignment { Left, Center, Right, Justify }
}
