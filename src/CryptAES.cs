using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES暗号化(通信トークン用)
/// </summary>
public static class CryptAES
{
	private const string KEY = "TallafenTokenKey";
	private const string IV = "TallafenTokenIV0";

	/// <summary>
	/// AES-128-CBC with PKCS7 padding over the UTF-8 text, returned as Base64.
	/// </summary>
	public static string Encrypt(string plainText)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(KEY);
			aes.IV = Encoding.UTF8.GetBytes(IV);
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}
	}
}
