/*
 * Encrypts and decrypts byte arrays with TripleDES in ECB mode and PKCS7 padding, using a new
 * provider configured with the stored key for each call.
 */
using System.Security.Cryptography;

namespace Common
{
    /// <summary>
    /// TripleDES (ECB, PKCS7) with a given key
    /// </summary>
    public class TripleDESWrapper
    {
        /// <summary>
        /// Must be a key length TripleDES accepts (16 or 24 bytes), or setting Key in Create
        /// throws.
        /// </summary>
        byte[] key;

        public TripleDESWrapper(byte[] key)
        {
            this.key = key;
        }

        /// <summary>
        /// PKCS7 always adds padding, so 5 bytes give 8 and 8 bytes give 16.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (TripleDES tdes = Create())
            using (ICryptoTransform transform = tdes.CreateEncryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Throws on input that is not whole 8-byte blocks or has bad padding.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            using (TripleDES tdes = Create())
            using (ICryptoTransform transform = tdes.CreateDecryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        TripleDES Create()
        {
            TripleDES tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = key;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
