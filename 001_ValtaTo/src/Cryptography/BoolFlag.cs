/*
 * Wraps one boolean as a FlagBase; it is set once in the constructor and only read back through
 * IsEnabled.
 */
namespace Cryptography
{
    internal class BoolFlag : FlagBase
    {
        private readonly bool isEnabled;
        internal BoolFlag(bool isEnabled)
        {
            this.isEnabled = isEnabled;
        }

        internal bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
        }
    }
}
