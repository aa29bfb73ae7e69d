using System.Linq;

namespace IxvoZa.Planos.Dentista
{
    public static class Utils
    {
        /// <summary>
        /// A strong password has at least 8 characters, with a lowercase and an uppercase letter,
        /// a digit and a special character.
        /// </summary>
        public static bool VerificaSenhaForte(string senha)
        {
            return !string.IsNullOrEmpty(senha) && senha.Length >= 8
                && senha.Any(char.IsLower) && senha.Any(char.IsUpper)
                && senha.Any(char.IsDigit) && senha.Any(c => !char.IsLetterOrDigit(c));
        }
    }
}
