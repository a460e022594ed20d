using System;
using System.Security.Cryptography;
using System.Text;

namespace JalridorComUtils
{
    // Segredos guardados em Tbc_Config: Base64 de IV (16 bytes) + AES-256-CBC (PKCS7),
    // com a chave SHA-256 do texto da chave.
    public class CSSL
    {
        public string Decrypt(string texto, string chave)
        {
            byte[] dados = Convert.FromBase64String(texto);
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(chave));
                byte[] iv = new byte[16];
                Array.Copy(dados, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(dados, 16, dados.Length - 16));
                }
            }
        }
    }
}
