/*
 * Encrypts and decrypts strings with DES in ECB mode with PKCS7 padding, returning and accepting
 * Base64 text. The key bytes come from a password run through PBKDF2 (Rfc2898DeriveBytes) with a
 * fixed salt, so the same password always yields the same key. Init stores one shared provider.
 * The one-argument DESEncrypt and DESDecrypt without a key rely on it, so Init must run before
 * them. The overloads that take a key build a fresh provider on each call instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ClientSDK.Utils
{
	public static class Crypto
	{
		public static void Init(string key)
		{
			Crypto._cryptoProvider = new DESCryptoServiceProvider();
			DeriveBytes deriveBytes = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes(Crypto.SALT));
			Crypto._cryptoProvider.Mode = CipherMode.ECB;
			Crypto._cryptoProvider.Padding = PaddingMode.PKCS7;
			// DES KeySize is 64 bits, so the first 8 derived bytes become the key and the next 8
			// the IV; swapping these two lines changes both values and breaks decryption of data
			// already encrypted.
			Crypto._cryptoProvider.Key = deriveBytes.GetBytes(Crypto._cryptoProvider.KeySize / 8);
			Crypto._cryptoProvider.IV = deriveBytes.GetBytes(Crypto._cryptoProvider.BlockSize / 8);
		}

		public static string DESEncrypt(string data)
		{
			byte[] array = null;
			ICryptoTransform transform = Crypto._cryptoProvider.CreateEncryptor();
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
				{
					using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
					{
						streamWriter.Write(data);
					}
					// Read only after the writer's using block has disposed the CryptoStream,
					// which flushes the final padded block. For example, a 5-byte string becomes 8
					// bytes (12 Base64 characters) and an 8-byte string becomes 16 bytes (24
					// characters).
					array = memoryStream.ToArray();
				}
			}
			return Convert.ToBase64String(array);
		}

		public static string DESEncrypt(string key, string data)
		{
			DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
			DeriveBytes deriveBytes = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes(Crypto.SALT));
			descryptoServiceProvider.Mode = CipherMode.ECB;
			descryptoServiceProvider.Padding = PaddingMode.PKCS7;
			descryptoServiceProvider.Key = deriveBytes.GetBytes(descryptoServiceProvider.KeySize / 8);
			descryptoServiceProvider.IV = deriveBytes.GetBytes(descryptoServiceProvider.BlockSize / 8);
			byte[] array = null;
			ICryptoTransform transform = descryptoServiceProvider.CreateEncryptor();
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
				{
					using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
					{
						streamWriter.Write(data);
					}
					array = memoryStream.ToArray();
				}
			}
			return Convert.ToBase64String(array);
		}

		public static string DESDecrypt(string data, string key = null)
		{
			// Throws FormatException if data is not Base64. With a wrong key the PKCS7 padding
			// check on the last block usually fails and throws CryptographicException.
			byte[] buffer = Convert.FromBase64String(data);
			string result = null;
			DESCryptoServiceProvider descryptoServiceProvider = Crypto._cryptoProvider;
			if (key != null)
			{
				descryptoServiceProvider = new DESCryptoServiceProvider();
				DeriveBytes deriveBytes = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes(Crypto.SALT));
				descryptoServiceProvider.Mode = CipherMode.ECB;
				descryptoServiceProvider.Padding = PaddingMode.PKCS7;
				descryptoServiceProvider.Key = deriveBytes.GetBytes(descryptoServiceProvider.KeySize / 8);
				descryptoServiceProvider.IV = deriveBytes.GetBytes(descryptoServiceProvider.BlockSize / 8);
			}
			ICryptoTransform transform = descryptoServiceProvider.CreateDecryptor();
			using (MemoryStream memoryStream = new MemoryStream(buffer))
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
				{
					using (StreamReader streamReader = new StreamReader(cryptoStream))
					{
						result = streamReader.ReadToEnd();
					}
				}
			}
			return result;
		}

		private static DESCryptoServiceProvider _cryptoProvider;

		private static readonly string SALT = "r@thsuck$";
	}
}
