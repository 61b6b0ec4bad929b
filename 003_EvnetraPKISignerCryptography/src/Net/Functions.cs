using System;

namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class Functions
    {
        /// <summary>
        /// Obtains the byte length of a string value.
        /// </summary>
        /// <param name="normalVal">String from which the length will be calculated</param>
        public static int GetByteLen(string normalVal)
        {
            // Counts one to six bytes per char by UTF-8 style ranges; a C# char is at most 65535,
            // so only 1, 2 or 3 are reached, and each half of a surrogate pair counts 2, giving the
            // pair's 4. For example "Ñ" gives 2.
            int intValBytesLen = 0;
            // Throws on a null string.
            for (int i = 0; i < normalVal.Length; i++)
            {
                char ch = normalVal[i];
                intValBytesLen +=
                ch < 128 ? 1 :
                ch < 2048 ? 2 :
                char.IsSurrogate(ch) ? 2 :
                ch < 65536 ? 3 :
                ch < 2097152 ? 4 :
                ch < 67108864 ? 5 :
                ch < 2147483648 ? 6 :
                -15000; // in fact, the actual documented char size range stops at 4, but who knows what the future might value?
            }

            return intValBytesLen;
        }

        /// <summary>
        /// Some representational values (like byte tag or len values = HEX) are expected to have 2 chars. If there's only one char, we complete it with a
        /// zero left padding and optionally add a space at the end.
        /// </summary>
        /// <param name="value">Value to be 'filled-up'</param>
        /// <param name="addSpace">Wether or not to add a space char at the end</param>
        public static string TwoDigitsHex(string value, bool addSpace)
        {
            if (value.Length < 2) value = "0" + value; // if hex is 1 char (Ie: "A"), add "0" left padding (Ie: "0A")
            if (addSpace) value = value.Trim() + " "; // add space between hex values
            return value;
        }

        /// <summary>
        /// Returns the UTF-8 bytes as uppercase hex with a trailing space after each byte. For
        /// example "A" gives "41 ".
        /// </summary>
        public static string StringToHex(string tmp)
        {
            string hexBytes = "";
            byte[] bytesTmp = System.Text.Encoding.UTF8.GetBytes(tmp);

            // recorremos los bytes UTF-8 del string tmp
            for (int i = 0; i < bytesTmp.Length; i++)
            {
                // Bytes below 16 are padded to two digits. For example 10 gives "0A ".
                hexBytes = hexBytes + TwoDigitsHex(decimalToHex(bytesTmp[i]), true);
            }
            return hexBytes;
        }

        /// <summary>
        /// DER length octets as hex, each with a trailing space: one byte below 128, else 81 or 82
        /// and the length in one or two bytes. For example 40 gives "28 " and 300 gives "82 01 2C ".
        /// </summary>
        public static string DerLength(int len)
        {
            if (len < 128) return TwoDigitsHex(decimalToHex(len), true);
            if (len < 256) return "81 " + TwoDigitsHex(decimalToHex(len), true);
            return "82 " + TwoDigitsHex(decimalToHex(len >> 8), true) + TwoDigitsHex(decimalToHex(len & 255), true);
        }

        /// <summary>
        /// Converts a decimal value to its HEX representation
        /// </summary>
        /// <param name="d">Decimal value</param>
        /// <returns>String representing the HEX value of the decimal parameter</returns>
        public static string decimalToHex(int d)
        {
            // Uppercase hex with no padding. For example 10 gives "A" and 300 gives "12C".
            return d.ToString("X");
        }

    }
}
