// Stand-in for the maker's Criptografia library, which cannot be had: AES (CBC, PKCS7) with the
// caller's key and IV, the cipher handed out as Base64 text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Criptografia
{
    public class Seguranca
    {
        public string encryptStringToBytes_AES(string plainText, byte[] Key, byte[] IV)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string decryptStringFromBytes_AES(byte[] cipherText, byte[] Key, byte[] IV)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
            }
        }
    }
}
