/*
 * Sets up the dental app by building its default configuration (portal addresses, login and
 * documentation pages, colors and menu) and passing it to the base application. Each portal
 * address is passed through enderecoPortal, so the IXVOZA_PORTAL environment variable can redirect
 * all three. On start, a logged-in user who is not a clinic is disconnected and sent back to a new
 * login page.
 */
using Dentista.LORVIREN.Pages;
using IxvoZa.Core.Configuracao;
using Menu = IxvoZa.Core.Configuracao.Menu;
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
        /// configuracoesPadrao must be static because it runs inside the base constructor call,
        /// before this instance exists.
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
                webApi = enderecoPortal("https://portal.example/mobile/Dentista.svc"),
                webApiV2 = enderecoPortal("https://portal.example/v2/api"),
                webApp = enderecoPortal("https://portal.example"),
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

        /// <summary>
        /// IXVOZA_PORTAL, when set, holds the address that replaces the portal's in the three
        /// addresses above; unset, they stay as configured.
        /// </summary>
        static string enderecoPortal(string endereco)
        {
            var portal = Environment.GetEnvironmentVariable("IXVOZA_PORTAL");
            // The trailing slash is trimmed so the replacement joins the remaining path with a
            // single slash.
            return String.IsNullOrEmpty(portal) ? endereco : endereco.Replace("https://portal.example", portal.TrimEnd('/'));
        }

        protected override void OnStart()
        {
            // The base start runs first, and only then is the logged-in user checked.
            base.OnStart();
            //caso o usuário seja dentista (oftalmo ou odonto), faz logoff e envia pra tela de login. Esse sistema agora é só para Clínicas
            if (usuarioLogado != null && !usuarioLogado.isClinica)
            {
                new APIAutenticacao().desconectarUsuario();
                // The login page is built by reflection, so the configured type needs a
                // parameterless constructor and must derive from Page, or the cast fails.
                var pagLogin = configuracoes.paginaLogin;
                // The user is cleared before the login page replaces the main page.
                usuarioLogado = null;
                Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(pagLogin));
            }
        }
    }
}
