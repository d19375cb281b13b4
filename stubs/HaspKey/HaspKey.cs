// Stand-in for the HASP key and its runtime library (a device, not rebuilt): no key is ever present,
// so every request is refused and no feature is granted.
using System;

namespace HaspKey
{
    public enum KeyStatus { Ok, KeyNotFound }

    public static class Key
    {
        /// <summary>Asks the key for one feature; expires gets the end date of its licence.</summary>
        public static KeyStatus Login(int featureId, out DateTime expires)
        {
            expires = DateTime.MinValue;
            return KeyStatus.KeyNotFound;
        }

        /// <summary>The feature numbers that the key holds.</summary>
        public static KeyStatus GetFeatures(out int[] featureIds)
        {
            featureIds = new int[0];
            return KeyStatus.KeyNotFound;
        }
    }
}
