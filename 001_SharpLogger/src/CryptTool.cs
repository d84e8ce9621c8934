/*
 * Turns log text into Base64 TripleDES ciphertext and back, deriving the cipher key from the MD5
 * hash of a password string. Encrypt caps a message at BlockLength plus 50 characters and passes
 * it to EncryptBlock, and Decrypt reverses EncryptBlock. All three methods catch their own
 * exceptions and return text instead of throwing, and they report failures through Log.Error.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// --------------------------------------------------------------------- 
// CryptTool.cs 
// --------------------------------------------------------------------- 

namespace SharpLogger
{
    /// <summary>
    /// Encrypts and decrypts log text with TripleDES.
    /// </summary>
    public static class CryptTool
    {
        /// <summary>
        /// Reverses EncryptBlock with the same MD5-derived 16-byte key and ECB mode, then decodes
        /// Base64 and UTF-16, so only strings made with the same key come back readable. Any
        /// failure, such as bad Base64 or a wrong key breaking the padding, is logged and returned
        /// as an error sentence instead of an exception.
        /// </summary>
        public static string Decrypt(string strEncrypted, string strKey)
        {
            try
            {
                Byte[] inputByteArray;
                using (var TPDES = new TripleDESCryptoServiceProvider())
                using (var hashMD5 = new MD5CryptoServiceProvider())
                {
                    byte[] keyArray = hashMD5.ComputeHash(Encoding.ASCII.GetBytes(strKey));
                    TPDES.Key = keyArray;
                    TPDES.Mode = CipherMode.ECB;
                    inputByteArray = Convert.FromBase64String(strEncrypted);

                    using (ICryptoTransform decryptor = TPDES.CreateDecryptor())
                    {
                        return Encoding.Unicode.GetString(
                            decryptor.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("-NotEncrypted-Error in Encrypt. Exception:" + e.ToString());
                return "Wrong Input in Decrypt. " + e.Message;
            }
        }

        public static string Encrypt(string strToEncrypt, string strKey)
        {
            if (strToEncrypt == null) return "";

            string encryptedRes = "";
            int startPos = 0;
            try
            {
                string curStrInput;
                // With the default BlockLength of 256, input of up to 306 characters is encrypted
                // whole. A 400-character string becomes its first 306 characters plus six dots,
                // 312 in all.
                if (startPos + BlockLength + 50 >= strToEncrypt.Length)
                    curStrInput = strToEncrypt.Substring(startPos);
                else
                {
                    curStrInput = strToEncrypt.Substring(startPos, BlockLength + 50);
                    curStrInput += "......"; // add tag for the overaged log message...
                }

                encryptedRes += EncryptBlock(curStrInput, strKey);
            }
            catch (Exception e)
            {
                // EncryptBlock catches its own exceptions, so only the truncation step can land
                // here, and the empty result is returned.
                Log.Error("-NotEncrypted-Error in Encrypt. Exception:" + e.ToString());
            }
            return encryptedRes;
        }

        public static string EncryptBlock(string strToEncrypt, string strKey)
        {
            try
            {
                using (var TPDES = new TripleDESCryptoServiceProvider())
                using (var hashMD5 = new MD5CryptoServiceProvider())
                {
                    byte[] TPDESKey = hashMD5.ComputeHash(Encoding.ASCII.GetBytes(strKey));
                    TPDES.Key = TPDESKey;
                    TPDES.Mode = CipherMode.ECB;
                    // Encoding.Unicode gives two bytes per character. So 10 characters become 20
                    // bytes, are padded to 24 for the 8-byte cipher block, and show as 32 Base64
                    // characters.
                    byte[] bytesToEncrypt = Encoding.Unicode.GetBytes(strToEncrypt);
                    using (ICryptoTransform encryptor = TPDES.CreateEncryptor())
                    {
                        return Convert.ToBase64String(encryptor.TransformFinalBlock(bytesToEncrypt, 0,
                            bytesToEncrypt.Length));
                    }
                }
            }
            catch (Exception e)
            {
                // Log.Error encrypts its line too: when that fails as well, the failure is not reported again.
                if (!reportingEncryptError)
                {
                    reportingEncryptError = true;
                    try
                    {
                        Log.Error("-NotEncrypted-Error in EncryptBlock. Exception:" + e.ToString());
                    }
                    finally
                    {
                        reportingEncryptError = false;
                    }
                }
                // On failure the returned text holds the input as given rather than ciphertext.
                return "Wrong Input passed to EncryptBlock. The input is: " + strToEncrypt + " and the ec is " +
                       e.Message;
            }
        }


        /// <summary>
        /// This value is public and mutable, and Log also uses it as the size of the pieces a line
        /// is split into, so changing it affects both classes.
        /// </summary>
        public static int BlockLength = 256;

        /// <summary>
        /// Each thread has its own flag, so a failure on one thread never silences error reporting
        /// on another.
        /// </summary>
        [ThreadStatic]
        private static bool reportingEncryptError;
    }
}
