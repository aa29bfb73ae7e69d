/*
 * Sets up the dentist app at start-up. The constructor calls configurar, which fetches remote app
 * settings, the user's branches and, when enabled, dentist registrations on a background task
 * while the calling thread waits; it then fills default page types and menu items, stores the
 * settings and copies colours into the application resources. Session state such as the logged
 * user, settings, current branch, employee list and login attempts lives in Xamarin.Essentials
 * Preferences as JSON, so every static getter deserializes a fresh object and changes only stick
 * when assigned back. The constructor then opens either the logged-in start page or the login
 * page. OnSleep and OnResume log the user out after too long in the background when the remote
 * setting asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxvoZa.Core;
using IxvoZa.Core.Configuracao;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = IxvoZa.Core.Configuracao.MenuItem;

namespace IxvoZa.Planos.Dentista
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BaseApp : Xamarin.Forms.Application
    {
        /// <summary>
        /// Persisted as JSON under "usuarioLogado", and every get deserializes a new Usuario, so
        /// editing the returned object changes nothing until it is assigned back. Setting null
        /// stores the text "null", which the getter turns back into null, so null works as the
        /// logged-out marker.
        /// </summary>
        public static Usuario usuarioLogado
        {
            get
            {
                var ret = Preferences.Get("usuarioLogado",null);
                return String.IsNullOrEmpty(ret) ? null : JsonConvert.DeserializeObject<Usuario>(ret);
            }
            set
            {
                Preferences.Set("usuarioLogado", JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Uses the same JSON round trip under "configuracoes", so each read of a member such as
        /// configuracoes.aplicacao parses the stored text again.
        /// </summary>
        public static Configuracoes configuracoes
        {
            get
            {
                var ret = Preferences.Get("configuracoes", null);
                return String.IsNullOrEmpty(ret) ? null : JsonConvert.DeserializeObject<Configuracoes>(ret);
            }
            set
            {
                Preferences.Set("configuracoes", JsonConvert.SerializeObject(value));
            }
        }

        /* Recupera a Versão do Aplicativo */
        public static string versao
        {
            // Resolved through DependencyService on every read, so a platform implementation of
            // IAplicacao must be registered.
            get { return DependencyService.Get<IAplicacao>().versao; }
        }

        /// <summary>
        /// Holds the branch chosen for the session, stored as JSON under "filialAtual"; configurar
        /// keeps it between launches when the user may switch branches.
        /// </summary>
        public static Filial filialAtual
        {
            get
            {
                string _filial = Preferences.Get("filialAtual", null);
                return !String.IsNullOrEmpty(_filial) ? JsonConvert.DeserializeObject<Filial>(_filial) : null;
            }
            set
            {
                Preferences.Set("filialAtual", JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Holds the registrations of the logged dentist, built in configurar when multiple
        /// registrations are enabled; it is null when never stored.
        /// </summary>
        public static List<Usuario> listaFuncionarios
        {
            get
            {
                string _listaFuncionarios = Preferences.Get("listaFuncionarios", null);
                return !String.IsNullOrEmpty(_listaFuncionarios) ? JsonConvert.DeserializeObject<List<Usuario>>(_listaFuncionarios) : null;
            }
            set
            {
                Preferences.Set("listaFuncionarios", JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing was saved.
        /// </summary>
        public static List<TentativaLogin> tentativaLogin
        {
            get
            {
                string _tentativaLogin = Preferences.Get("tentativaLogin", null);
                return !String.IsNullOrEmpty(_tentativaLogin) ? JsonConvert.DeserializeObject<List<TentativaLogin>>(_tentativaLogin) : null;
            }
            set
            {
                Preferences.Set("tentativaLogin", JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Kept only in memory, unlike the Preferences-backed properties above, so it is empty
        /// after each process start.
        /// </summary>
        public static string tokenGTO { get; set; }
        /// <summary>
        /// Holds the server time, or device time as fallback, taken when the app went to the
        /// background; OnResume measures inactivity from it.
        /// </summary>
        public static DateTime DataHoraInatividade { get; set; }
        /// <summary>
        /// Requires configuracoes and its aplicacao to be non-null; only the watermark step checks
        /// for null.
        /// </summary>
        void aplicarConfiguracoesAplicacao()
        {
            Resources["corPadrao"] = configuracoes.aplicacao.corPadrao;
        }

        void aplicarConfiguracoesMarcaDagua()
        {
            // The watermark block is optional: when it is absent none of the five keys is written,
            // and the resources keep whatever XAML defines for them.
            if (configuracoes?.aplicacao?.marcaDagua != null)
            {
                Resources["marcaDaguaAspecto"] = configuracoes.aplicacao.marcaDagua.aspecto;
                Resources["marcaDaguaExibir"] = configuracoes.aplicacao.marcaDagua.exibir;
                Resources["marcaDaguaImagem"] = configuracoes.aplicacao.marcaDagua.imagem;
                Resources["marcaDaguaOpacidade"] = configuracoes.aplicacao.marcaDagua.opacidade;
                Resources["marcaDaguaOpcoesVerticais"] = configuracoes.aplicacao.marcaDagua.opcoesVerticais;
            }
        }

        /// <summary>
        /// Copies the eight menu colours into application resources under keys of the same names
        /// and, like aplicarConfiguracoesAplicacao, assumes menu is present.
        /// </summary>
        void aplicarConfiguracoesMenu()
        {
            Resources["menuFundoCor"] = configuracoes.aplicacao.menu.fundoCor;
            Resources["menuTextoCor"] = configuracoes.aplicacao.menu.textoCor;
            Resources["menuCabecalhoFundoCor"] = configuracoes.aplicacao.menu.cabecalhoFundoCor;
            Resources["menuCabecalhoTextoCor"] = configuracoes.aplicacao.menu.cabecalhoTextoCor;
            Resources["menuRodapeFundoCor"] = configuracoes.aplicacao.menu.rodapeFundoCor;
            Resources["menuRodapeTextoCor"] = configuracoes.aplicacao.menu.rodapeTextoCor;
            Resources["menuUsuarioFundoCor"] = configuracoes.aplicacao.menu.usuarioFundoCor;
            Resources["menuUsuarioTextoCor"] = configuracoes.aplicacao.menu.usuarioTextoCor;
        }

        /// <summary>
        /// Fills only the page types left null, so types given by the caller win and a second call
        /// changes nothing. Example: a config with only paginaLogin set gets PagMaster,
        /// PagPrincipal and PagInicial and keeps its own login page.
        /// </summary>
        void carregarPaginasPadrao(Configuracoes configuracoes)
        {
            if (configuracoes.paginaMaster == null)
                configuracoes.paginaMaster = typeof(PagMaster);

            if (configuracoes.paginaPrincipal == null)
                configuracoes.paginaPrincipal = typeof(PagPrincipal);

            if (configuracoes.paginaInicial == null)
                configuracoes.paginaInicial = typeof(PagInicial);

            if(configuracoes.paginaLogin == null)
                configuracoes.paginaLogin = typeof(PagLogin);

        }

        /// <summary>
        /// Virtual so a derived app can supply its own default menu. It reads ConfigApp, so it must
        /// run after configurar has set it; the documentation entry uses the configured page type
        /// when one is given, and the flags decide whether productivity and utilities appear.
        /// </summary>
        public virtual void carregarMenuItensPadrao(Configuracoes configuracoes)
        {
            configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_done_all_black_24dp", Titulo = "CHAMADOS", Tipo = typeof(PagChamados), Comando = "chamados", Ordem = 2 });
            if (configuracoes.pagDocumentacaoProcedimentos != null)
            {
                configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_attach_file_black_24dp", Titulo = "DOCUMENTAÇÃO", Tipo = configuracoes.pagDocumentacaoProcedimentos, Comando = "documentacao", Ordem = 3 });
            }
            else
            {
                configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_attach_file_black_24dp", Titulo = "DOCUMENTAÇÃO", Tipo = typeof(PagDocumentacaoProcedimentos), Comando = "documentacao", Ordem = 3 });
            }
            if (configuracoes.ConfigApp.ExibeProdutividadeAppDentista)
            {
                configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_attach_money_black_24dp", Titulo = "PRODUTIVIDADE", Tipo = typeof(PagProdutividade), Comando = "produtividade", Ordem = 4 });
            }
            configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_mail_outline_black_24dp", Titulo = "CAIXA DE ENTRADA", Tipo = typeof(PagCaixaEntrada), Comando = "caixa_de_entrada", Ordem = 6 });
            // The flag is nullable and null counts as false, so utilities stay hidden unless the
            // server says true.
            if(configuracoes.ConfigApp.ExibeUtilitariosAppDentista.GetValueOrDefault())
            {
                configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_utilitarios", Titulo = "UTILITÁRIOS", Tipo = typeof(PagUtilitarios), Comando = "utilitarios", Ordem = 7 });
            }
            configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "alterarsenha", Titulo = "ALTERAR SENHA", Tipo = typeof(PagTrocarSenha), Comando = "alterar_senha", Ordem = 8 });
            // The exit entry has no page type and is recognised by its command "sair".
            configuracoes.aplicacao.menu.itens.Add(new MenuItem { Icone = "ic_settings_black_24dp", Titulo = "SAIR", Comando = "sair", Ordem = 9 });
        }

        /// <summary>
        /// Replaces only the stored settings; resources already applied are not refreshed.
        /// </summary>
        public void atualizarConfiguracoes(Configuracoes config)
        {
            configuracoes = config;
        }

        /// <summary>
        /// Order matters: configurar must run first because it fills ConfigApp, which
        /// carregarMenuItensPadrao reads. configurar already runs page defaults, menu defaults and
        /// storage, so the repeats below change nothing for pages and menu (CHAMADOS is always
        /// added, so the list is non-empty after the first pass); this pass adds the watermark
        /// resources, which configurar does not apply.
        /// </summary>
        public BaseApp(Configuracoes config)
        {
            InitializeComponent();
            // Forces the light theme whatever the device setting is.
            Application.Current.UserAppTheme = OSAppTheme.Light;
            configurar(config);

            carregarPaginasPadrao(config);

            if (config.aplicacao.menu.itens.Count == 0)
                carregarMenuItensPadrao(config);

            configuracoes = config;
            if (configuracoes != null)
            {
                Preferences.Set("webApi", configuracoes.webApi);
                aplicarConfiguracoesAplicacao();
                aplicarConfiguracoesMenu();
                aplicarConfiguracoesMarcaDagua();
            }

            // A stored user skips the login screen; configurar may already have cleared it when
            // the server no longer recognised the user.
            if (usuarioLogado != null)
            {
                exibirPaginaUsuarioLogado();
            }
            else
            {
                // The login page is created by reflection, so its type needs a public
                // parameterless constructor and must derive from Page.
                MainPage = new NavigationPage((Page)Activator.CreateInstance(configuracoes.paginaLogin));
            }
        }

        /// <summary>
        /// Shows the first page of a logged-in user, at start-up and after the login.
        /// </summary>
        public static void exibirPaginaUsuarioLogado()
        {
            // With usarMasterPage, paginaMaster must derive from MasterDetailPage or the cast
            // throws; the start page becomes its detail inside a NavigationPage, and IsPresented
            // false keeps the side menu closed. Otherwise paginaPrincipal becomes the root of a
            // NavigationPage.
            if (configuracoes.usarMasterPage)
            {
                MasterDetailPage mestre = (MasterDetailPage)Activator.CreateInstance(configuracoes.paginaMaster);
                mestre.Detail = new NavigationPage((Page)Activator.CreateInstance(configuracoes.paginaInicial));
                mestre.IsPresented = false;

                Current.MainPage = mestre;
            }
            else
            {
                Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(configuracoes.paginaPrincipal));
            }
        }

        /// <summary>
        /// Blocks the calling thread until the background fetch ends, after at most 11 attempts one
        /// second apart, then applies defaults and stores the config. The caller's config object is
        /// changed in place: ConfigApp, site addresses, map key, page types and menu.
        /// </summary>
        public void configurar(Configuracoes config)
        {
            // Written before the background task creates any API object.
            Preferences.Set("webApiV2", config.webApiV2);

            Application.Current.UserAppTheme = OSAppTheme.Light;
            // These captured locals are shared between the background task and this thread;
            // processado ends both loops and erro carries the last failure message.
            bool processado = false;
            string erro = "";

            // A placeholder ConfigApp with empty social links, so later code has a non-null object
            // even when every attempt fails.
            config.ConfigApp = new ConfiguracoesApp
            {
                linkedin = "",
                facebook = "",
                instagram = "",
                twitter = "",
            };

            // Runs on the thread pool; this method polls for its end below instead of awaiting it.
            System.Threading.Tasks.Task.Run(async () =>
            {
                int tentativa = 1;
                do
                {
                    try
                    {
                        var apiConfig = new APIConfiguracaoApp();
                        var configApp = await apiConfig.ConfiguracoesApp();

                        var apiFilial = new ApiFilial();
                        bool biometriaFacial = false;
                        // Branch and registration data are fetched only for a stored session;
                        // without one only the app settings are loaded.
                        if(usuarioLogado != null)
                        {
                            var listaFiliais = await apiFilial.filialsUsuarioLogado(usuarioLogado.tokenSessao);

                            Filial filial = new();
                            if(!usuarioLogado.isClinica)
                            {
                                // Keeps the saved branch only when one exists and the user may
                                // switch; otherwise it takes the first branch of the server list.
                                if (filialAtual == null || !usuarioLogado.trocaFilial)
                                {
                                    filialAtual = listaFiliais.FirstOrDefault();
                                }
                                filial = filialAtual;

                                // When several registrations are allowed, each registration for
                                // the branch becomes a Usuario with name, code and role in
                                // listaFuncionarios.
                                if (config.MultiplosCadastrosAppDentista)
                                { 
                                    var apiDentista = new APIDentista();
                                    var listaCadastros = await apiDentista.BuscaCadastrosDentista(usuarioLogado.tokenSessao, filial.id, true);
                                    if (listaCadastros != null && listaCadastros.Count > 0)
                                    {
                                        List<Usuario> listaFuncionarios = new();
                                        foreach(var item in listaCadastros)
                                        {
                                            listaFuncionarios.Add(new Usuario { nome = item.nmEmpregado, codigoUsuario = item.cdFuncionario, cdCargo= item.cdCargo });
                                        }

                                        // If the logged name matches none of them, the session
                                        // takes on the first registration; the copy is edited and
                                        // assigned back because the getter returns a fresh object.
                                        if(!listaCadastros.Exists(x=>x.nmEmpregado.Equals(usuarioLogado.nome)))
                                        {
                                            var usuario = usuarioLogado;
                                            usuario.nome = listaCadastros[0].nmEmpregado;
                                            usuario.codigoUsuario = listaCadastros[0].cdFuncionario;
                                            usuario.cdCargo = listaCadastros[0].cdCargo;
                                            usuarioLogado = usuario;
                                        }

                                        BaseApp.listaFuncionarios = listaFuncionarios;
                                    }
                                }
                            }
                            else
                            {
                                // Clinics use the stored branch as it is, with no pick from the
                                // list.
                                filial = filialAtual;
                            }

                            // Compared with true so that a null flag skips the facial biometrics
                            // lookup.
                            if (configApp.ExibeElegibilidadeAppDentista == true)
                            {
                                biometriaFacial = await apiFilial.biometriaFacial(filial.id, usuarioLogado.tokenSessao);
                            }

                            // Rebuilds the stored user with the branch id and name, the biometrics
                            // result and trocaFilial, which is true only with more than one branch
                            // (2 branches give true, 1 gives false). Each usuarioLogado read
                            // parses Preferences again, so it sees the change made above; members
                            // not listed get default values.
                            usuarioLogado = new()
                            {
                                nome = usuarioLogado.nome,
                                tokenAutenticacao = usuarioLogado.tokenAutenticacao,
                                tokenSessao = usuarioLogado.tokenSessao,
                                agenda = usuarioLogado.agenda,
                                carteira = usuarioLogado.carteira,
                                email = usuarioLogado.email,
                                planos = usuarioLogado.planos,
                                site = usuarioLogado.site,
                                telefone = usuarioLogado.telefone,
                                codigoDependente = usuarioLogado.codigoDependente,
                                codigoGrauParentesco = usuarioLogado.codigoGrauParentesco,
                                codigoUsuario = usuarioLogado.codigoUsuario,
                                cpf = usuarioLogado.cpf,
                                idPlano = usuarioLogado.idPlano,
                                dataAtualizacao = usuarioLogado.dataAtualizacao,
                                listaPlanos = usuarioLogado.listaPlanos,
                                usuario = usuarioLogado.usuario,
                                codigoFilial = filial.id,
                                nomeFilial = filial.nome,
                                trocaFilial = listaFiliais.Count > 1,
                                biometriaFacialFilial = biometriaFacial,
                                isClinica = usuarioLogado.isClinica,
                                cdCargo = usuarioLogado.cdCargo
                            };

                        }

                        // Replaces the placeholder with the server settings member by member; a
                        // member not copied here keeps its default.
                        config.ConfigApp = new ConfiguracoesApp
                        {
                            ExibeCarteira = configApp.ExibeCarteira,
                            ExibeChat = configApp.ExibeChat,
                            ExibeConvenios = configApp.ExibeConvenios,
                            ExibeFaturas = configApp.ExibeFaturas,
                            ExibeIr = configApp.ExibeIr,
                            ExibeCartao = configApp.ExibeCartao,
                            linkedin = configApp.linkedin,
                            facebook = configApp.facebook,
                            instagram = configApp.instagram,
                            twitter = configApp.twitter,
                            ExibeNotificacao = configApp.ExibeNotificacao,
                            exibirAjudaSenha = configApp.exibirAjudaSenha,
                            AlteraContatosCadastroUsuario = configApp.AlteraContatosCadastroUsuario,
                            AlteraDataNascimentoCadastroUsuario = configApp.AlteraDataNascimentoCadastroUsuario,
                            AlteraEnderecoCadastroUsuario = configApp.AlteraEnderecoCadastroUsuario,
                            AlteraNomeCadastroUsuario = configApp.AlteraNomeCadastroUsuario,
                            AlteraNomeMaeCadastroUsuario = configApp.AlteraNomeMaeCadastroUsuario,
                            Color = configApp.Color,
                            DataCadastro = configApp.DataCadastro,
                            DataExclusao = configApp.DataExclusao,
                            ExibeProcedimentosPendentes = configApp.ExibeProcedimentosPendentes,
                            ExibeProcedimentosRealizados = configApp.ExibeProcedimentosRealizados,
                            ExibeValorProcedimentos = configApp.ExibeValorProcedimentos,
                            ExibirParcelasAbertas = configApp.ExibirParcelasAbertas,
                            ExibirParcelasPagas = configApp.ExibirParcelasPagas,
                            RaioGPSRedeAtendimento = configApp.RaioGPSRedeAtendimento,
                            Id = configApp.Id,
                            site = configApp.site,
                            siteLogin = configApp.siteLogin,
                            TabelaValorProcedimentos = configApp.TabelaValorProcedimentos,
                            Token = configApp.Token,
                            URLChat = configApp.URLChat,
                            UsuarioCadastro = configApp.UsuarioCadastro,
                            UsuarioExclusao = configApp.UsuarioExclusao,
                            ExibeFichaClinica = configApp.ExibeFichaClinica,
                            ExibeContatos = configApp.ExibeContatos,
                            ExibeRedeAtendimento = configApp.ExibeRedeAtendimento,
                            ExibeSolicitacoes = configApp.ExibeSolicitacoes,
                            ExibeUsuario = configApp.ExibeUsuario,
                            whatsapp = configApp.whatsapp,
                            ExibeElegibilidadeAppDentista = configApp.ExibeElegibilidadeAppDentista,
                            ExibeProdutividadeAppDentista = configApp.ExibeProdutividadeAppDentista,
                            ExibeBannerAppDentista = configApp.ExibeBannerAppDentista,
                            ExibeIconesPagInicialAppDentista = configApp.ExibeIconesPagInicialAppDentista,
                            LoginCNPJ = configApp.LoginCNPJ,
                            UploadNotaFiscalProdutividade = configApp.UploadNotaFiscalProdutividade,
                            ExibeProdutividadeFinanceiroAppDentista = configApp.ExibeProdutividadeFinanceiroAppDentista,
                            SolicitaSenhaForte = configApp.SolicitaSenhaForte,
                            BloqueioLoginPorExcessoDeTentativas = configApp.BloqueioLoginPorExcessoDeTentativas,
                            DesconectaUsuarioPorInatividdeAppDentista = configApp.DesconectaUsuarioPorInatividdeAppDentista,
                            QtdMinutosBloqueioLoginPorExcessoDeTentativas = configApp.QtdMinutosBloqueioLoginPorExcessoDeTentativas,
                            QtdMinutosExpiracaoPorInatividadeAppDentista = configApp.QtdMinutosExpiracaoPorInatividadeAppDentista,
                            ExibeUtilitariosAppDentista = configApp.ExibeUtilitariosAppDentista,
                        };

                        // Login site, site and map key from the server override the local values
                        // only when non-empty.
                        if (!String.IsNullOrEmpty(configApp.siteLogin))
                        {
                            config.aplicacao.siteLogin = configApp.siteLogin;
                        }

                        if (!String.IsNullOrEmpty(configApp.site))
                        {
                            config.aplicacao.site = configApp.site;
                        }

                        if (!String.IsNullOrEmpty(configApp.googleMapsApiChave))
                        {
                            config.googleMapsApiChave = configApp.googleMapsApiChave;
                        }

                        // Success sets the counter past 10 so the finally block marks the work
                        // done; continue passes through finally to the loop test.
                        erro = "";
                        tentativa = 11;
                        continue;
                    }
                    catch (Exception ex)
                    {
                        erro = "";
                        // Upper-casing lets the first message match whatever its case, while the
                        // clinic message must match exactly. Either one clears the session, resets
                        // the counter and retries as a logged-out user, with erro left empty.
                        if (ex?.Message?.ToUpper() == "USUÁRIO NÃO RECONHECIDO." || "Nenhuma Clínica encontrada.".Equals(ex.Message))
                        {
                            usuarioLogado = null;
                            tentativa = 1;
                            continue;
                        }
                        // Kept so the waiting thread can report it if no later attempt succeeds.
                        erro = ex.Message;
                    }
                    finally
                    {
                        // Runs after every attempt. Trace: a failure at counter 1 makes it 2 and
                        // sleeps one second; the failure at 10 makes it 11, one more attempt runs,
                        // and a failure at 11 sets processado, so at most 11 attempts run.
                        if (tentativa <= 10)
                        {
                            tentativa++;
                            Thread.Sleep(1000);
                        }
                        else
                            processado = true;
                    }

                } while (!processado);
            });

            // Polls once a second until the task has finished; the constructor goes no further
            // before that.
            while (!processado)
            {
                Thread.Sleep(1000);
            }

            // Reached only when the last attempt failed with some other error. The alert is posted
            // to the main thread, a blank Page is set first when there is no MainPage so the alert
            // has a host, and the app is closed through IDispositivo after OK.
            if (!String.IsNullOrEmpty(erro))
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                    if (Xamarin.Forms.Application.Current.MainPage == null)
                    {
                        Xamarin.Forms.Application.Current.MainPage = new Page();
                    }
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Erro", "Ocorreu um erro ao tentar iniciar o aplicativo. Verifique sua internet e tente mais tarde.", "OK");
                    DependencyService.Get<IDispositivo>().FecharApp();
                });

            }


            // These steps run even after an error, with the placeholder ConfigApp.
            carregarPaginasPadrao(config);

            if (config.aplicacao.menu.itens.Count == 0)
                carregarMenuItensPadrao(config);

            // Stores the filled config; from here the static getter returns this state.
            configuracoes = config;
            if (configuracoes != null)
            {
                Preferences.Set("webApi", configuracoes.webApi);
                aplicarConfiguracoesAplicacao();
                aplicarConfiguracoesMenu();
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        /// <summary>
        /// Only when the inactivity logout flag is true and a user is stored, it records the server
        /// time, or device time when the server gives none, as the start of inactivity. Being async
        /// void, it returns to the platform at the first await.
        /// </summary>
        protected override async void OnSleep()
        {
            // Handle when your app sleeps

            if ((configuracoes.ConfigApp.DesconectaUsuarioPorInatividdeAppDentista ?? false) && usuarioLogado != null)
            {
                APIDiversas apiDiversas = new APIDiversas();
                DataHoraServidor dataHoraServidor = await apiDiversas.recuperarDataHoraAtual();
                BaseApp.DataHoraInatividade = (dataHoraServidor != null && dataHoraServidor.DataHoraAtual != null) ? Convert.ToDateTime(dataHoraServidor.DataHoraAtual) : DateTime.Now;
            }
        }

        protected override async void OnResume()
        {
            // Handle when your app resumes

            if ((configuracoes.ConfigApp.DesconectaUsuarioPorInatividdeAppDentista ?? false) && usuarioLogado != null)
            { 
                APIDiversas apiDiversas = new APIDiversas();
                DataHoraServidor dataHoraServidor = await apiDiversas.recuperarDataHoraAtual();
                var dataHoraAtual = (dataHoraServidor != null && dataHoraServidor.DataHoraAtual != null) ? Convert.ToDateTime(dataHoraServidor.DataHoraAtual) : DateTime.Now;

                // Falls back to 30 minutes when the setting is null or not positive. Example: left
                // at 10:00 with 30 minutes, a resume at 10:31 logs out because 10:30 < 10:31, and
                // one at 10:20 does not.
                var QtdMinutosExpiracao = ((configuracoes.ConfigApp.QtdMinutosExpiracaoPorInatividadeAppDentista != null && 
                                           configuracoes.ConfigApp.QtdMinutosExpiracaoPorInatividadeAppDentista > 0) 
                                          ? Convert.ToDouble(configuracoes.ConfigApp.QtdMinutosExpiracaoPorInatividadeAppDentista) : 30);
                if (BaseApp.DataHoraInatividade.AddMinutes(QtdMinutosExpiracao) < dataHoraAtual)
                {
                    // Order: server logout, clear the stored user, alert on the current page, then
                    // replace the page with a new login page built from paginaLogin.
                    var apiAutenticacao = new APIAutenticacao();
                    await apiAutenticacao.desconectarUsuario();
                    usuarioLogado = null;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Usuário desconectado por inatividade", "Favor fazer o login novamente.", "OK");
                    var novaPagina = configuracoes.paginaLogin;
                    Application.Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(novaPagina));
                }
            }
        }
    }
}
