/*
 * Encrypts strings to Base64 AES ciphertext and decrypts them again. The key and IV come from
 * PBKDF2 over the password and salt set in the static constructor. Each call builds a fresh
 * Rfc2898DeriveBytes and takes the key first and then the IV, so both methods derive identical
 * values. Output from Encrypt_AES therefore decrypts with Decrypt_AES, and equal inputs always
 * give equal ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
	public static class Aes
	{
		private static string salt;

		private static string password;

		// Common.Aes
		public static string Encrypt_AES(string input)
		{
			byte[] inputBytes = Encoding.UTF8.GetBytes(input);
			byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
			AesManaged aesManaged = new AesManaged();
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltBytes);
			// For AesManaged these choices give a 128-bit block and a 256-bit key, so Key takes 32
			// derived bytes and IV takes the next 16.
			aesManaged.BlockSize = aesManaged.LegalBlockSizes[0].MaxSize;
			aesManaged.KeySize = aesManaged.LegalKeySizes[0].MaxSize;
			// Key must be read before IV, matching Decrypt_AES; swapping the order in only one
			// method would make decryption fail.
			aesManaged.Key = rfc2898DeriveBytes.GetBytes(aesManaged.KeySize / 8);
			aesManaged.IV = rfc2898DeriveBytes.GetBytes(aesManaged.BlockSize / 8);
			ICryptoTransform transform = aesManaged.CreateEncryptor();
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(inputBytes, 0, inputBytes.Length);
			// Close flushes the final padded block into memoryStream, so reading the array before
			// this would miss the last block.
			cryptoStream.Close();
			return Convert.ToBase64String(memoryStream.ToArray());
		}

		// Common.Aes
		public static string Decrypt_AES(string input)
		{
			// Ten characters or fewer yields an empty string. Real ciphertext is at least one
			// 16-byte block, which is 24 Base64 characters, so it always passes this check.
			if (input.Length <= 10)
			{
				return "";
			}
			byte[] cipherBytes = Convert.FromBase64String(input);
			byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
			AesManaged aesManaged = new AesManaged();
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltBytes);
			aesManaged.BlockSize = aesManaged.LegalBlockSizes[0].MaxSize;
			aesManaged.KeySize = aesManaged.LegalKeySizes[0].MaxSize;
			aesManaged.Key = rfc2898DeriveBytes.GetBytes(aesManaged.KeySize / 8);
			aesManaged.IV = rfc2898DeriveBytes.GetBytes(aesManaged.BlockSize / 8);
			ICryptoTransform transform = aesManaged.CreateDecryptor();
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
			cryptoStream.Close();
			byte[] plainBytes = memoryStream.ToArray();
			return Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
		}

		// Common.Aes
		static Aes()
		{
			salt = "AES_SALT_PLACEHOLDER";
			password = "AES_PASSWORD_PLACEHOLDER";
		}
	}
}
