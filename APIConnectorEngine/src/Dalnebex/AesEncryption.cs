using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace APIConnectorEngine.Dalnebex
{
	// Handles AES Encryption/Decryption
	public sealed class AesEncryption
	{
		private readonly byte[] _keyBytes;

		private static SymmetricAlgorithm Create()
		{
			return new AesCryptoServiceProvider(); //works on both Windows and Mono
		}
		
		/// <summary>
		/// SHA-256 of the UTF-8 passphrase gives a 32-byte key, so AES-256 is used whatever the
		/// passphrase length.
		/// </summary>
		public AesEncryption(string passPhrase)
		{
			using (var sha256 = new SHA256CryptoServiceProvider())
			{
				// Hash the key before setting it
				_keyBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(passPhrase));
			}
		}



		// Encrypt a string into a string using a password
		public string Encrypt(string plainText)
		{
			if (plainText == null)
			{
				return null;
			}

			using (var aesAlg = Create())
			{

				byte[] encrypted = null;

				// A fresh random IV per call, so the same plaintext encrypts differently each
				// time; the IV is kept with the output so Decrypt can recover it.
				aesAlg.GenerateIV();
				var initVectorBytes = aesAlg.IV;

				// Create an encryptor to perform the stream transform.
				using (var encryptor = aesAlg.CreateEncryptor(_keyBytes, initVectorBytes))
				{
					using (var msEncrypt = new MemoryStream())
					{
						using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
						{
							// Create all data to the stream.
							var bytesToBeEncrypted = Encoding.UTF8.GetBytes(plainText);
							csEncrypt.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
							csEncrypt.FlushFinalBlock();
							encrypted = msEncrypt.ToArray();
							msEncrypt.Close();
							csEncrypt.Close();
						}
					}
				}
				aesAlg.Clear();
				// Output format is "base64(IV):base64(ciphertext)". Base64 never contains ':', so
				// the split in Decrypt is unambiguous.
				return $"{Convert.ToBase64String(initVectorBytes)}:{Convert.ToBase64String(encrypted)}";
			}
		}

		// Decrypt a string into a string using the key and the IV stored with it
		public string Decrypt(string cipherText)
		{
			if (cipherText == null)
			{
				return null;
			}
			var split = cipherText.Split(new[] {':'});
			if (split.Length !=2)
			{
				throw new FormatException("Decrypt expects value with one : delimiter.");
			}
			var initVectorBytes = Convert.FromBase64String(split[0]);
			var bytes = Convert.FromBase64String(split[1]);
			using (var aesAlg = Create())
			{
				// The plaintext is never longer than the ciphertext, so this buffer fits it.
				var decrypted = new byte[bytes.Length];
				var bytesRead = 0;
				using (var decryptor = aesAlg.CreateDecryptor(_keyBytes, initVectorBytes))
				{
					using (var msDecrypt = new MemoryStream(bytes))
					{
						using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
						{
							// A single Read call; the result is trimmed to the bytes actually
							// returned.
							bytesRead = csDecrypt.Read(decrypted, 0, decrypted.Length);
							msDecrypt.Close();
							csDecrypt.Close();
						}
					}
				}
				aesAlg.Clear();
				return Encoding.UTF8.GetString(decrypted, 0, bytesRead);
			}
		}
	}
}
