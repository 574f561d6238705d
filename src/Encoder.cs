using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// Hash and encoding helpers. This class is in the global namespace, so it is the one that
/// "Encoder" names even in files with "using System.Text".
/// </summary>
public class Encoder {
	/// <summary>
	/// MD5 of the UTF-8 bytes, as 32 lowercase hex digits.
	/// </summary>
	public static string CalculateMD5Hash (string input)
	{
		MD5 md5 = MD5.Create ();
		byte[] hash = md5.ComputeHash (System.Text.Encoding.UTF8.GetBytes (input));
		System.Text.StringBuilder sb = new System.Text.StringBuilder ();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append (hash [i].ToString ("x2"));
		}
		return sb.ToString ();
	}

	public static string Base64Encode (string plainText)
	{
		return System.Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (plainText));
	}
}
