// Stands in for AppleTangle, the class Unity IAP generates with the obfuscated Apple root
// certificate that checks receipts. No real certificate is here: Data() gives empty bytes.
public class AppleTangle
{
	public static byte[] Data()
	{
		return new byte[0];
	}
}
