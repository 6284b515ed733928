/*
 * Holds the parts of an RSA private key (modulus, public and private exponents, the two primes,
 * the CRT exponents and the coefficient) and moves them between two byte formats.
 * FromPrivateKeyBlob reads the CryptoAPI private-key blob, whose numbers are little-endian, and
 * reverses each one into big-endian order before wrapping it in KeyMaterial. ToPrivateKeyBlob and
 * ToPublicKeyBlob write a compact format through BuildBlob: a type byte, a 16-bit length, then the
 * parts, each written by WriteBlob. Parse reads that format back through ReadBlob.
 */
using System;
using System.Security.Cryptography;

namespace Cryptography
{
    internal sealed class RsaPrivateKey : KeyPairBlob
    {
        private readonly KeyMaterial publicExponent;
        private readonly KeyMaterial prime1;
        private readonly KeyMaterial prime2;
        private readonly KeyMaterial exponent1;
        private readonly KeyMaterial exponent2;
        private readonly KeyMaterial coefficient;

        /// <summary>
        /// The base constructor receives the modulus and private exponent; the other six values are
        /// kept in this class.
        /// </summary>
        internal RsaPrivateKey(KeyMaterial modulus, KeyMaterial publicExponent, KeyMaterial privateExponent, KeyMaterial prime1, KeyMaterial prime2, KeyMaterial exponent1, KeyMaterial exponent2, KeyMaterial coefficient)
            : base(true, modulus, privateExponent)
        {
            this.publicExponent = publicExponent;
            this.prime1 = prime1;
            this.prime2 = prime2;
            this.exponent1 = exponent1;
            this.exponent2 = exponent2;
            this.coefficient = coefficient;
        }

        internal byte[] ToPrivateKeyBlob()
        {
            // Blob type 1 marks the private form carrying all eight parts.
            return BuildBlob(1,
                primaryKey.ToByteArray(),
                secondaryKey.ToByteArray(),
                publicExponent.ToByteArray(),
                prime1.ToByteArray(),
                prime2.ToByteArray(),
                exponent1.ToByteArray(),
                exponent2.ToByteArray(),
                coefficient.ToByteArray());
        }

        internal byte[] ToPublicKeyBlob()
        {
            // Type 0 carries only the two values held by the base class.
            return BuildBlob(0,
                primaryKey.ToByteArray(),
                secondaryKey.ToByteArray());
        }

        /// <summary>
        /// Sizes the buffer as three header bytes plus each part's data and two more bytes per
        /// part; e.g. parts of 128 and 3 bytes give 3 + 130 + 5 = 138 bytes.
        /// </summary>
        private byte[] BuildBlob(byte blobType, params byte[][] parts)
        {
            int length = 3;
            foreach (byte[] part in parts)
                length += 2 + part.Length;

            byte[] blob = new byte[length];
            blob[0] = blobType;
            // Bytes 1 and 2 hold the bit length of prime2 as a 16-bit value, in the machine byte
            // order that BitConverter uses.
            BitConverter.GetBytes((short)prime2.BitLength).CopyTo(blob, 1);

            // WriteBlob returns the next free offset, which chains the parts one after another.
            int offset = 3;
            foreach (byte[] part in parts)
                offset = WriteBlob(part, blob, offset);

            return blob;
        }

        internal static RsaPrivateKey Parse(byte[] data)
        {
            // Starts after the three header bytes that BuildBlob writes; the type byte and length
            // are not read, and exactly eight parts are read in sequence.
            int offset = 3;
            byte[][] parts = new byte[8][];
            for (int index = 0; index < parts.Length; index++)
                parts[index] = ReadBlob(data, ref offset);

            return new RsaPrivateKey(
                new KeyMaterial(1, parts[0]),
                new KeyMaterial(1, parts[1]),
                new KeyMaterial(1, parts[2]),
                new KeyMaterial(1, parts[3]),
                new KeyMaterial(1, parts[4]),
                new KeyMaterial(1, parts[5]),
                new KeyMaterial(1, parts[6]),
                new KeyMaterial(1, parts[7]));
        }

        private static int ReadInt32(byte[] data, int offset)
        {
            // Assembles four little-endian bytes, e.g. 00 08 00 00 gives 2048.
            return data[offset + 3] << 24 | data[offset + 2] << 16 | data[offset + 1] << 8 | data[offset];
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            // Unsigned variant of ReadInt32, used for the header comparison.
            return (uint)data[offset + 3] << 24 | (uint)data[offset + 2] << 16 | (uint)data[offset + 1] << 8 | data[offset];
        }

        private static byte[] ReadReversed(byte[] data, int offset, int length)
        {
            byte[] value = new byte[length];
            Buffer.BlockCopy(data, offset, value, 0, length);
            Array.Reverse(value);
            return value;
        }

        internal static RsaPrivateKey FromPrivateKeyBlob(byte[] blob, int offset)
        {
            if (blob == null)
                throw new ArgumentNullException(nameof(blob));
            // Only checks that the first byte exists; a shorter blob fails later inside the try
            // and is reported as an invalid blob.
            if (offset >= blob.Length)
                throw new ArgumentException("blob is too small.");

            try
            {
                // PRIVATEKEYBLOB, version 2, magic "RSA2"
                if (blob[offset] != 7 || blob[offset + 1] != 2 || blob[offset + 2] != 0 || blob[offset + 3] != 0
                    || ReadUInt32(blob, offset + 8) != 0x32415352u)
                    throw new CryptographicException("Invalid blob header");

                int bitLength = ReadInt32(blob, offset + 12);
                byte[] exponent = ReadReversed(blob, offset + 16, 4);

                int position = offset + 20;
                // Every field's size follows from the bit length: 2048 bits give a 256-byte
                // modulus and private exponent and 128-byte primes, CRT exponents and coefficient,
                // so the full key spans 20 + 256 + 5 × 128 + 256 = 1172 bytes from offset.
                int byteLength = bitLength >> 3;
                byte[] modulus = ReadReversed(blob, position, byteLength);
                position += byteLength;

                int halfLength = byteLength >> 1;
                byte[] p = ReadReversed(blob, position, halfLength);
                position += halfLength;
                byte[] q = ReadReversed(blob, position, halfLength);
                position += halfLength;
                byte[] dp = ReadReversed(blob, position, halfLength);
                position += halfLength;
                byte[] dq = ReadReversed(blob, position, halfLength);
                position += halfLength;
                byte[] inverseQ = ReadReversed(blob, position, halfLength);
                position += halfLength;

                // A blob that ends before the private exponent still loads, with a zero-filled
                // exponent as long as the modulus.
                byte[] privateExponent = position + byteLength <= blob.Length
                    ? ReadReversed(blob, position, byteLength)
                    : new byte[byteLength];

                return new RsaPrivateKey(
                    new KeyMaterial(1, modulus),
                    new KeyMaterial(1, exponent),
                    new KeyMaterial(1, privateExponent),
                    new KeyMaterial(1, p),
                    new KeyMaterial(1, q),
                    new KeyMaterial(1, dp),
                    new KeyMaterial(1, dq),
                    new KeyMaterial(1, inverseQ));
            }
            catch (Exception ex)
            {
                // Every failure in the try, including the header check and index errors from a
                // short blob, surfaces as this exception with the cause kept as inner exception.
                throw new CryptographicException("Invalid blob.", ex);
            }
        }

        internal KeyMaterial Exponent
        {
            get { return publicExponent; }
        }

        internal KeyMaterial Prime1
        {
            get { return prime1; }
        }

        internal KeyMaterial Prime2
        {
            get { return prime2; }
        }

        internal KeyMaterial Exponent1
        {
            get { return exponent1; }
        }

        internal KeyMaterial Exponent2
        {
            get { return exponent2; }
        }

        internal KeyMaterial Coefficient
        {
            get { return coefficient; }
        }
    }
}
