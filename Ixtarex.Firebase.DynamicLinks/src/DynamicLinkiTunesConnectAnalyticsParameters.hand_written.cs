namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// iTunes Connect tokens. A null token is left out.
    /// </summary>
    public class DynamicLinkiTunesConnectAnalyticsParameters : IDynamicLinkParameters
    {
        public string AffiliateToken { get; set; }

        public string CampaignToken { get; set; }

        public string ProviderToken { get; set; }
    }
}
