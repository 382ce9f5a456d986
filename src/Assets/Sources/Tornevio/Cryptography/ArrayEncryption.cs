/*
 * XORs a byte array in place with a repeating 16-byte key, given as a CryptoKey or, when none is
 * passed, the built-in default key. Decryption reuses the same routine, because applying the same
 * XOR twice restores the input.
 */
using System;

using UnityEngine;

namespace Tornevio.Cryptography
{
    public static class ArrayEncryption
    {
        public class CryptoKey
        {
            public byte[] Bytes { 
                get; 
                private set; 
            }

            public CryptoKey(byte[] bytes)
            {
                // The unrolled loop in EncryptInplace indexes keyBytes[0..15] directly, so every
                // key must be exactly 16 bytes.
                if(bytes.Length != 16)
                {
                    throw new ArgumentException("Crypto key's bytes array length must be exactly 16");
                }

                Bytes = bytes;
            }
        }

        private static readonly byte[] m_noise = 
        {
            0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00
        };

        private static readonly CryptoKey m_defaultKey = new CryptoKey(m_noise);

        public static CryptoKey DefaultKey
        {
            get { return m_defaultKey; }
        }

        public static void EncryptInplace(this byte[] bytes, CryptoKey key = null)
        {
            var keyBytes = key != null ? key.Bytes : DefaultKey.Bytes;
            // With a 20-byte array, blocks is 1 and subBlock is 4, so bytes 0 to 15 use the whole
            // key and bytes 16 to 19 use key bytes 0 to 3; an empty array is left unchanged.
            int blocks = bytes.Length / keyBytes.Length;
            int subBlock = bytes.Length % keyBytes.Length;
            int pointer = 0;

            while(blocks-- > 0)
            {
                bytes[pointer]      = (byte)(bytes[pointer]      ^ keyBytes[0]);
                bytes[pointer + 1]  = (byte)(bytes[pointer + 1]  ^ keyBytes[1]);
                bytes[pointer + 2]  = (byte)(bytes[pointer + 2]  ^ keyBytes[2]);
                bytes[pointer + 3]  = (byte)(bytes[pointer + 3]  ^ keyBytes[3]);
                bytes[pointer + 4]  = (byte)(bytes[pointer + 4]  ^ keyBytes[4]);
                bytes[pointer + 5]  = (byte)(bytes[pointer + 5]  ^ keyBytes[5]);
                bytes[pointer + 6]  = (byte)(bytes[pointer + 6]  ^ keyBytes[6]);
                bytes[pointer + 7]  = (byte)(bytes[pointer + 7]  ^ keyBytes[7]);
                bytes[pointer + 8]  = (byte)(bytes[pointer + 8]  ^ keyBytes[8]);
                bytes[pointer + 9]  = (byte)(bytes[pointer + 9]  ^ keyBytes[9]);
                bytes[pointer + 10] = (byte)(bytes[pointer + 10] ^ keyBytes[10]);
                bytes[pointer + 11] = (byte)(bytes[pointer + 11] ^ keyBytes[11]);
                bytes[pointer + 12] = (byte)(bytes[pointer + 12] ^ keyBytes[12]);
                bytes[pointer + 13] = (byte)(bytes[pointer + 13] ^ keyBytes[13]);
                bytes[pointer + 14] = (byte)(bytes[pointer + 14] ^ keyBytes[14]);
                bytes[pointer + 15] = (byte)(bytes[pointer + 15] ^ keyBytes[15]);
                // pointer advances by a whole key, so the tail loop starts right after the last
                // full block.
                pointer += keyBytes.Length;
            }

            for(int index = 0; index < subBlock; index++)
            {
                bytes[pointer + index] = (byte)(bytes[pointer + index]  ^ keyBytes[index]);
            }
        }

        /// <summary>
        /// XOR is its own inverse, so calling this with the key that encrypted the array restores
        /// the original bytes.
        /// </summary>
        public static void DecryptInplace(this byte[] bytes, CryptoKey key = null)
        {
            EncryptInplace(bytes, key);
        }
    }
}
