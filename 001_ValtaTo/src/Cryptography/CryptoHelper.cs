/*
 * Computes hashes of text or byte buffers, with SHA-1 or an incremental MD5 as the fallback, and
 * uses them to issue and check license keys. TryOpen splits a decoded key string into data and a
 * trailing tag; VerifyTag RSA-decrypts the tag and compares it with a hash of the data. DeriveKey
 * builds such a tag by RSA-encrypting the same kind of hash. ReadSizeField on the key decides the
 * tag length, the hash length and the key string's encoding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Cryptography
{
	internal sealed class CryptoHelper
	{
		private const uint HashAlgorithmMd5 = 32771u;
		private const uint HashAlgorithmSha1 = 32772u;

		internal static byte[] ComputeHash(string text, uint algorithm)
		{
			// Returns null when EncodingHelpers.IsNullOrEmpty rejects the text. No hash is
			// computed in that case.
			if (EncodingHelpers.IsNullOrEmpty(text))
			{
				return null;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			return ComputeHash(bytes, algorithm);
		}

		internal static byte[] ComputeHash(byte[] data, uint algorithm)
		{
			byte[][] buffers = new byte[1][] { data };
			return ComputeHash(buffers, algorithm);
		}

		internal static byte[] ComputeHash(byte[][] buffers, uint algorithm)
		{
			byte[] result = null;
			// Only the SHA-1 constant selects SHA-1. Any other value falls through to MD5.
			switch (algorithm)
			{
				case HashAlgorithmSha1:
					using (HashAlgorithm sha1 = SHA1.Create())
					{
						foreach (byte[] buffer in buffers)
						{
							sha1.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
						}
						// Finalizes the hash with a zero-length block. buffers must contain at
						// least one element.
						sha1.TransformFinalBlock(buffers[0], 0, 0);
						result = sha1.Hash;
						break;
					}
				default:
					IncrementalMd5 md5 = new IncrementalMd5();
					result = new byte[16];
					foreach (byte[] buffer in buffers)
					{
						md5.Update(buffer, 0, buffer.Length);
					}
					md5.Finish(result, 0);
					break;
			}
			return result;
		}

		internal static bool TryOpen(SoftwareLicense license, byte[] key)
		{
			int sizeInBits = ReadSizeField(key);
			// Example: a size of 64 means the key string is Base32-decoded and its last 8 bytes
			// are the tag. From a 40-byte key, 32 bytes are data.
			byte[] keyData = sizeInBits == 64 ? EncodingHelpers.Base32Decode(license.licenseKey) : Convert.FromBase64String(license.licenseKey);
			int dataLength = keyData.Length - sizeInBits / 8;
			byte[] data = new byte[dataLength];
			Buffer.BlockCopy(keyData, 0, data, 0, dataLength);
			byte[] tag = new byte[keyData.Length - dataLength];
			Buffer.BlockCopy(keyData, dataLength, tag, 0, tag.Length);
			bool verified;
			if (verified = VerifyTag(data, tag, key))
			{
				// The data is stored on the license only when the tag matches.
				license.SetKeyData(data);
			}
			return verified;
		}

		internal static bool VerifyTag(byte[] data, byte[] tag, byte[] key)
		{
			byte[] decrypted = RsaCipher.Decrypt(tag, key);
			byte[] expected = null;
			// Keys of 128 or less use the 7-byte ShortHash. Larger keys compare the full 16-byte
			// MD5.
			expected = ((ReadSizeField(key) <= 128) ? ShortHash(data) : ComputeHash(data, HashAlgorithmMd5));
			for (int i = 0; i < expected.Length; i++)
			{
				if (expected[i] != 0)
				{
					break;
				}
				// Leading zero bytes are replaced by their position plus one, e.g. 0,0,5 becomes
				// 1,2,5. DeriveKey applies the same rule, so both sides produce identical values.
				expected[i] = (byte)(i + 1);
			}
			return EncodingHelpers.MatchesAt(decrypted, 0, expected, 0, expected.Length);
		}

		internal static byte[] GenerateRandomBytes(int length)
		{
			byte[] array = new byte[length];
			RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();
			// GetNonZeroBytes ensures no byte in the result is zero.
			rNGCryptoServiceProvider.GetNonZeroBytes(array);
			return array;
		}

		internal static int ReadSizeField(byte[] key)
		{
			return BitConverter.ToInt16(key, 1) * 2;
		}

		internal static string CombineToBase64(byte[] data, byte[] tag)
		{
			byte[] array = new byte[data.Length + tag.Length];
			data.CopyTo(array, 0);
			tag.CopyTo(array, data.Length);
			return Convert.ToBase64String(array);
		}

		internal static string CombineToHexString(byte[] data, byte[] tag)
		{
			byte[] array = new byte[data.Length + tag.Length];
			data.CopyTo(array, 0);
			tag.CopyTo(array, data.Length);
			string text = EncodingHelpers.Base32Encode(array);
			text = EncodingHelpers.ChunkWithSeparator(text, "-", 4);
			return text;
		}

		private static byte[] ShortHash(byte[] data)
		{
			byte[] array = ComputeHash(data, HashAlgorithmMd5);
			byte[] array2 = new byte[7];
			int num = 0;
			// Takes the bytes at even indices 0 through 12 of the 16-byte MD5, filling all 7
			// slots.
			for (int i = 0; i < array.Length - 2; i += 2)
			{
				array2[num] = array[i];
				num++;
			}
			return array2;
		}

		internal static byte[] DeriveKey(byte[] key, byte[] data)
		{
			byte[] array = null;
			array = ((ReadSizeField(key) <= 128) ? ShortHash(data) : ComputeHash(data, HashAlgorithmMd5));
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] != 0)
				{
					break;
				}
				array[i] = (byte)(i + 1);
			}
			return RsaCipher.Encrypt(array, key);
		}

		internal static byte[] UnwrapSecret(byte[] key)
		{
			RsaPrivateKey privateKey = RsaPrivateKey.Parse(key);
			return privateKey.ToPublicKeyBlob();
		}
	}
}
