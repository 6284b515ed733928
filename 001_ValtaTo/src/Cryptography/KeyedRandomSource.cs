/*
 * Extends RandomSourceBase with a key and a round count. Both are fixed at construction and
 * read-only afterward, and the base constructor validates the generator and strength first.
 */
using System.Security.Cryptography;

namespace Cryptography
{
	internal sealed class KeyedRandomSource : RandomSourceBase

	{

		internal KeyedRandomSource(KeyMaterial key, RNGCryptoServiceProvider random, int strength, int rounds)

			: base(random, strength)
		{
			this.key = key;

			this.rounds = rounds;

		}

		internal KeyMaterial Key

		{

			get
			{

				return this.key;

			}

		}

		internal int Rounds

		{

			get
			{

				return this.rounds;

			}

		}

		private readonly KeyMaterial key;

		private readonly int rounds;
	}
}
