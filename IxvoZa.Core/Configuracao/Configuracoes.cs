/*
 * Holds the app-wide settings read through BaseApp.configuracoes: the API and web addresses, the
 * page types to open, branding in aplicacao and the server-side switches in ConfigApp.
 */
using System;
using IxvoZa.Core.Models;

namespace IxvoZa.Core.Configuracao
{
    public class Configuracoes
    {
        public bool usarMasterPage { get; set; }
        /// <summary>
        /// When true, login loads the branch's dentist registrations even for a user who is not a
        /// clinic.
        /// </summary>
        public bool MultiplosCadastrosAppDentista { get; set; }
        public string webApi { get; set; }
        public string webApiV2 { get; set; }
        public string webApp { get; set; }
        public string googleMapsApiChave { get; set; }
        public Type paginaLogin { get; set; }
        public Type paginaMaster { get; set; }
        public Type paginaPrincipal { get; set; }
        public Type paginaInicial { get; set; }
        public Type pagDocumentacaoProcedimentos { get; set; }
        public Type pagElegibilidade { get; set; }
        public Aplicacao aplicacao { get; set; }
        public ConfiguracoesApp ConfigApp { get; set; }
    }
}
