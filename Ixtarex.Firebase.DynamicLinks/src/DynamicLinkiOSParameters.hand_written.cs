/*
 * Holds optional iOS link values. Unlike the Android type, MinimumVersion is a string here, and
 * two of the fields target iPad.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiOSParameters : IDynamicLinkParameters
    {
        public string AppStoreId { get; set; }

        public string CustomScheme { get; set; }

        public Uri FallbackUrl { get; set; }

        public string IPadBundleId { get; set; }

        public Uri IPadFallbackUrl { get; set; }

        public string MinimumVersion { get; set; }
    }
}
