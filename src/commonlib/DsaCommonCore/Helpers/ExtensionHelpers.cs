/*
 * Helpers that format version parts, cut strings to a maximum length and strip line breaks; the
 * two string helpers return null for null input.
 */
using System.Linq;
using System.Text;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Joins the parts with dots: {1,2,3} first builds 1.2.3. and the last step drops the
        /// trailing dot, giving 1.2.3. Null or empty input returns an empty string.
        /// </summary>
        public static string ToVersionString(this int[] value)
        {
            return (value == null || value.Length == 0) ? string.Empty :
                value.Aggregate(new StringBuilder(),
                    (sb, element) => sb.AppendFormat("{0}.", element),
                    sb => sb.Remove(sb.Length - 1, 1).ToString());
        }

        /// <summary>
        /// Null stays null because a lifted comparison with null is false; a negative length makes
        /// Substring throw.
        /// </summary>
        public static string Truncate(this string value, int length)
        {
            return value?.Length > length ? value.Substring(0, length) : value;
        }

        public static string RemoveNewLines(this string value)
        {
            return value?.Replace(System.Environment.NewLine, string.Empty).
                Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

    }
}
