/*
 * Finds repeats of three or more bytes through a hash table of recent positions and writes them as
 * back references; all other bytes go out in literal runs. Compress scans greedily and skips every
 * position inside a match. Decompress replays the tokens into a buffer sized from the stored
 * length.
 */
using System;
using System.IO;

namespace FENREREN.Lib.CLZF2
{
    /// <summary>
    /// LZF-style compression. Output: the input length (4 bytes, little endian), then tokens. A
    /// control byte below 32 starts a run of (control + 1) literal bytes; any other control byte
    /// is a back reference: length (control >> 5) + 2, with 7 meaning one extra length byte
    /// follows, and distance ((control &amp; 31) &lt;&lt; 8 | next byte) + 1.
    /// </summary>
    public static class CLZF2
    {
        private const int HASH_BITS = 14;
        private const int MAX_LITERAL = 32;
        /// <summary>
        /// A back reference can reach at most 8192 bytes back, the range of its 13 distance bits: 5
        /// in the control byte and 8 after it.
        /// </summary>
        private const int MAX_OFFSET = 1 << 13;
        /// <summary>
        /// The longest match is 264 bytes: it gives code 262, and 262 - 7 = 255 still fits in the
        /// extra length byte.
        /// </summary>
        private const int MAX_REF = (1 << 8) + (1 << 3);

        public static byte[] Compress(byte[] input)
        {
            MemoryStream output = new MemoryStream();
            output.Write(BitConverter.GetBytes(input.Length), 0, 4);
            int[] table = new int[1 << HASH_BITS];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = -1;
            }
            int literalStart = 0;
            int pos = 0;
            while (pos + 2 < input.Length)
            {
                uint triple = (uint)(input[pos] << 16 | input[pos + 1] << 8 | input[pos + 2]);
                // Keeps the top 14 bits of the three bytes times a fixed constant as the table
                // slot; each slot keeps only the latest position, so a collision only loses a
                // match.
                int hash = (int)((triple * 2654435761u) >> (32 - HASH_BITS));
                int candidate = table[hash];
                table[hash] = pos;
                int distance = pos - candidate - 1;
                if (candidate >= 0 && distance < MAX_OFFSET && input[candidate] == input[pos]
                    && input[candidate + 1] == input[pos + 1] && input[candidate + 2] == input[pos + 2])
                {
                    int length = 3;
                    int maxLength = Math.Min(MAX_REF, input.Length - pos);
                    while (length < maxLength && input[candidate + length] == input[pos + length])
                    {
                        length++;
                    }
                    WriteLiterals(output, input, literalStart, pos);
                    // For example, a 5-byte match 301 bytes back has distance 300 and code 3, and
                    // is written as (3 << 5) | 1 = 97, then 300 & 255 = 44.
                    int code = length - 2;
                    if (code < 7)
                    {
                        output.WriteByte((byte)((code << 5) | (distance >> 8)));
                    }
                    else
                    {
                        // For code 7 or more, the top bits hold 7 and an extra byte holds the
                        // rest; a 20-byte match has code 18 and extra byte 11.
                        output.WriteByte((byte)((7 << 5) | (distance >> 8)));
                        output.WriteByte((byte)(code - 7));
                    }
                    output.WriteByte((byte)distance);
                    pos += length;
                    literalStart = pos;
                }
                else
                {
                    pos++;
                }
            }
            WriteLiterals(output, input, literalStart, input.Length);
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] input)
        {
            byte[] output = new byte[BitConverter.ToInt32(input, 0)];
            int inPos = 4;
            int outPos = 0;
            while (inPos < input.Length)
            {
                int control = input[inPos++];
                if (control < 32)
                {
                    Buffer.BlockCopy(input, inPos, output, outPos, control + 1);
                    inPos += control + 1;
                    outPos += control + 1;
                    continue;
                }
                int length = control >> 5;
                if (length == 7)
                {
                    length += input[inPos++];
                }
                // Tracing 97, 44: length 3 + 2 = 5 bytes are copied from 256 + 44 + 1 = 301 bytes
                // back.
                int from = outPos - (((control & 31) << 8) | input[inPos++]) - 1;
                // Copying one byte at a time lets a reference overlap its own output, so a short
                // pattern can repeat into a long run.
                for (int i = 0; i < length + 2; i++)
                {
                    output[outPos++] = output[from + i];
                }
            }
            return output;
        }

        private static void WriteLiterals(MemoryStream output, byte[] input, int start, int end)
        {
            while (start < end)
            {
                // Runs are split at 32 bytes: 40 pending bytes become control 31 with 32 bytes,
                // then control 7 with 8 bytes.
                int count = Math.Min(MAX_LITERAL, end - start);
                output.WriteByte((byte)(count - 1));
                output.Write(input, start, count);
                start += count;
            }
        }
    }
}
