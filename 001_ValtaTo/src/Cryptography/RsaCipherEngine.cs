/*
 * Performs raw RSA on a single block using System.Numerics.BigInteger, with KeyMaterial converting
 * between big-endian byte arrays and BigInteger values. The engine first needs Initialize with a
 * KeyPairBlob. After that, each block goes through ConvertInput, then ProcessBlock, then
 * ConvertOutput, and the block sizes depend on the direction set in Initialize. Key generation is
 * refused with NotSupportedException. IncrementalMd5 feeds MD5 in chunks and writes the digest
 * once at the end.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Cryptography
{
    /// <summary>
    /// Big integer built from a sign and a big-endian magnitude.
    /// </summary>
    internal sealed class KeyMaterial
    {
        internal readonly BigInteger Value;

        internal KeyMaterial(int sign, byte[] magnitude)
        {
            // The array is one byte longer than the magnitude, and that last byte stays zero so
            // BigInteger reads the value as positive. For example, {0x80} becomes {0x80, 0x00},
            // which is 128 and not -128, and an empty magnitude gives zero.
            byte[] littleEndian = new byte[magnitude.Length + 1];
            for (int i = 0; i < magnitude.Length; i++)
                littleEndian[i] = magnitude[magnitude.Length - 1 - i];
            // Only a negative sign negates the value, so a sign of zero or a positive sign both
            // give the positive value.
            Value = sign < 0 ? -new BigInteger(littleEndian) : new BigInteger(littleEndian);
        }

        internal KeyMaterial(BigInteger value)
        {
            Value = value;
        }

        /// <summary>
        /// Two's complement, big-endian, as short as the value allows.
        /// </summary>
        internal byte[] ToByteArray()
        {
            byte[] bytes = Value.ToByteArray();
            // BigInteger.ToByteArray is little-endian, so reversing gives big-endian. For example,
            // 128 gives {0x80, 0x00}, reversed to {0x00, 0x80}, where the leading zero byte is the
            // sign byte.
            Array.Reverse(bytes);
            return bytes;
        }

        internal int BitLength
        {
            get
            {
                int bits = 0;
                // Counts the bits of the absolute value one shift at a time, so 255 gives 8 and
                // zero gives 0.
                for (BigInteger rest = BigInteger.Abs(Value); rest > 0; rest >>= 1)
                    bits++;
                return bits;
            }
        }
    }

    /// <summary>
    /// Raw RSA on one block: input^exponent mod modulus with the key's modulus (PrimaryKey) and exponent (SecondaryKey).
    /// </summary>
    internal sealed class RsaCipherEngine
    {
        private KeyPairBlob key;
        private bool forEncryption;

        internal void Initialize(bool forEncryption, FlagBase parameters)
        {
            this.forEncryption = forEncryption;
            key = (KeyPairBlob)parameters;
        }

        private int ModulusBits => key.PrimaryKey.BitLength;

        /// <summary>
        /// When encrypting, input blocks are one byte shorter than the modulus so that every input
        /// stays below it. With a 1024-bit modulus, encryption takes 127 bytes and emits 128, and
        /// decryption does the reverse.
        /// </summary>
        internal int GetInputBlockSize() => forEncryption ? (ModulusBits - 1) / 8 : (ModulusBits + 7) / 8;

        internal int GetOutputBlockSize() => forEncryption ? (ModulusBits + 7) / 8 : (ModulusBits - 1) / 8;

        internal KeyMaterial ConvertInput(byte[] input, int offset, int length)
        {
            byte[] block = new byte[length];
            Buffer.BlockCopy(input, offset, block, 0, length);
            KeyMaterial value = new KeyMaterial(1, block);
            // A value at or above the modulus cannot come back unchanged after the mod reduction,
            // so it is rejected.
            if (value.Value >= key.PrimaryKey.Value)
                throw new CryptographicException("input too large for RSA cipher.");
            return value;
        }

        internal KeyMaterial ProcessBlock(KeyMaterial input) =>
            new KeyMaterial(BigInteger.ModPow(input.Value, key.SecondaryKey.Value, key.PrimaryKey.Value));

        /// <summary>
        /// The unsigned magnitude; when encrypting, left-padded with zeros to the output block size.
        /// </summary>
        internal byte[] ConvertOutput(KeyMaterial result)
        {
            byte[] bytes = result.ToByteArray();
            // Skips the leading zero sign byte, but keeps it when it is the only byte, so that
            // zero still yields one byte.
            int start = bytes.Length > 1 && bytes[0] == 0 ? 1 : 0;
            int length = Math.Max(bytes.Length - start, forEncryption ? GetOutputBlockSize() : 0);
            byte[] output = new byte[length];
            // Right-aligns the magnitude in the buffer. With a 1024-bit modulus, an encrypted
            // result of 126 bytes gets two leading zeros to make 128, while decryption returns the
            // magnitude at its natural length.
            Buffer.BlockCopy(bytes, start, output, length - (bytes.Length - start), bytes.Length - start);
            return output;
        }
    }

    /// <summary>
    /// Has no members, and GenerateKeyPair never returns an instance.
    /// </summary>
    internal sealed class RsaKeyPair
    {
    }

    /// <summary>
    /// The product only checks licences; it makes no keys.
    /// </summary>
    internal sealed class RsaKeyPairGenerator
    {
        /// <summary>
        /// Ignores its argument.
        /// </summary>
        internal void Initialize(RandomSourceBase parameters)
        {
        }

        internal RsaKeyPair GenerateKeyPair()
        {
            throw new NotSupportedException("Key pairs are not generated here.");
        }
    }

    /// <summary>
    /// Update may be called any number of times, and Finish then closes the hash and copies the
    /// 16-byte MD5 digest to output at offset, so output needs that much room.
    /// </summary>
    internal sealed class IncrementalMd5
    {
        private readonly MD5 md5 = MD5.Create();

        internal void Update(byte[] data, int offset, int length)
        {
            md5.TransformBlock(data, offset, length, null, 0);
        }

        internal void Finish(byte[] output, int offset)
        {
            // The empty final block completes the hash, and md5.Hash can only be read after that.
            md5.TransformFinalBlock(new byte[0], 0, 0);
            Buffer.BlockCopy(md5.Hash, 0, output, offset, md5.Hash.Length);
        }
    }
}
