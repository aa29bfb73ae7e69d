/*
 * Holds the logged-in user as returned by authentication and completed at login with branch data.
 * Also holds the records used around login: failed attempts, clinic dentists, branches, server
 * time, password changes and carousel images.
 */
using System;

namespace IxvoZa.Core.Models
{
    public class Usuario
    {
        public string nome { get; set; }
        public string usuario { get; set; }
        public string tokenAutenticacao { get; set; }
        /// <summary>
        /// The session token passed to the branch, dentist and biometrics calls made during login.
        /// </summary>
        public string tokenSessao { get; set; }
        public string email { get; set; }
        public string site { get; set; }
        public string telefone { get; set; }
        public string cpf { get; set; }
        // Only copied by the app: kept as whatever JSON the server sends.
        public object agenda { get; set; }
        public object carteira { get; set; }
        public object planos { get; set; }
        public object listaPlanos { get; set; }
        public int? codigoDependente { get; set; }
        public int? codigoGrauParentesco { get; set; }
        public int? idPlano { get; set; }
        /// <summary>
        /// For the dentist entries built at login, codigoUsuario takes cdFuncionario, nome takes
        /// nmEmpregado and cdCargo is copied.
        /// </summary>
        public int? codigoUsuario { get; set; }
        public DateTime? dataAtualizacao { get; set; }
        /// <summary>
        /// Set at login from the first branch the API returns; trocaFilial is true only when more
        /// than one branch came back.
        /// </summary>
        public int codigoFilial { get; set; }
        public string nomeFilial { get; set; }
        public bool trocaFilial { get; set; }
        /// <summary>
        /// Filled only when eligibility is enabled in the app settings; otherwise it stays false.
        /// </summary>
        public bool biometriaFacialFilial { get; set; }
        public bool isClinica { get; set; }
        public int cdCargo { get; set; }
    }

    public class UsuarioClinica : Usuario { }

    public class LoginClinica { }

    /// <summary>
    /// Failed logins of one login, and the time its lock-out ends.
    /// </summary>
    public class TentativaLogin
    {
        public string login { get; set; }
        /// <summary>
        /// Rises by one with each failed login and returns to 0 when a lock-out is set.
        /// </summary>
        public int quantidade { get; set; }
        public DateTime? dataBloqueio { get; set; }
    }

    /// <summary>
    /// Each record is copied into a Usuario for the session's dentist list.
    /// </summary>
    public class LoginDentistaClinica
    {
        public int cdFuncionario { get; set; }
        public string nmEmpregado { get; set; }
        public int cdCargo { get; set; }
    }

    public class Dentista
    {
        public int cdFuncionarioCargo { get; set; }
    }

    public class Filial
    {
        public int id { get; set; }
        public string nome { get; set; }
    }

    public class Clinica
    {
        public int id { get; set; }
        public string nome { get; set; }
    }

    public class DataHoraServidor
    {
        public DateTime? DataHoraAtual { get; set; }
    }

    public class EsqueciMinhaSenha
    {
        public string Message { get; set; }
        public string Titulo { get; set; }
    }

    public class TrocaSenha
    {
        public string Cpf { get; set; }
        public string SenhaAtual { get; set; }
        public string SenhaNova { get; set; }
    }

    public class ImagemCarrossel
    {
        public string Imagem { get; set; }
        public string url { get; set; }
    }
}
