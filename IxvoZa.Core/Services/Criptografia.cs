using System;
using System.Security.Cryptography;
using System.Text;

namespace IxvoZa.Core.Services
{
    public static class Criptografia
    {
        // SHA-256 of the UTF-8 text in Base64; the portal stand-in applies the same function.
        public static string EncriptarInterno(string texto)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? "")));
        }
    }
}
