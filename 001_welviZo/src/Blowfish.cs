using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace blowfish
{
    /// <summary>
    /// Blowfish (ECB, zero padded) over UTF-8 text, the cipher text written as upper case hex;
    /// and Base64 over UTF-8 text. The cipher itself is BouncyCastle's.
    /// </summary>
    public class Blowfish
    {
        private byte[] m_key;

        public void SetBlowfishKey(string key)
        {
            m_key = Encoding.UTF8.GetBytes(key);
        }

        public string EncryptBlowfish(string plain)
        {
            byte[] data = Encoding.UTF8.GetBytes(plain);
            Array.Resize(ref data, (data.Length + 7) / 8 * 8);
            return BitConverter.ToString(Run(true, data)).Replace("-", "");
        }

        /// <summary>The plain text, or an empty string where the input is no cipher text of this key.</summary>
        public string DecryptBlowfish(string cipher)
        {
            try
            {
                if (string.IsNullOrEmpty(cipher) || cipher.Length % 16 != 0)
                    return "";
                byte[] data = new byte[cipher.Length / 2];
                for (int i = 0; i < data.Length; i++)
                    data[i] = Convert.ToByte(cipher.Substring(2 * i, 2), 16);
                return new UTF8Encoding(false, true).GetString(Run(false, data)).TrimEnd('\0');
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string EncodeStr64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public string DecodeStr64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        private byte[] Run(bool encrypt, byte[] data)
        {
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(m_key));
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i += 8)
                engine.ProcessBlock(data, i, result, i);
            return result;
        }
    }
}
