/*
 * Button type that adds no members; all its behavior comes from UIButton.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class IngameHUDSkillChargeActivateButton : UIButton
	{}
}
