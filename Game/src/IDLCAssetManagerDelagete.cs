/*
 * Callbacks from DLC asset management: initialization success or failure, and whether a Toc update
 * is available, up to date or failed.
 */
using Manhattan;

namespace Game
{
    public interface IDLCAssetManagerDelagete
    {
        void OnInitializationOk();
        void OnInitializationFailed(Result result);
        void OnTocUpdateAvailable(UpdateContext updateContext);
        void OnTocIsUpToDate(SwitchedToUpdateContext updateContext);
        void OnTocUpdateFailed(Result result);
    }
}
