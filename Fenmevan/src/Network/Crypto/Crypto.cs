using System;
using System.Text;

namespace Fenmevan.Network.Crypto
{
    /// <summary>
    /// A keyed XOR stream: the bytes are XORed with a sequence drawn from the key, so encrypting
    /// twice with the same key gives back the original. It hides the session handshakes and the
    /// saved password.
    /// </summary>
    public class Crypto
    {
        int _key;

        public Crypto(int key)
        {
            _key = key;
        }

        public void Encrypt(byte[] data, int offset, int count)
        {
            unchecked
            {
                uint state = (uint)_key;
                for (int i = offset; i < offset + count; i++)
                {
                    state = state * 1103515245 + 12345;
                    data[i] ^= (byte)(state >> 16);
                }
            }
        }

        /// <summary>
        /// Returns the encrypted UTF-8 bytes of text as base64.
        /// </summary>
        public string Encrypt(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            Encrypt(data, 0, data.Length);
            return Convert.ToBase64String(data);
        }

        public string Decrypt(string text)
        {
            var data = Convert.FromBase64String(text);
            Encrypt(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }
    }
}
