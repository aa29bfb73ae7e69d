using Dentista.LORVIREN.Pages;
using IxvoZa.Core.Configuracao;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.Apis;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Dentista.LORVIREN.Forms
{
    public class App : BaseApp
    {
        /// <summary>
        /// The settings are built by a static method because the base constructor receives them
        /// before any instance member of App exists.
        /// </summary>
        public App() : base(configuracoesPadrao())
        {
            tokenGTO="YOUR_GTO_TOKEN";
        }

         public static Configuracoes configuracoesPadrao()
        {
            return new Configuracoes
            {
                usarMasterPage = true,
                webApi = "https://portal.example/mobile/Dentista.svc",
                webApiV2 = "https://portal.example/v2/api",
                webApp = "https://portal.example",
                paginaLogin = typeof(PagLogin),
                pagDocumentacaoProcedimentos = typeof(PagDocumentacaoProcedimentos),
                aplicacao = new Aplicacao
                {
                    corPadrao = "#1c9291",
                    descricao = "Dentista",
                    nome = "LORVIREN",
                    site = "https://operadora.example/",
                    menu = new Menu
                    {
                        usuarioFundoCor = "#1c9291",
                        usuarioTextoCor = "#ffffff",
                        textoCor = "#1c9291",
                        rodapeTextoCor = "#1c9291"
                    },
                    habilitarAcessoBiblioteca = false,
                    habilitarAcessoCamera = true
                }

            };
        }

        protected override void OnStart()
        {
            // The clinic check runs only after the base start-up work has finished.
            base.OnStart();
            //caso o usuário seja dentista (oftalmo ou odonto), faz logoff e envia pra tela de login. Esse sistema agora é só para Clínicas
            if (usuarioLogado != null && !usuarioLogado.isClinica)
            {
                new APIAutenticacao().desconectarUsuario();
                // This is the page type set as paginaLogin in configuracoesPadrao.
                // Activator.CreateInstance needs that type to have a public parameterless
                // constructor.
                var pagLogin = configuracoes.paginaLogin;
                usuarioLogado = null;
                // Replacing MainPage discards the current navigation stack, so the user cannot go
                // back past the login page.
                Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(pagLogin));
            }
        }
    }
}
