/*
 * Names of mandatory and of additional downloadable content, as two sequences.
 */
using System.Collections.Generic;

namespace Game.SocialEvents
{
    public interface IDownloadableContent
    {
        IEnumerable<string> MandatoryDlcs { get; }
        IEnumerable<string> AdditionalDlcs { get; }
    }
}
