/*
 * Wraps a pending Firebase dynamic link and reads parameters from its query string. Callers use it
 * to tell gift links (templateId or matcher) from redirect links, and to keep a Handled flag with
 * the link.
 */
using System;
using System.Web;
using Ixtarex.Firebase.DynamicLinks;

namespace Game.Firebase
{
    public class DynamicLinkHolder
    {
        public const string kGift = "templateId";
        public const string kMatcher = "matcher";
        
        public const string kRedirect = "redirect";
        public const string kEventRedirectParam = "event_";
        public const string kOfferRedirectParam = "offer_";
        
        public PendingDynamicLinkData Data { get; set; }
        public bool Handled { get; set; } = false;

        public DynamicLinkHolder(PendingDynamicLinkData data)
        {
            Data = data;
        }
        
        public bool IsGift()
        {
            return !string.IsNullOrEmpty(Get(kGift)) || !string.IsNullOrEmpty(Get(kMatcher));
        }

        public bool IsRedirect()
        {
            return !string.IsNullOrEmpty(Get(kRedirect));
        }
        
        public string Get(string key)
        {
            // The query string is parsed again on every call, from the first '?'. The result is
            // null when the link has no '?' or the key is absent.
            int startIndex = Data.link.IndexOf('?');
            if (startIndex >= 0)
            {
                System.Collections.Specialized.NameValueCollection values = HttpUtility.ParseQueryString(Data.link.Substring(startIndex));
                return values.Get(key);
            }
            return null;
        }
    }
}
