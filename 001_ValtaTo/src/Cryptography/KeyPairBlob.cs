/*
 * Reads and writes length-prefixed byte arrays and pairs two KeyMaterial values with an inherited
 * flag. Each blob is a two-byte length from BitConverter, in the machine's byte order, followed by
 * that many bytes.
 */
using System;

namespace Cryptography
{
	internal class KeyPairBlob : BoolFlag
	{
		internal KeyPairBlob(bool flag, KeyMaterial primaryKey, KeyMaterial secondaryKey)
			: base(flag)
		{
			this.primaryKey = primaryKey;
			this.secondaryKey = secondaryKey;
		}

		internal KeyMaterial PrimaryKey
		{
			get
			{
				return this.primaryKey;
			}
		}

		internal KeyMaterial SecondaryKey
		{
			get
			{
				return this.secondaryKey;
			}
		}

		/// <summary>
		/// Returns the offset just past the data: writing 5 bytes at offset 0 fills bytes 0 to 6
		/// and returns 7. Lengths must fit in a signed 16-bit value.
		/// </summary>
		internal static int WriteBlob(byte[] data, byte[] buffer, int offset)
		{
			byte[] lengthBytes = new byte[2];
			lengthBytes = BitConverter.GetBytes((short)data.Length);
			lengthBytes.CopyTo(buffer, offset);
			offset += 2;
			data.CopyTo(buffer, offset);
			offset += data.Length;
			return offset;
		}

		internal static byte[] ReadBlob(byte[] buffer, ref int offset)
		{
			int length = BitConverter.ToInt16(buffer, offset);
			offset += 2;
			// A negative length makes the checked cast throw an OverflowException.
			byte[] result = new byte[checked((uint)length)];
			Array.Copy(buffer, offset, result, 0, length);
			offset += length;
			return result;
		}

		internal static KeyPairBlob Parse(byte[] blob)
		{
			// Parsing skips the first three bytes, then reads the two blobs in order: the first
			// key, then the second.
			int offset = 3;
			byte[] primaryBytes = KeyPairBlob.ReadBlob(blob, ref offset);
			byte[] secondaryBytes = KeyPairBlob.ReadBlob(blob, ref offset);
			return new KeyPairBlob(false, new KeyMaterial(1, primaryBytes), new KeyMaterial(1, secondaryBytes));
		}

		internal readonly KeyMaterial primaryKey;

		internal readonly KeyMaterial secondaryKey;
	}
}
