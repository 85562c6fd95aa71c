using System;
using System.Text;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class CrossSolutionCommon
    {
        /// <summary>
        /// Reverses the characters of a string.
        /// </summary>
        public static string Reverse(string value)
        {
            char[] characters = value.ToCharArray();
            Array.Reverse(characters);
            return new string(characters);
        }

        /// <summary>
        /// Swaps the two characters of each pair in a string, e.g. "90ea" becomes "09ae".
        /// </summary>
        public static string PairwiseReverse(string value)
        {
            StringBuilder reversed = new StringBuilder(value.Length);
            for (int i = 0; i + 1 < value.Length; i += 2)
            {
                reversed.Append(value[i + 1]).Append(value[i]);
            }
            return reversed.ToString();
        }
    }
}
