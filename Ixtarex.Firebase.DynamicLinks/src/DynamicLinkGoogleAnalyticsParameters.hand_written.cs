/*
 * Holds optional analytics campaign fields as strings; null means the field is unset.
 */
namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkGoogleAnalyticsParameters : IDynamicLinkParameters
    {
        public string Campaign { get; set; }

        public string Content { get; set; }

        public string Medium { get; set; }

        public string Source { get; set; }

        public string Term { get; set; }
    }
}
