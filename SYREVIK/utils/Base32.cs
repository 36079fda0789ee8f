/*
 * Encodes bytes as base32 text with the alphabet below.
 */
using System.Text;

namespace utils
{
    public class Base32
    {
        const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// RFC 4648 base32: five bits a character, most significant first, padded with "=" to a
        /// multiple of eight characters.
        /// </summary>
        public static string ToBase32String(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                // Bits shifted past bit 31 are lost, which is harmless: only the low `bits` bits,
                // at most 12, are ever read.
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(ALPHABET[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
            {
                // Leftover bits are zero-filled on the right: "f" (0x66) gives M from 01100, then
                // Y from 110 padded to 11000, and six "=" make "MY======".
                sb.Append(ALPHABET[(buffer << (5 - bits)) & 31]);
            }
            while (sb.Length % 8 != 0)
            {
                sb.Append('=');
            }
            return sb.ToString();
        }
    }
}
