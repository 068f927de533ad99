using System;
using System.Text;
using System.Security.Cryptography;

namespace JaldeLor
{
    public class Crypto
    {
        /// <summary>
        /// Encrypt and Decrypt derive the key the same way, so text encrypted with one useHashing
        /// value decrypts only when the same value is passed back.
        /// </summary>
        private static string key = "ENCRYPTION_KEY_PLACEHOLDER";
         public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
            if (useHashing)
            {
                //if hashing was used get the hash code with regards to your key
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // The MD5 digest is 16 bytes, which TripleDES accepts as a two-part key, so any
                // key string works on this path.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                //release any resource held by the MD5CryptoServiceProvider
                hashmd5.Clear();

            }
            else
                //if hashing was not implemented get the byte code of the key
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            //set the secret key for the tripleDES algorithm
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // Without hashing, the raw UTF-8 key must be exactly 16 or 24 bytes, or setting Key
            // throws.
            tdes.Key = keyArray;
            //mode of operation. there are other 4 modes. We choose ECB(Electronic code Book)
            tdes.Mode = CipherMode.ECB;
            //padding mode(if any extra byte added)
            tdes.Padding = PaddingMode.PKCS7;

            // PKCS7 always adds padding, so even an empty string encrypts to one full 8-byte
            // block.
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            //transform the specified region of bytes array to resultArray
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            //Release resources held by TripleDes Encryptor
            tdes.Clear();
            //Return the encrypted data into unreadable string format
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// DeCrypt a string using dual encryption method. Return a DeCrypted clear string
        /// </summary>
        /// <param name="cipherString">encrypted string</param>
        /// <param name="useHashing">Did you use hashing to encrypt this data? pass true is yes</param>
        /// <returns></returns>
        public static string Decrypt(string cipherString, bool useHashing)
        {
             byte[] keyArray;
             // Throws FormatException when cipherString is not valid Base64.
             byte[] toEncryptArray = Convert.FromBase64String(cipherString);
             if (useHashing)
             {
                 MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                 keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                 hashmd5.Clear();
             }
             else
                 keyArray = UTF8Encoding.UTF8.GetBytes(key);

             TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
             tdes.Key = keyArray;
             tdes.Mode = CipherMode.ECB;
             tdes.Padding = PaddingMode.PKCS7;

             ICryptoTransform cTransform = tdes.CreateDecryptor();
             // With a mismatched key or useHashing flag, the padding check usually fails and
             // throws CryptographicException.
             byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
             tdes.Clear();
             return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
