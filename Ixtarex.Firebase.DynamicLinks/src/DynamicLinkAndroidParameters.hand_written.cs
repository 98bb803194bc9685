/*
 * Holds Android options as plain values: a fallback URL and a minimum version, both optional.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkAndroidParameters : IDynamicLinkParameters
    {
        public Uri FallbackUrl { get; set; }

        public int? MinimumVersion { get; set; }
    }
}
