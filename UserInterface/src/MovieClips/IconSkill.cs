/*
 * Skill icon control that stops its timeline as soon as it is constructed.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class IconSkill : Control
	{
        public IconSkill()
        {
            Stop();
        }
    }
}
