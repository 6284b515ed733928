/*
 * Encrypts or decrypts byte arrays by cutting them into blocks, passing each through an
 * RsaCipherEngine and joining the outputs in order. Initialize must run before the block-size
 * getters or ProcessBlock, since they read the engine it creates. Encrypt and Decrypt choose a key
 * parser by the key's first byte, then loop over the data.
 */
using System;
using System.Security.Cryptography;

namespace Cryptography
{
	//
	// RSA block cipher
	//
	internal sealed class RsaCipher
	{
		private RsaCipherEngine p_Engine;

		public RsaCipher()
		{
		}

		internal String Algorithm
		{
			get
			{
				return "RSA";
			}
		}

		internal void Initialize(bool forEncryption, FlagBase parameters)
		{
			// The engine is created once and reused; a later call re-initializes it with the new
			// direction and key.
			if (p_Engine == null)
			{
				p_Engine = new RsaCipherEngine();
			}

			p_Engine.Initialize(forEncryption, parameters);
		}

		internal Int32 GetInputBlockSize()
		{
			return p_Engine.GetInputBlockSize();
		}

		internal Int32 GetOutputBlockSize()
		{
			return p_Engine.GetOutputBlockSize();
		}

		internal byte[] ProcessBlock(byte[] input, int offset, int length)
		{
			if (p_Engine == null)
			{
				throw new InvalidOperationException("RSA engine not initialised");
			}

			// Bytes are turned into the engine's input form, transformed, then turned back into
			// bytes.
			return p_Engine.ConvertOutput(p_Engine.ProcessBlock(p_Engine.ConvertInput(input, offset, length)));
		}

		internal static RsaKeyPair GenerateKeyPair(int strength)
		{
			RsaKeyPairGenerator generator = new RsaKeyPairGenerator();

			generator.Initialize(new RandomSourceBase(new RNGCryptoServiceProvider(), strength));

			RsaKeyPair keyPair = generator.GenerateKeyPair();

			return keyPair;
		}

		internal static byte[] Encrypt(byte[] data, byte[] key)
		{
			RsaCipher rC = new RsaCipher();
			FlagBase keyParams;

			// A zero first byte selects KeyPairBlob parsing; any other value is parsed as an
			// RsaPrivateKey.
			if (key[0] == 0)
			{
				keyParams = KeyPairBlob.Parse(key);
			}
			else
			{
				keyParams = RsaPrivateKey.Parse(key);
			}

			rC.Initialize(true, keyParams);

			Int32 nInBlock = rC.GetInputBlockSize();
			System.Collections.ArrayList encData = new System.Collections.ArrayList();

			// With an input block size of 100 and 250 bytes, blocks of 100, 100 and 50 are
			// processed; empty data gives an empty array.
			for (Int32 index = 0; index < data.Length; index += nInBlock)
			{
				Int32 bytesToEncrypt = Math.Min(nInBlock, data.Length - index);

				byte[] bytesEncrypted = rC.ProcessBlock(data, index, bytesToEncrypt);

				encData.AddRange(bytesEncrypted);
			}

			return (byte[])encData.ToArray(typeof(byte));
		}

		internal static byte[] Decrypt(byte[] data, byte[] key)
		{
			RsaCipher rC = new RsaCipher();
			FlagBase keyParams;

			if (key[0] == 0)
			{
				keyParams = KeyPairBlob.Parse(key);
			}
			else
			{
				keyParams = RsaPrivateKey.Parse(key);
			}

			rC.Initialize(false, keyParams);

			Int32 nInBlock = rC.GetInputBlockSize();
			System.Collections.ArrayList decData = new System.Collections.ArrayList();

			for (Int32 index = 0; index < data.Length; index += nInBlock)
			{
				Int32 bytesToDecrypt = Math.Min(nInBlock, data.Length - index);

				byte[] bytesDecrypted = rC.ProcessBlock(data, index, bytesToDecrypt);

				decData.AddRange(bytesDecrypted);
			}

			return (byte[])decData.ToArray(typeof(byte));
		}
	}
}
