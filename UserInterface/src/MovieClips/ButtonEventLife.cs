/*
 * Maps a life count onto the button's frames. -1, which is also the default, shows the locked
 * frame and -2 shows the infinite frame. Any other value, even another negative such as -5, shows
 * the unlocked frame with the number as its label.
 */
using Game;
using Game.SocialEvents;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public partial class ButtonEventLife : UITextField
    {
        public void SetLife(int life=-1)
        {
            if(life==-1)
            {
                this.GotoAndStop("locked");
            }
            else if(life==-2)
            {
                this.GotoAndStop("infinite");
            }
            else
            {
                this.GotoAndStop("unlocked");
                this.Label = life.ToString();
            }
        }
    }
}
