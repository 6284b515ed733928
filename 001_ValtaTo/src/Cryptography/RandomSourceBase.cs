/*
 * Holds a cryptographic random number generator and a strength value, both checked once in the
 * constructor and read-only afterward.
 */
using System;
using System.Security.Cryptography;

namespace Cryptography {
    internal class RandomSourceBase {
        /// <summary>
        /// Rejects a null generator and any strength below 1, so every instance, including
        /// subclasses, holds a generator and a strength of at least 1.
        /// </summary>
        internal RandomSourceBase(RNGCryptoServiceProvider random, int strength) {
            if (random == null) {
                throw new ArgumentNullException("random");
            }
            if (strength < 1) {
                throw new ArgumentException("strength must be a positive value", "strength");
            }
            this.random = random;
            this.strength = strength;
        }

        internal RNGCryptoServiceProvider Random {
            get {
                return this.random;
            }
        }

        internal int Strength {
            get {
                return this.strength;
            }
        }

        private readonly RNGCryptoServiceProvider random;

        private readonly int strength;
    }
}
