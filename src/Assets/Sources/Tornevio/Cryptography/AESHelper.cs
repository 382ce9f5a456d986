/*
 * Wraps a Rijndael cipher in CBC mode with zero padding to encrypt bytes or strings and to decrypt
 * back to strings, taking the key and IV as raw bytes or hex strings. GetAlgorithm builds the
 * cipher on first use from the stored key and IV and caches it for every later call until Dispose
 * releases it; a call after Dispose builds a fresh one. The byte and string encryptors share the
 * cached settings, and the Base64 methods only wrap the byte methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace Tornevio.Cryptography
{
    public class AESHelper : IDisposable
    {
        private byte[]  m_key;
        private byte[]  m_iv;
        private SymmetricAlgorithm m_aes;

        public AESHelper(string key, string iv) : this(HexStr2Bytes(key), HexStr2Bytes(iv))
        {
        }

        public AESHelper(byte[] key, byte[] iv)
        {
            m_key = key;
            m_iv = iv;
        }

        /// <summary>
        /// Reads two hex characters per byte, so "0aFF" gives {0x0A, 0xFF}; an odd trailing
        /// character is dropped, and a non-hex pair makes byte.Parse throw FormatException.
        /// </summary>
        public static byte[] HexStr2Bytes(string str)
        {
            byte[] ret = new byte[str.Length / 2];

            for(int i = 0; i < ret.Length; i++)
            {
                string stri = str.Substring(i * 2, 2);

                ret[i] = byte.Parse(stri, NumberStyles.HexNumber);
            }

            return ret;
        }

        private SymmetricAlgorithm GetAlgorithm()
        {
            if(m_aes == null)
            {
                Rijndael rin = Rijndael.Create();

                // Block size follows the IV length and key size follows the key length, so a
                // 16-byte IV gives 128-bit blocks; a length Rijndael does not support makes these
                // setters throw.
                rin.BlockSize = m_iv.Length * 8;
                rin.KeySize = m_key.Length * 8;
                rin.Key = m_key;
                rin.IV = m_iv;
                rin.Mode = CipherMode.CBC;
                // Zero padding fills the last block with 0x00 and adds nothing when the input is
                // already a block multiple, so 5 bytes encrypt to 16; decryption cannot tell the
                // padding from real trailing zeros.
                rin.Padding = PaddingMode.Zeros;

                m_aes = rin;
            }

            return m_aes;
        }

        public void Dispose()
        {
            if(m_aes != null)
            {
                if(m_aes is IDisposable)
                    ((IDisposable)m_aes).Dispose();

                m_aes = null;
            }
        }

        public byte[] EncryptToBytes(byte[] data)
        {
            var enc = GetAlgorithm();
            var transform = enc.CreateEncryptor(enc.Key, enc.IV);
            byte[] encBytes = null;
            
            // Create the streams used for encryption.
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    // Write all data to the stream.
                    cryptoStream.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block, and ToArray runs before the
                    // CryptoStream is disposed, so the result holds the full ciphertext.
                    cryptoStream.FlushFinalBlock();
                    encBytes = ms.ToArray();
                }
            }

            return encBytes;
        }

        public string EncryptToBase64String(byte[] data)
        {
            byte[] encBytes = EncryptToBytes(data);    

            return Convert.ToBase64String(encBytes);
        }

        public byte[] EncryptStringToBytes(string text)
        {
            var enc = GetAlgorithm();
            var transform = enc.CreateEncryptor(enc.Key, enc.IV);
            byte[] encBytes = null;
            
            // Create the streams used for encryption.
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes it and closes the CryptoStream, which emits the
                    // final block before ms.ToArray reads the ciphertext.
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        // Write all data to the stream.
                        streamWriter.Write(text);
                    }

                    encBytes = ms.ToArray();
                }
            }

            return encBytes;
        }

        public string EncryptStringToBase64String(string text)
        {
            byte[] encBytes = EncryptStringToBytes(text);    

            return Convert.ToBase64String(encBytes);
        }

        public string DecryptStringFromBytes(byte[] encryptedText)
        {
            var enc = GetAlgorithm();
            var transform = enc.CreateDecryptor(enc.Key, enc.IV);
            string text = string.Empty;
            
            using (MemoryStream ms = new MemoryStream(encryptedText))
            {
                using (CryptoStream cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                {
                    using (StreamReader streamReader = new StreamReader(cryptoStream))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        text = streamReader.ReadToEnd().TrimEnd('\0');
                    }
                }
            }

            return text;
        }

        public string DecryptStringFromBase64String(string base64String)
        {
            byte[] encryptedText = Convert.FromBase64String(base64String);

            return DecryptStringFromBytes(encryptedText);
        }
    }
}
