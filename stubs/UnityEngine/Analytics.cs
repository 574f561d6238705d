// Stands in for Unity Analytics (UnityEngine.Analytics.Analytics): the calls are taken and nothing is recorded.
namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void SetUserBirthYear(int birthYear) {
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string receiptSignature) {
		}
	}
}
