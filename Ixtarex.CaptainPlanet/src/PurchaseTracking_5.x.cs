/*
 * Holds one in-app purchase transaction as a plain mutable data class: store identifiers,
 * certificate and signature strings, paid price, promotion percentages, and restore, subscription
 * and redeem flags.
 */
namespace Ixtarex.CaptainPlanet
{
	public class IapTransactionInfo
	{
		public string entryId;
		public string countryCode;
		public string contentCurrencyCode;
		public string contentId;
		public string originalContentId;
		public int purchaseLocation;
		public string storeCertificate;
		public string decryptedStoreCertificate;
		public string encodedStoreCertificate;
		public string storeSignature;
		public string transactionId;
		public int transactionCid;
		public int transactionSku;
		public double pricePaid;
		public double pricePromoPercentage;
		public double quantityPromoPercentage;
		public bool restore;
		public bool subscription;
		public bool redeem;
	}
}
