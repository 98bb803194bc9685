/*
 * Exposes the object that receives the back key and a release callback.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface
{
    public interface IBackKeyHandler
    {
        InteractiveObject BackKeyHandler { get; }

        void BackKeyReleased();
    }
}
