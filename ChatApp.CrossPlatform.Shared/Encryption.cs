using System;
using System.Security.Cryptography;
using System.Text;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Provides methods to encrypt and decrypt values.
	/// </summary>
	public class Encryption
	{
		public const string HASHALGORITHM = "SHA512";
		/// <summary>
		/// Fixed salt used by ComputeStaticHash, so equal inputs always give equal hash strings
		/// that can be compared directly.
		/// </summary>
		public static readonly byte[] SALT = new byte[7];

		private static readonly byte[] ENCRYPTIONKEY = new byte[32];

		//Initialization Vector must be exactly the block size (i.e. 16 bytes for AES)
		private static readonly byte[] ENCRYPTIONVECTOR = new byte[16];

		/// <summary>
		/// Encrypts with a fixed key and vector, so the same plain text always yields the same
		/// Base64 output. A null plainText throws in GetBytes.
		/// </summary>
		public static string Encrypt(string plainText)
		{
			using (var stream = new System.IO.MemoryStream())
			{
				using (var rijndaelManaged = new RijndaelManaged())
				{
					using (var cryptoTransform = rijndaelManaged.CreateEncryptor(ENCRYPTIONKEY, ENCRYPTIONVECTOR))
					{
						using (var writeStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write))
						{
							var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
							writeStream.Write(plainTextBytes, 0, plainTextBytes.Length);
						}
					}
				}
				// The CryptoStream is disposed before this line, which flushes the final padded
				// block; reading the stream earlier would lose it.
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Reverses Encrypt. Input that is not Base64 throws FormatException, and ciphertext from
		/// another key or vector fails when the padding is checked on dispose.
		/// </summary>
		public static string Decrypt(string encrypted)
		{
			using (var stream = new System.IO.MemoryStream())
			{
				using (var rijndaelManaged = new RijndaelManaged())
				{
					using (var cryptoTransform = rijndaelManaged.CreateDecryptor(ENCRYPTIONKEY, ENCRYPTIONVECTOR))
					{
						using (var writeStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write))
						{
							var cipherTextBytes = Convert.FromBase64String(encrypted);
							writeStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
						}
					}
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// Generate new hash value using plain text string and optional salt
		/// </summary>
		/// <param name="plainText">The clear text string to compare</param>
		/// <param name="hashAlgorithm">Use one of the available hashing agorithms</param>
		/// <param name="saltBytes">Within the function one will be added to make the hash unique, or pass your own salt bytes to make the hash unique</param>
		/// <returns>Plain text string that has been salted and hashed</returns>
		public static string ComputeHash(string plainText, string hashAlgorithm, byte[] saltBytes)
		{
			// If salt is not specified, generate it.
			if (saltBytes == null)
			{
				// Define min and max salt sizes.
				int minSaltSize = 4;
				int maxSaltSize = 8;

				// Generate a random number for the size of the salt.
				Random random = new Random();
				// Next has an exclusive upper bound, so the generated salt is 4 to 7 bytes long.
				int saltSize = random.Next(minSaltSize, maxSaltSize);

				// Allocate a byte array, which will hold the salt.
				saltBytes = new byte[saltSize];

				// Initialize a random number generator.
				RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

				// Fill the salt with non-zero values
				rng.GetNonZeroBytes(saltBytes);
			}

			// Convert plain text into a byte array.
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			// Allocate array, which will hold plain text and salt.
			byte[] hashInput = new byte[plainTextBytes.Length + saltBytes.Length];

			// Copy plain text bytes into resulting array
			for (int i = 0; i < plainTextBytes.Length; i++)
				hashInput[i] = plainTextBytes[i];

			// Append salt bytes to the result.
			for (int i = 0; i < saltBytes.Length; i++)
				hashInput[plainTextBytes.Length + i] = saltBytes[i];

			// Create a hash object which can be one of the following: MD5, SHA1, SHA256, SHA384, or SHA512
			HashAlgorithm hash;
			if (hashAlgorithm == null)
				hashAlgorithm = "";

			// Matching ignores case, and any unknown or empty name falls back to MD5, so a
			// misspelled algorithm silently changes the hash.
			switch (hashAlgorithm.ToUpper())
			{
				case "SHA1":
					hash = new SHA1Managed();
					break;

				case "SHA256":
					hash = new SHA256Managed();
					break;

				case "SHA384":
					hash = new SHA384Managed();
					break;

				case HASHALGORITHM:
					hash = new SHA512Managed();
					break;

				default:
					hash = new MD5CryptoServiceProvider();
					break;
			}

			// Compute hash value of our plain text with appended salt.
			byte[] hashBytes = hash.ComputeHash(hashInput);

			// Create array which will hold hash and original salt bytes.
			byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];

			// Copy hash bytes into resulting array.
			for (int i = 0; i < hashBytes.Length; i++)
				hashWithSaltBytes[i] = hashBytes[i];

			// Append salt bytes to the result.
			for (int i = 0; i < saltBytes.Length; i++)
				hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

			// Convert result into a base64-encoded string.
			return Convert.ToBase64String(hashWithSaltBytes);
		}

		/// <summary>
		/// Deterministic SHA512 hash with the fixed salt. The output is 64 hash bytes plus 7 salt
		/// bytes, which gives 71 bytes, or 96 Base64 characters.
		/// </summary>
		public static string ComputeStaticHash(string plainText)
		{
			return ComputeHash(plainText, HASHALGORITHM, SALT);
		}

		/// <summary>
		/// Must stay in step with the switch in ComputeHash, since VerifyHash uses this size to
		/// split the hash from the trailing salt.
		/// </summary>
		private static int getHashSizeInBits(string hashAlgorithm)
		{
			switch (hashAlgorithm.ToUpper())
			{
				case "SHA1":
					return 160;

				case "SHA256":
					return 256;

				case "SHA384":
					return 384;

				case HASHALGORITHM:
					return 512;

				default:
					return 128;
			}
		}

		/// <summary>
		/// Checks only that the value is Base64 and at least as long as the algorithm's hash. It
		/// does not compare against any plain text.
		/// </summary>
		public static bool IsValidHashFormat(string plainTextOrHash, string hashAlgorithm)
		{
			byte[] hashWithSaltBytes = null;

			// Make sure hashed value is ok
			try
			{
				hashWithSaltBytes = Convert.FromBase64String(plainTextOrHash);
			}
			catch (FormatException)
			{
				return false;
			}

			// Make sure hashing algorithm is valid.
			if (hashAlgorithm == null)
				hashAlgorithm = "";

			int hashSizeInBits = getHashSizeInBits(hashAlgorithm);

			// Size of hash is based on the specified algorithm.
			int hashSizeInBytes = hashSizeInBits / 8;

			//Make sure the decoded hash plus salt is at least the size of the algorithm in bytes
			if (hashWithSaltBytes.Length >= hashSizeInBytes) return true;
			return false;
		}

		public static bool VerifyHash(string plainText, string hashAlgorithm, string hashValue)
		{
			// A hashValue that is not Base64 throws FormatException here; IsValidHashFormat can be
			// called first to avoid that.
			byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

			// Make sure hashing algorithm is valid.
			if (hashAlgorithm == null)
				hashAlgorithm = "";

			int hashSizeInBits = getHashSizeInBits(hashAlgorithm);

			// Size of hash is based on the specified algorithm.
			int hashSizeInBytes = hashSizeInBits / 8;

			if (hashWithSaltBytes.Length < hashSizeInBytes)
				return false;

			// Allocate array to hold original salt bytes retrieved from hash.
			byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];

			// Copy salt from the end of the hash to the new array.
			for (int i = 0; i < saltBytes.Length; i++)
				saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];

			// Compute a new hash string.
			string expectedHashString =
						ComputeHash(plainText, hashAlgorithm, saltBytes);

			// If the computed hash matches the specified hash,
			// the plain text value must be correct.
			return (hashValue == expectedHashString);
		}
	}
}
