using Manhattan;

namespace Game
{
    /// <summary>
    /// Forwards Manhattan asset manager callbacks to the delegate given at construction; the
    /// delegate must not be null, as every callback dereferences it.
    /// </summary>
    public class DLCAssetManagerStrategy : DefaultAssetManagerStrategy
    {
        private IDLCAssetManagerDelagete assetManagerDelagete = null;

        public DLCAssetManagerStrategy(IDLCAssetManagerDelagete assetManagerDelagete)
        {
            this.assetManagerDelagete = assetManagerDelagete;
        }

        //Called on Successful Manager Initialization
        public override void OnInitializationOk(InitializedContext i_context)
        {
            assetManagerDelagete.OnInitializationOk();
        }

        //Called on Failed Manager Initialization
        public override void OnInitializationError(InitializationErrorContext i_context)
        {
            assetManagerDelagete.OnInitializationFailed(i_context.Result);
        }

        //Called when Update check against the Remote TOC file is successful
        public override void OnUpdateCheckOk(UpdateContext updateContext)
        {
            // Only a real update is reported as available; otherwise the delegate is told the TOC
            // is current, with a null context.
            if (updateContext.IsUpdate())
            {
                assetManagerDelagete.OnTocUpdateAvailable(updateContext);

            }
            else
            {
                assetManagerDelagete.OnTocIsUpToDate(null);
            }
        }

        //Called when Update check against the Remote TOC is failed
        public override void OnUpdateCheckError(UpdateErrorContext i_context)
        {
            assetManagerDelagete.OnTocUpdateFailed(i_context.Result);

        }

        //Called when SwitchToUpdate() operation is successful
        public override void OnSwitchedToUpdateOk(SwitchedToUpdateContext i_context)
        {
            // A successful switch is reported through the same up-to-date callback as a no-update
            // check, but here the context is passed.
            assetManagerDelagete.OnTocIsUpToDate(i_context);
        }

        //Called when SwitchToUpdate() operation is failed
        public override void OnSwitchedToUpdateError(SwitchedToUpdateErrorContext i_context)
        {
            assetManagerDelagete.OnTocUpdateFailed(i_context.Result);
        }

    }
}
