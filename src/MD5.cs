using System.Text;

/// <summary>
/// MD5ハッシュ
/// </summary>
public static class MD5
{
	/// <summary>
	/// Lower-case hex digest of the UTF-8 bytes, e.g. "" gives d41d8cd98f00b204e9800998ecf8427e.
	/// </summary>
	public static string Hash(string text)
	{
		using (var md5 = System.Security.Cryptography.MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
