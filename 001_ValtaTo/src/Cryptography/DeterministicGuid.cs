using System.Collections;
using System.Text;

namespace Cryptography
{
	#region InternalClasses
	/// <summary>
	/// Holds the licence's key/value state in memory and moves it to and from licence storage as a
	/// delimited UTF-8 stream built by StateWriter.
	/// </summary>
	internal sealed class StateContainer
	{
		internal SoftwareLicense storage;
		internal System.Collections.Hashtable values = new System.Collections.Hashtable();
		private bool isLoaded = false;

		public StateContainer(SoftwareLicense storage)
		{
			this.storage = storage;
		}

		#region Internal Members
		public void Flush()
		{
			SaveState();
		}

		/// <summary>
		/// An empty table makes the writer return null, which is stored as a zero-length array so
		/// storage always receives a non-null buffer.
		/// </summary>
		internal bool SaveState()
		{
			byte[] data = ToBytes();
			if (data == null)
			{
				data = new byte[0];
			}

			if (data != null)
			{
				storage.SaveState(data);
			}

			return false;
		}

		/// <summary>
		/// The table is replaced only when stored data is non-empty; with nothing stored, values
		/// keeps what it already holds.
		/// </summary>
		internal void LoadState()
		{
			isLoaded = true;
			byte[] stateData = storage.LoadState();

			if (stateData != null &&
				stateData.Length > 0)
			{
				SetData(stateData);
			}
		}

		internal void Commit()
		{
			SaveState();
		}

		internal void LoadIfNeeded()
		{
			EnsureLoaded();
		}

		internal void Persist()
		{
			SaveState();
		}
		#endregion // end Internal Memebers

		#region Private Members
		private void EnsureLoaded()
		{
			if (!this.isLoaded)
			{
				LoadState();
				this.isLoaded = true;
			}
		}

		/// <summary>
		/// Create the persist data stream
		/// </summary>
		/// <returns></returns>
		private byte[] ToBytes()
		{
			StateWriter writer = new StateWriter();

			// Each entry writes its key and then its value, so the stream is a flat key, value
			// sequence that SetData pairs back up.
			foreach (string key in values.Keys)
			{
				// key can't be null
				writer.WriteValue(key.ToString());

				object value = values[key];
				writer.WriteValue(value == null ? null :
					value.ToString());
			}

			return writer.ToBytes();
		}

		/// <summary>
		/// Load existing data into the in-memory hash table
		/// </summary>
		/// <param name="data"></param>
		private void SetData(byte[] data)
		{
			// put all the existing data into the hash table for the lookup
			values.Clear();

			if (data != null)
			{
				string pair = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

				System.Collections.ArrayList items
					= SplitEscaped(pair);

				// we expect even numbers
				for (int i = 0; i < items.Count; i += 2)
				{
					// Items are read in pairs, and a later duplicate key overwrites an earlier
					// one.
					values[items[i]] = items[i + 1];
				}
			}
		}

		/// <summary>
		/// Build an array list from the serialized pair, 
		/// if element is null, it was either string.Empty or reference to the element was null
		/// To differentiate between these two, a '!' symbol is used in place on string.Empty
		/// and a "~!" symbol for a real '!'
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		internal static System.Collections.ArrayList SplitEscaped(string text)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();

			if (text != null &&
				text.Length != 0)
			{
				int position = 0;
				int start = 0; // the start of the next starting range
				int next; // the next '`' 

				// A delimiter at the very end leaves position at text.Length, so the loop stops
				// without adding an empty trailing item.
				while (position < text.Length)
				{
					next = text.IndexOf('`', position);
					if (next == -1)
					{
						string remainder = text.Substring(position, text.Length - position);
						remainder = EncodingHelpers.UnescapeBacktick(remainder);
						items.Add(remainder);
						break;
					}

					// Keeps text[next - 1] in range when the delimiter is the first character.
					if (next > 0)
					{
						if (text[next - 1] == '~')
						{
							// we found '~`', which is not the delimeter, just skip it
							position = next + 1;
							continue;
						}
					}

					// Two delimiters in a row mean the writer saw a null value, so null is
					// restored rather than an empty string.
					if (next == start)
					{
						items.Add(null);
					}
					else
					{
						string item = text.Substring(start, next - start);
						item = EncodingHelpers.UnescapeBacktick(item);

						// Reverses WriteValue's marks: "!" stands for an empty string and "~!" for
						// a literal "!".
						if (item == "!")
						{
							item = string.Empty;
						}
						else if (item == "~!")
						{
							item = "!";
						}

						items.Add(item);
					}

					position = next + 1;
					start = position;
				}

				return items;
			}
			else
			{
				return items;
			}
		}
		#endregion
	}
	#endregion // end Internal Classes

	#region StateWriter
	/// <summary>
	/// Writes a series of string values into a delimited byte stream
	/// </summary>
	internal sealed class StateWriter
	{
		internal System.IO.MemoryStream stream;
		internal byte[] cachedBytes;

		internal byte[] scratchBuffer = new byte[200];

		internal StateWriter()
		{
			stream = new System.IO.MemoryStream();
		}

		private static byte[] delimiterBytes = System.Text.Encoding.UTF8.GetBytes(EncodingHelpers.BacktickMarker);
		private static byte[] emptyIndicatorBytes = System.Text.Encoding.UTF8.GetBytes("!");

		internal void WriteValue(string value)
		{
			if (value == null)
			{
				stream.Write(delimiterBytes, 0, delimiterBytes.Length);
				return;
			}
			else if (value.Length == 0)
			{
				stream.Write(emptyIndicatorBytes, 0, emptyIndicatorBytes.Length);
				stream.Write(delimiterBytes, 0, delimiterBytes.Length);
				return;
			}

			if (value.Length == 1 &&
				value == "!")
			{
				// need to escape '!' because it has special meaning
				value = "~!";
			}

			value = EncodingHelpers.EscapeBacktick(value);

			// The buffer grows to the larger of the need and double its size, e.g. 300 bytes
			// against 200 allocates 400.
			int byteCount = System.Text.Encoding.UTF8.GetByteCount(value);

			// do we need to expand the buffer?
			if (byteCount > scratchBuffer.Length)
			{
				// alloc 2X additional to try and limit reallocs
				scratchBuffer = new byte[System.Math.Max(
					byteCount, scratchBuffer.Length * 2)];
			}

			int written = System.Text.Encoding.UTF8.GetBytes(value,
				0, value.Length, scratchBuffer, 0);

			stream.Write(scratchBuffer, 0, written);
			stream.Write(delimiterBytes, 0, delimiterBytes.Length);
		}

		/// <summary>
		/// The first result is cached, so values written afterwards are not included. Returns null
		/// when nothing was written.
		/// </summary>
		internal byte[] ToBytes()
		{
			if (cachedBytes != null)
			{
				return cachedBytes;
			}

			// nothing was written
			if (stream.Position == 0)
			{
				return null;
			}

			cachedBytes = stream.ToArray();
			return cachedBytes;
		}

		internal void SetData(byte[] data)
		{
			cachedBytes = data;
		}
	}
	#endregion // end StateWriter
}
