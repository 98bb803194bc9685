/*
 * Sets up a stopped album photo clip that, when refreshed, fills one of two render clips depending
 * on its State string. Photo art goes into renderPhoto when State is "unlocked", and building
 * template art goes into renderBuilding when State is "progress".
 */
using Ixtarex.Engine.UI.Flash.Display;
using Task = System.Threading.Tasks.Task;
using UserInterface.Utils;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
    public class AlbumPhoto : MovieClip
    {
        public const string k_strUnlocked = "unlocked";
        public const string k_strProgress = "progress";
        public const string k_strLocked = "locked";

        public MovieClip bg;
        public MovieClip renderPhoto;
        public MovieClip renderBuilding;
        public MovieClip plaster;
        public Components.UIButton btnStory;
        public Components.UIButton btnCustomize;

        /// <summary>
        /// Refresh compares this string only against the unlocked and progress constants. Any other
        /// value, including "locked", makes Refresh do nothing.
        /// </summary>
        public string State { get; set; }
        public string ContentPath { get; set; }

        public AlbumPhoto()
        {
            // Keeps the clip's timeline from playing on its own.
            Stop();
        }

        public void Refresh()
        {
            if (State == k_strUnlocked)
            {
                // A new load starts only when RefreshRender returns false. The load is
                // fire-and-forget, so Refresh returns before the content arrives.
                if (!renderPhoto.RefreshRender())
                    FlashTools.LoadPhotoAsync(ContentPath, renderPhoto).FireAndForget();
            }
            else if (State == k_strProgress)
            {
                if (!renderBuilding.RefreshRender())
                    FlashTools.LoadTemplateAsync(renderBuilding, ContentPath, 4f, false, 150f, 0f).FireAndForget();
            }
        }
    }
}
