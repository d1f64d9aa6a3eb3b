using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;

namespace VaultLib
{
	/// <summary>
	/// The SOAP header that carries the token a login returned.
	/// </summary>
	[System.Xml.Serialization.XmlType(Namespace = "http://www.dorlaren.com/schemas/vault")]
	[System.Xml.Serialization.XmlRoot(Namespace = "http://www.dorlaren.com/schemas/vault", IsNullable = false)]
	public class VaultAuth : SoapHeader
	{
		public string Token;

		public VaultAuth() {}

		public VaultAuth(string strToken)
		{
			Token = strToken;
		}
	}

	/// <summary>
	/// MD5, as the files' checksums are made with it.
	/// </summary>
	public class VaultMD5CryptoServiceProvider
	{
		public byte[] ComputeHash(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(data);
			}
		}
	}

	/// <summary>
	/// Session tokens: a GUID followed by the base64 keyed MD5 (HMAC) of the GUID's text. The key
	/// is the TokenKey setting of the sites, so that only the server can sign a token.
	/// </summary>
	public sealed class VaultToken
	{
		private VaultToken() {}

		public static string Create(Guid guid)
		{
			string strGuid = guid.ToString();
			return strGuid + Convert.ToBase64String(ComputeHash(strGuid));
		}

		public static byte[] ComputeHash(string strGuid)
		{
			using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["TokenKey"] ?? string.Empty)))
			{
				return hmac.ComputeHash(Encoding.Unicode.GetBytes(strGuid));
			}
		}

	}

	/// <summary>
	/// How a user's password is kept: base64 of the SHA-256 of its UTF-16 text.
	/// </summary>
	public sealed class VaultPasswordHash
	{
		private VaultPasswordHash() {}

		public static string Compute(string strPassword)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(strPassword ?? string.Empty)));
			}
		}
	}
}
