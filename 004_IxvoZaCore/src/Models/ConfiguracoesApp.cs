using System;
using Newtonsoft.Json;

namespace IxvoZa.Core.Models
{
    // The non-nullable flags skip a JSON null, so one null does not fail the whole settings reply.
    public class ConfiguracoesApp
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeCarteira { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeChat { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeConvenios { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeFaturas { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeIr { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeCartao { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeNotificacao { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool exibirAjudaSenha { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool AlteraContatosCadastroUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool AlteraDataNascimentoCadastroUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool AlteraEnderecoCadastroUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool AlteraNomeCadastroUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool AlteraNomeMaeCadastroUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeProcedimentosPendentes { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeProcedimentosRealizados { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeValorProcedimentos { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibirParcelasAbertas { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibirParcelasPagas { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeFichaClinica { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeContatos { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeRedeAtendimento { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeSolicitacoes { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeUsuario { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeElegibilidadeAppDentista { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeProdutividadeAppDentista { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeBannerAppDentista { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeIconesPagInicialAppDentista { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool LoginCNPJ { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool UploadNotaFiscalProdutividade { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool ExibeProdutividadeFinanceiroAppDentista { get; set; }
        public bool? SolicitaSenhaForte { get; set; }
        public bool? BloqueioLoginPorExcessoDeTentativas { get; set; }
        public bool? DesconectaUsuarioPorInatividdeAppDentista { get; set; }
        public bool? ExibeUtilitariosAppDentista { get; set; }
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
