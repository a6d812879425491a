/*
 * Wraps Criptografia.Seguranca with one fixed key and IV so strings can be encrypted and
 * decrypted. Decryption expects Base64 input.
 */
using System;
using System.Text;

namespace Controlador.Infra
{
    public class CriptografiaService
    {
        private Criptografia.Seguranca Criptografia = new Criptografia.Seguranca();
        private byte[] Key = Encoding.ASCII.GetBytes("PLACEHOLDER_KEY_32_BYTES_0000000");
        private byte[] IV = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");

        public string ObterStringDesencriptada(string dado) 
        { 
            return Criptografia.decryptStringFromBytes_AES(Convert.FromBase64String(dado), Key, IV); 
        }

        public string ObterStringEncriptada(string dado) 
        { 
            return Criptografia.encryptStringToBytes_AES(dado, Key, IV); 
        }
    }
}
