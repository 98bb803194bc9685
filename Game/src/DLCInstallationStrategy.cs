/*
 * Drives each asset through the installer's callbacks. An asset that is ready for download is
 * downloaded at once, and a downloaded asset is post-processed at once, with no conditions
 * checked. Errors in either phase follow the same policy: an unrecoverable error fails the asset,
 * a recoverable error on a mandatory asset is always retried, and a recoverable error on a
 * non-mandatory asset is retried until its per-name counter reaches kmaxNumberOfRetries. Download
 * and post-process retries share one counter per asset name, so retries spent downloading reduce
 * those left for post-processing.
 */
using Manhattan;
using System;
using System.Collections.Generic;

namespace Game
{
    public class DLCInstallationStrategy : DefaultInstallationStrategy
    {
        /// <summary>
        /// Retry cap for non-mandatory assets; mandatory assets ignore it.
        /// </summary>
        public const short kmaxNumberOfRetries = 10;

        /// <summary>
        /// Retry counts keyed by asset name, where an absent name counts as zero; the error
        /// handlers only ever increment these counts.
        /// </summary>
        private Dictionary<string, uint> mRetryCountMap = new Dictionary<string, uint>();
        private DlcManager mDLCManager = null;

        public DLCInstallationStrategy(DlcManager i_dlcManager) : base()
        {
            mDLCManager = i_dlcManager;
        }

        //Called when the asset is ready to be downloaded
        public override void OnReadyForDownload(AssetReadyForDownloadContext i_context)
        {
            // Starts the download as soon as the asset is ready; nothing here delays or filters
            // assets.
            i_context.Download();
        }

        //Called when the asset has started downloading
        public override void OnDownloadStarted(AssetDownloadStartedContext i_context)
        {
        }

        public override void OnReadyForPostProcess(AssetReadyForPostProcessContext i_context)
        {
            // Post-processing is likewise started immediately for every asset that reaches this
            // point.
            i_context.PostProcess();
        }

        //Called when Asset download has failed for some reason.
        public override void OnDownloadError(AssetDownloadErrorContext i_context)
        {
            string nameAsset = i_context.Asset.Name;

            // Only recoverable errors may be retried; any other error fails the asset at once
            // without touching its retry count.
            if (i_context.IsErrorRecoverable())
            {
                // Mandatory assets are retried on every recoverable error with no cap; the count
                // is raised only so the log can show the attempt number.
                if (i_context.Asset.IsMandatory)
                {
                    IncrementRetryCount(nameAsset);
                    Console.WriteLine("Error downloading mandatory asset {0} with error {1} Desc: ('{2}'). Error is recoverable, retrying attempt {3}...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, GetRetryCount(nameAsset));
                    i_context.Retry();
                }
                else
                {
                    // The count is checked before it is incremented. With the cap at 10, errors
                    // that see counts 0 through 9 are retried (raising the count to 1..10), and
                    // the eleventh error sees 10 and fails the asset, so there are at most 10
                    // retries.
                    if (GetRetryCount(nameAsset) < kmaxNumberOfRetries)
                    {
                        IncrementRetryCount(nameAsset);
                        Console.WriteLine("Error downloading asset {0} with error {1} Desc: ('{2}'). Error is recoverable, retrying attempt {3}...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, GetRetryCount(nameAsset));
                        i_context.Retry();
                    }
                    else
                    {
                        Console.WriteLine("Error downloading non-mandatory asset {0} with error {1} Desc: ('{2}'). Maximum retry attempt exceeded after {3} retries.", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, kmaxNumberOfRetries);
                        i_context.Fail();
                    }
                }
            }
            else
            {
                i_context.Fail();
                Console.WriteLine("Error downloading asset {0} with unrecoverable error {1} Desc: ('{2}')...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description);
            }
        }

        //Called when download eventually fails during the post-processing phase.
        public override void OnPostProcessError(AssetPostProcessErrorContext i_context)
        {
            string nameAsset = i_context.Asset.Name;

            // Same policy as OnDownloadError, reading and raising the same per-name counter.
            if (i_context.IsErrorRecoverable())
            {
                if (i_context.Asset.IsMandatory)
                {
                    IncrementRetryCount(nameAsset);
                    Console.WriteLine("Error post processing mandatory asset {0} with error {1} Desc: ('{2}'). Error is recoverable, retrying attempt {3}...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, GetRetryCount(nameAsset));
                    i_context.Retry();
                }
                else
                {
                    if (GetRetryCount(nameAsset) < kmaxNumberOfRetries)
                    {
                        IncrementRetryCount(nameAsset);
                        // Retry is requested before logging, so the logged attempt number is the
                        // already incremented count.
                        i_context.Retry();
                        Console.WriteLine("Error post processing asset {0} with error {1} Desc: ('{2}'). Error is recoverable, retrying attempt {3}...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, GetRetryCount(nameAsset));
                    }
                    else
                    {
                        Console.WriteLine("Error post processing non-mandatory asset {0} with error {1} Desc: ('{2}'). Maximum retry attempt exceeded after {3} retries.", nameAsset, (int)i_context.Result.Code, i_context.Result.Description, kmaxNumberOfRetries);
                        i_context.Fail();
                    }
                }
            }
            else
            {
                i_context.Fail();
                Console.WriteLine("Error post processing asset {0} with unrecoverable error {1} Desc: ('{2}')...", nameAsset, (int)i_context.Result.Code, i_context.Result.Description);
            }
        }

        //Called when the asset has successfully been installed
        public override void OnInstalled(AssetInstalledContext i_context)
        {
        }

        //Retry counter helpers
        private uint GetRetryCount(string assetName)
        {
            // A missing name yields 0 instead of throwing, so a first error is treated as having
            // no prior retries.
            if (mRetryCountMap.ContainsKey(assetName))
                return mRetryCountMap[assetName];
            else
                return 0;
        }

        /// <summary>
        /// The first increment for a name stores 1.
        /// </summary>
        private void IncrementRetryCount(string assetName)
        {
            if (mRetryCountMap.ContainsKey(assetName))
                mRetryCountMap[assetName]++;
            else
                mRetryCountMap.Add(assetName, 1);
        }

        private void ResetRetryCount(string assetName)
        {
            if (mRetryCountMap.ContainsKey(assetName))
                mRetryCountMap[assetName] = 0;
            else
                mRetryCountMap.Add(assetName, 0);
        }

    }

}
