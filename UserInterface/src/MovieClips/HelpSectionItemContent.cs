/*
 * Holds the line, arrow, title and description that HelpSectionItem positions, masks and animates;
 * it has no logic of its own.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
    public class HelpSectionItemContent : Control // HelpSectionItemContent
    {
        public MovieClip line;
        public MovieClip iconArrow;
        public Textfield textTitle;
        public Textfield textDesc;
    }
}
