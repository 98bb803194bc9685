/*
 * Shows one character slot in the album. characterId picks the character, and Refresh either lets
 * render refresh itself or starts loading that character into render without waiting. The
 * constructor stops playback when the timeline reaches the "selected" frame.
 */
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Components;
using UserInterface.MovieClips;

using Game;
using Game.DataTables;
using UserInterface.Utils;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
    public partial class AlbumScreenCollectionPageItem : Control, IFastAccess
    {
        [ExportVarToFla]
        public string characterId;

        #region Export Vars

        [ExportVarToFla]
        public MovieClip render;
        [ExportVarToFla]
        public MovieClip placeholder;
        [ExportVarToFla]
        public MovieClip chain;
        [ExportVarToFla]
        public MovieClip iconSkill;
        [ExportVarToFla]
        public MovieClip iconPhoto;

        [ExportVarToFla]
        public UIProgressBar progressBar;
        [ExportVarToFla]
        public Textfield textProgress;
        [ExportVarToFla]
        public Textfield textUnlockLevel;

        #endregion


        public AlbumScreenCollectionPageItem() : base()
        {
            base.AddFrameScript("selected", new FrameScript(MovieClip.StopScript));
        }

        public void Refresh()
        {
            if (render.RefreshRender())
            {
                // No need to refresh., prevent from doing anything.
                return;
            }

            // Characters is searched by Key. With no match, FirstOrDefault returns the default
            // pair, and its Value is passed on unchanged.
            var character = Root.GetGlobalComponent<CharacterDataTable>().Characters.FirstOrDefault(c => c.Key == characterId).Value;
            // The load runs as a fire-and-forget task, so Refresh returns before the character is
            // in render.
            MoreAsync.FireAndForgetTask(FlashTools.LoadCharacterAsync(render, character, false));
        }
    }
}
