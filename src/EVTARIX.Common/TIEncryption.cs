using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace EVTARIX.Common
{
	/// <summary>
	/// Saves and loads xml documents encrypted with AES under a key.
	/// File layout: salt of the key derivation, IV, encrypted document.
	/// </summary>
	public static class TIEncryption
	{
		/// <summary>
		/// Size in bytes of the random salt and IV kept with each file
		/// </summary>
		private const int BlockSize = 16;

		/// <summary>
		/// Iterations of the key derivation
		/// </summary>
		private const int Iterations = 10000;

		/// <summary>
		/// Saves the document encrypted with the key.
		/// </summary>
		/// <param name="document">The document to save</param>
		/// <param name="fileName">The file to write</param>
		/// <param name="encryptionKey">The encryption key</param>
		public static void SaveEncrypted(XDocument document, string fileName, string encryptionKey)
		{
			byte[] salt = new byte[BlockSize];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
				random.GetBytes(salt);

			using (Aes aes = Aes.Create())
			using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(encryptionKey, salt, Iterations))
			using (FileStream file = File.Create(fileName))
			{
				aes.Key = key.GetBytes(aes.KeySize / 8);
				file.Write(salt, 0, salt.Length);
				file.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
					document.Save(crypto);
			}
		}

		/// <summary>
		/// Loads a document saved encrypted with the key.
		/// </summary>
		/// <param name="fileName">The encrypted file</param>
		/// <param name="encryptionKey">The encryption key</param>
		/// <returns>The decrypted document</returns>
		public static XDocument LoadEncryptedXDocument(string fileName, string encryptionKey)
		{
			using (FileStream file = File.OpenRead(fileName))
			using (Aes aes = Aes.Create())
			{
				byte[] salt = new byte[BlockSize];
				byte[] iv = new byte[BlockSize];
				file.Read(salt, 0, salt.Length);
				file.Read(iv, 0, iv.Length);
				using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(encryptionKey, salt, Iterations))
				using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(key.GetBytes(aes.KeySize / 8), iv), CryptoStreamMode.Read))
					return XDocument.Load(crypto);
			}
		}
	}
}
