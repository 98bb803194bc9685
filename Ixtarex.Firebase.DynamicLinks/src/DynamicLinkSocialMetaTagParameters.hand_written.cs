/*
 * Holds the preview texts and image URL for social meta tags, each optional.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkSocialMetaTagParameters : IDynamicLinkParameters
    {
        public string Description { get; set; }

        public Uri ImageUrl { get; set; }

        public string Title { get; set; }
    }
}
