/*
 * Holds the server-side feature switches and parameters: which sections show, which user fields
 * can change, the login rules, social links, and the chat and map keys.
 */
using System;

namespace IxvoZa.Core.Models
{
    public class ConfiguracoesApp
    {
        public bool ExibeCarteira { get; set; }
        public bool ExibeChat { get; set; }
        public bool ExibeConvenios { get; set; }
        public bool ExibeFaturas { get; set; }
        public bool ExibeIr { get; set; }
        public bool ExibeCartao { get; set; }
        public bool ExibeNotificacao { get; set; }
        public bool exibirAjudaSenha { get; set; }
        public bool AlteraContatosCadastroUsuario { get; set; }
        public bool AlteraDataNascimentoCadastroUsuario { get; set; }
        public bool AlteraEnderecoCadastroUsuario { get; set; }
        public bool AlteraNomeCadastroUsuario { get; set; }
        public bool AlteraNomeMaeCadastroUsuario { get; set; }
        public bool ExibeProcedimentosPendentes { get; set; }
        public bool ExibeProcedimentosRealizados { get; set; }
        public bool ExibeValorProcedimentos { get; set; }
        public bool ExibirParcelasAbertas { get; set; }
        public bool ExibirParcelasPagas { get; set; }
        public bool ExibeFichaClinica { get; set; }
        public bool ExibeContatos { get; set; }
        public bool ExibeRedeAtendimento { get; set; }
        public bool ExibeSolicitacoes { get; set; }
        public bool ExibeUsuario { get; set; }
        /// <summary>
        /// When true, login asks the API whether the branch uses facial biometrics; otherwise
        /// biometriaFacialFilial stays false.
        /// </summary>
        public bool ExibeElegibilidadeAppDentista { get; set; }
        public bool ExibeProdutividadeAppDentista { get; set; }
        public bool ExibeBannerAppDentista { get; set; }
        public bool ExibeIconesPagInicialAppDentista { get; set; }
        /// <summary>
        /// Copied into LoginViewModel.IsLoginCNPJ, which falls back to false when ConfigApp is
        /// missing.
        /// </summary>
        public bool LoginCNPJ { get; set; }
        public bool UploadNotaFiscalProdutividade { get; set; }
        public bool ExibeProdutividadeFinanceiroAppDentista { get; set; }
        public bool? SolicitaSenhaForte { get; set; }
        /// <summary>
        /// Failed logins are counted and locked out only when this is exactly true; with null or
        /// false, every attempt goes straight through.
        /// </summary>
        public bool? BloqueioLoginPorExcessoDeTentativas { get; set; }
        public bool? DesconectaUsuarioPorInatividdeAppDentista { get; set; }
        public bool? ExibeUtilitariosAppDentista { get; set; }
        /// <summary>
        /// Read with GetValueOrDefault, so null means 0 minutes. The lock-out end is then set to
        /// the current time, and it has already passed by the next attempt.
        /// </summary>
        public int? QtdMinutosBloqueioLoginPorExcessoDeTentativas { get; set; }
        public int? QtdMinutosExpiracaoPorInatividadeAppDentista { get; set; }
        public int? TabelaValorProcedimentos { get; set; }
        public double? RaioGPSRedeAtendimento { get; set; }
        public int Id { get; set; }
        public DateTime? DataCadastro { get; set; }
        public DateTime? DataExclusao { get; set; }
        public string linkedin { get; set; }
        public string facebook { get; set; }
        public string instagram { get; set; }
        public string twitter { get; set; }
        public string whatsapp { get; set; }
        public string site { get; set; }
        public string siteLogin { get; set; }
        public string Color { get; set; }
        public string Token { get; set; }
        public string URLChat { get; set; }
        public string googleMapsApiChave { get; set; }
        public string UsuarioCadastro { get; set; }
        public string UsuarioExclusao { get; set; }
    }
}
