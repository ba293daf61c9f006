/*
 * RFC 1321 MD5: the phone has no System.Security.Cryptography.MD5.
 */
using System;

namespace CloudTaobao
{
    internal static class MD5
    {
        static readonly int[] S = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
        static readonly uint[] T = new uint[64];

        static MD5()
        {
            // T[i] = floor(2^32 * |sin(i + 1)|)
            for (int i = 0; i < 64; i++)
                T[i] = (uint)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
        }

        public static byte[] GetHash(byte[] input)
        {
            // 补位：0x80，若干个0，再加8字节小端的位长度，总长为64的倍数
            int len = input.Length, n = ((len + 8) / 64 + 1) * 64;
            byte[] m = new byte[n];
            Array.Copy(input, m, len);
            m[len] = 0x80;
            ulong bits = (ulong)len * 8;
            for (int i = 0; i < 8; i++)
                m[n - 8 + i] = (byte)(bits >> (8 * i));

            ABCDStruct h = new ABCDStruct { A = 0x67452301, B = 0xefcdab89, C = 0x98badcfe, D = 0x10325476 };
            uint[] x = new uint[16];
            for (int o = 0; o < n; o += 64)
            {
                for (int i = 0; i < 16; i++)
                    x[i] = ToUInt(m, o + i * 4);
                uint a = h.A, b = h.B, c = h.C, d = h.D;
                for (int i = 0; i < 64; i++)
                {
                    uint f;
                    int g;
                    // Each round of 16 steps has its own mixing function and message word order:
                    // e.g. i = 17 is round 1 with g = (85 + 1) & 15 = 6.
                    switch (i >> 4)
                    {
                        case 0: f = (b & c) | (~b & d); g = i; break;
                        case 1: f = (d & b) | (~d & c); g = (5 * i + 1) & 15; break;
                        case 2: f = b ^ c ^ d; g = (3 * i + 5) & 15; break;
                        default: f = c ^ (b | ~d); g = (7 * i) & 15; break;
                    }
                    uint t = a + f + T[i] + x[g];
                    int r = S[(i >> 4) * 4 + (i & 3)];
                    // Registers shift one place per step; t was computed from the old a, and uint
                    // additions wrap modulo 2^32.
                    a = d;
                    d = c;
                    c = b;
                    b += (t << r) | (t >> (32 - r));
                }
                // Each 64-byte block's result is added onto the running state, which then carries
                // into the next block.
                h.A += a;
                h.B += b;
                h.C += c;
                h.D += d;
            }

            byte[] result = new byte[16];
            uint[] w = { h.A, h.B, h.C, h.D };
            // The digest is A, B, C and D in that order, each written low byte first.
            for (int i = 0; i < 16; i++)
                result[i] = (byte)(w[i / 4] >> (8 * (i % 4)));
            return result;
        }

        /// <summary>
        /// Reads four bytes as one little-endian word; the cast to uint keeps the top bit that the
        /// shift by 24 puts in the int's sign.
        /// </summary>
        static uint ToUInt(byte[] m, int o)
        {
            return (uint)(m[o] | m[o + 1] << 8 | m[o + 2] << 16 | m[o + 3] << 24);
        }
    }
}
