/*
 * Checks an 11-character container code: the first ten characters are mapped to values, weighted
 * by powers of two and summed, and that sum modulo 11, then modulo 10, must equal the final digit.
 */
using System;

namespace TALDEVAN.Tools
{
    public static class ContainerValidator
    {
        /// <summary>
        /// A character's value is its index; the question marks skip 11, 22 and 33, so A is 10, B
        /// is 12 and L is 23.
        /// </summary>
        private const string CharCode = "0123456789A?BCDEFGHIJK?LMNOPQRSTU?VWXYZ";

        public static bool IsValid(string containerCode)
        {
            containerCode = containerCode?.ToUpper().Trim().Replace(" ", String.Empty);

            if (String.IsNullOrEmpty(containerCode) || containerCode.Length != 11)
                return false;

            var sum = 0;

            for (var i = 0; i < 10; i++)
            {
                var character = containerCode.Substring(i, 1);
                var charValue = character == "?" ? -1 : CharCode.IndexOf(character, StringComparison.Ordinal);

                if (charValue < 0)
                    return false;

                charValue = charValue * (int)(Math.Pow(2, i));

                sum = sum + charValue;
            }

            sum = sum % 11;
            sum = sum % 10;
            return Int32.TryParse(containerCode.Substring(10, 1), out var checkDigit) && checkDigit == sum;
        }
    }
}
