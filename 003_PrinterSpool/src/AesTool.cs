/*
 * Encrypts a string with AES under a key read from application settings and returns Base64 text;
 * the two methods differ only in which setting supplies the key.
 */
using System;
using System.Security.Cryptography;
// Requires reference to System.Runtime.Serialization
using System.Text;
using System.IO;
using log4net;
namespace PrinterSpool
{
    public class AesTool
    {
        public static string Encrypt(string toEncrypt)
        {

            // The setting's UTF-8 bytes are the key itself, so they must total 16, 24 or 32 bytes
            // or assigning Key throws.
            var key = Encoding.UTF8.GetBytes(System.Configuration.ConfigurationManager.AppSettings["AesKey"]);
            var toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            var rDel = Aes.Create("AES");
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Key = key;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            // Default PKCS7 padding fills the last block: a 5-byte input becomes 16 bytes, which
            // encode to 24 Base64 characters.
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            // Only '+' becomes '-', while '/' and '=' stay, so '-' must be mapped back before
            // Base64 decoding.
            return Convert.ToBase64String(resultArray, 0, resultArray.Length).Replace("+", "-");
        }
        public static string EncryptLocal(string toEncrypt)
        {

            // Same steps as Encrypt, keyed by the AesLocalKey setting instead.
            var key = Encoding.UTF8.GetBytes(System.Configuration.ConfigurationManager.AppSettings["AesLocalKey"]);
            var toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            var rDel = Aes.Create("AES");
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Key = key;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length).Replace("+", "-");
        }
    }
}
