/*
 * Extension methods that ask DlcManager.Instance which listed DLCs, counting their dependencies,
 * are still missing, and report ready when none are.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.SocialEvents
{
    public static class DownloadableContent
    {
        public static IEnumerable<string> AllDlcs(this IDownloadableContent dlc)
        {
            return dlc.MandatoryDlcs.Concat(dlc.AdditionalDlcs);
        }

        public static bool IsContentReady(this IDownloadableContent dlc)
        {
            return DlcManager.Instance.GetMissingDlcWithDependencies(dlc.AllDlcs().ToArray()).None();
        }

        public static bool IsOfferReady(this IDownloadableContent dlc)
        {
            // Checks only MandatoryDlcs, so an offer can be ready while IsContentReady, which also
            // needs AdditionalDlcs, is false.
            return DlcManager.Instance.GetMissingDlcWithDependencies(dlc.MandatoryDlcs.ToArray()).None();
        }
    }
}
