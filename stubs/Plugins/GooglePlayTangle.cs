// Stands in for GooglePlayTangle, the class Unity IAP generates with the obfuscated Google Play
// key that checks receipts. No real key is here: Data() gives empty bytes.
public class GooglePlayTangle
{
	public static byte[] Data()
	{
		return new byte[0];
	}
}
