/*
 * Runs the dentist app's home page: an optional banner carousel and a grid of icon buttons built
 * from the shared menu list in BaseApp.configuracoes. The constructor decides, from configuration
 * flags and whether a user is logged in, which of the two to load. Each grid button either logs
 * out, switches the active dentist, switches the active clinic, or pushes the page type stored on
 * its menu item. The two switch flows call the authentication API, rewrite BaseApp.usuarioLogado
 * and BaseApp.filialAtual, edit the shared menu list, and then replace the application's main page
 * with a new PagMaster.
 */
using System;
using IxvoZa.Dentista.ViewModels;
using System.Collections.Generic;
using IxvoZa.Core.Configuracao;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using MenuItem = IxvoZa.Core.Configuracao.MenuItem;

namespace IxvoZa.Planos.Dentista.Pages
{
    public partial class PagInicial : ContentPage
    {
        InicialViewModel inicialViewModel;

        public PagInicial()
        {
            InitializeComponent();
            // Pages pushed from this one show a back button with an empty title.
            NavigationPage.SetBackButtonTitle(this, "");
            inicialViewModel = new InicialViewModel();
            BindingContext = inicialViewModel;
            inicialViewModel.pagina = this;

            // Without a logged-in user neither banners nor the icon menu are loaded, and the page
            // stays empty of both.
            if (BaseApp.usuarioLogado != null)
            {
                if (BaseApp.configuracoes.ConfigApp.ExibeBannerAppDentista)
                {
                    inicialViewModel.CarregaImagens();
                }

                if (BaseApp.configuracoes.ConfigApp.ExibeIconesPagInicialAppDentista)
                {
                    // The grid is built only here, once, so later edits to the shared menu list do
                    // not change this page's buttons.
                    carregaMenu();
                    inicialViewModel.IsMenu = true;
                }
            }
        }

        /// <summary>
        /// Opens the selected banner's url in the external browser, and does nothing when no banner
        /// is selected or it has no url. A malformed url makes the Uri constructor throw, and the
        /// error message is shown in an alert.
        /// </summary>
        private async void Banner_Tapped(object sender, EventArgs e)
        {
            if (inicialViewModel.SelectedItem != null && !string.IsNullOrEmpty(inicialViewModel.SelectedItem.url))
            {
                try
                {
                    await Browser.OpenAsync(new Uri(inicialViewModel.SelectedItem.url), BrowserLaunchMode.External);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Erro : ", ex.Message, "Ok");
                }
            }
        }

        /// <summary>
        /// Returns the logged dentist's cargo code, or 0 when no user is logged in, when the API
        /// returns no dentist, or when the code is not positive.
        /// </summary>
        public async Task<int> buscaCargoDentista()
        {
            var _api = new APIDentista();
            IxvoZa.Core.Models.Dentista usuario = null;
            if (BaseApp.usuarioLogado != null)
                usuario = await _api.BuscaDentista();
            if (usuario != null && usuario.cdFuncionarioCargo > 0)
                return usuario.cdFuncionarioCargo;
            else
                return 0;
        }
        /// <summary>
        /// Makes the shared menu's "PRODUTIVIDADE" item depend on the cargo code: it is removed for
        /// any code other than 32 and added for 32. Titles are matched in lower case, so
        /// "Produtividade" and "PRODUTIVIDADE" count as the same item.
        /// </summary>
        public void exibeOcultaMenuProdutividade(int cdCargo)
        {
            Configuracoes configuracoes = BaseApp.configuracoes;
            if (cdCargo != 32)
            {//remove o menu caso ele exista
                // ToList copies the matches first, so the removals do not change the list while
                // Where is still reading it; every matching item is removed, not only the first.
                configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("produtividade")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));
            }
            else
                if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("produtividade")) == null)
                {
                    //adiciona o menu em um cargo especifico
                    configuracoes.aplicacao.menu.itens.Insert
                        (configuracoes.aplicacao.menu.itens.Count - 1, new MenuItem
                        {
                            Icone = "ic_attach_money_black_24dp",
                            Titulo = "PRODUTIVIDADE",
                            Comando = "produtividade",
                            Tipo = typeof(PagProdutividade),
                            Ordem = 4
                        });
                }
            BaseApp.configuracoes = configuracoes;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the user cannot pop the home page
        /// with it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Lays out every menu item in a three-column grid, one StackLayout with icon and label per
        /// cell, and wires each icon's Clicked handler to the action named by the item's Comando.
        /// </summary>
        public void carregaMenu()
        {
            var cols = 3;
            // The integer division rounds down and the remainder check below adds the last, partly
            // filled row. For 7 items: 7 / 3 = 2, 7 % 3 = 1, so rows becomes 3.
            double rows = BaseApp.configuracoes.aplicacao.menu.itens.Count / cols;
            if (BaseApp.configuracoes.aplicacao.menu.itens.Count % cols != 0)
                rows = rows + 1;

            var c = 1;
            while (c <= cols)
            {
                // All three columns share the width equally.
                grdMenu.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                c++;
            }

            var r = 1;
            while (r <= rows)
            {
                // Rows are sized to their content, so the icon size chosen below sets the row
                // height.
                grdMenu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                r++;
            }

            int row = 0;
            int idx = 0;

            // Without ordering this is the shared list itself; with ordering it is a sorted copy,
            // and OrderBy is stable, so items with equal Ordem keep their list order.
            var sortedList = BaseApp.configuracoes.aplicacao.menu.itens;
            if (BaseApp.configuracoes.aplicacao.menu.ordernar)
                sortedList = BaseApp.configuracoes.aplicacao.menu.itens.OrderBy(sel => sel.Ordem).ToList();

            foreach (var item in sortedList)
            {
                // Wraps to the next row after every third cell. For 5 items the cells are (0,0),
                // (1,0), (2,0), (0,1), (1,1) as (column, row).
                if (idx == cols)
                {
                    row++;
                    idx = 0;
                }

                var nw = new StackLayout { Orientation = StackOrientation.Vertical };
                var img = new ImageButton { Source = item.Icone,  Aspect = Aspect.AspectFill };
                // A configured icon size applies X as width and Y as height; otherwise every icon
                // is 40 by 40.
                if (BaseApp.configuracoes.aplicacao.menu.tamanhoIcones.HasValue)
                {
                    img.HeightRequest = BaseApp.configuracoes.aplicacao.menu.tamanhoIcones.Value.Y;
                    img.WidthRequest = BaseApp.configuracoes.aplicacao.menu.tamanhoIcones.Value.X;
                }
                else
                {
                    img.HeightRequest = 40;
                    img.WidthRequest = 40;
                }
                img.HorizontalOptions = LayoutOptions.Center;
                img.VerticalOptions = LayoutOptions.Center;
                var lb = new Label { Text = item.Titulo, HorizontalTextAlignment = TextAlignment.Center };
                lb.HorizontalOptions = LayoutOptions.Center;
                lb.VerticalTextAlignment = TextAlignment.Center;
                lb.VerticalOptions = LayoutOptions.CenterAndExpand;
                lb.FontSize = 11;

                img.BackgroundColor = Color.Transparent;
                // Each handler captures the item of its own loop pass, so every button runs the
                // command of the item it was built from.
                img.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Logging out asks for confirmation, disconnects on the server, clears the
                        // logged user and makes a new instance of the configured login page type
                        // the root of a fresh NavigationPage.
                        if (item.Comando == "sair")
                        {
                            var sair = await DisplayAlert("", "Deseja realmente sair do aplicativo?", "Sim", "Não");
                            if (sair)
                            {
                                await new APIAutenticacao().desconectarUsuario();
                                var tipoPaginaInicial = BaseApp.configuracoes.paginaLogin;
                                BaseApp.usuarioLogado = null;
                                Application.Current.MainPage = new NavigationPage((Page)System.Activator.CreateInstance(tipoPaginaInicial));
                            }
                        }
                        else if (item.Comando == "trocar_dentista")
                        {
                            try
                            {
                                var apiAutenticacao = new APIAutenticacao();

                                // With one or no employees in the list the switch does nothing.
                                if (BaseApp.listaFuncionarios.Count > 1)
                                {
                                    List<Usuario> lista = BaseApp.listaFuncionarios;
                                    // Each choice is built as "code - NAME", sorted by name, so
                                    // the code can be read back by splitting on the dash.
                                    string[] dentistas = lista.OrderBy(y => y.nome)
                                                              .Select(x => string.Format("{0} - {1}", x.codigoUsuario, x.nome.ToUpper()))
                                                              .ToArray();

                                    string escolha = "";
                                    // The action sheet is shown again until it returns a non-empty
                                    // choice.
                                    while (string.IsNullOrEmpty(escolha))
                                    {
                                        escolha = await DisplayActionSheet("Por favor, informe o dentista",
                                                                            "Cancelar", null, dentistas);
                                    }

                                    if (!string.IsNullOrEmpty(escolha))
                                    {
                                        if (escolha.Equals("Cancelar")) return;
                                        // The part before the first dash is the user code; for "12
                                        // - ANA" this gives "12".
                                        var codigo = escolha.Split('-')[0].Trim();
                                        // The chosen user is found by comparing each code's text
                                        // with the chosen code, and its name and code are copied
                                        // into a new Usuario.
                                        Usuario usuario = new Usuario { nome = lista.Where(y => y.codigoUsuario.ToString().Equals(codigo))
                                                                                    .Select(x => x.nome)
                                                                                    .FirstOrDefault() };
                                        usuario.codigoUsuario = lista.Where(y => y.codigoUsuario.ToString().Equals(codigo))
                                                                    .Select(x => x.codigoUsuario)
                                                                    .FirstOrDefault();

                                        // logado is the same object as BaseApp.usuarioLogado, so
                                        // the assignments below change the logged user in place.
                                        Usuario logado = BaseApp.usuarioLogado;

                                        // A clinic login always sends the new dentist to the
                                        // server; a failed update throws, and the catch below
                                        // shows its message.
                                        if (BaseApp.usuarioLogado.isClinica)
                                        {
                                            bool transacao = await apiAutenticacao.atualizaLoginClinica(BaseApp.usuarioLogado.tokenSessao, usuario.codigoUsuario.Value);

                                            if (!transacao) throw new Exception("Falha na transissão de dados, tente novamente e alguns instantes!");

                                            logado.codigoUsuario = usuario.codigoUsuario;
                                            logado.nome = usuario.nome;
                                            BaseApp.usuarioLogado = logado;

                                            // The alert is not awaited, so the main page is
                                            // replaced at once while the alert is still being
                                            // shown.
                                            _ = DisplayAlert("Sucesso", "Dentista alterado com sucesso", "OK");
                                            Application.Current.MainPage = new PagMaster();

                                        }
                                        else
                                        {
                                            // Picking the dentist who is already logged in,
                                            // compared by upper-case name, returns without calling
                                            // the server.
                                            if (!escolha.Split('-')[1].Trim().Equals(BaseApp.usuarioLogado.nome.ToUpper()))
                                            {
                                                // A false result leaves the logged user unchanged
                                                // and shows no message.
                                                bool transacao = await apiAutenticacao.atualizaLoginDentista(BaseApp.usuarioLogado.tokenSessao, usuario.codigoUsuario.Value, BaseApp.filialAtual.id);

                                                if (transacao)
                                                {
                                                    logado.nome = usuario.nome;
                                                    logado.codigoUsuario = usuario.codigoUsuario;
                                                    BaseApp.usuarioLogado = logado;

                                                    _ = DisplayAlert("Sucesso", "Dentista alterado com sucesso", "OK");
                                                    Application.Current.MainPage = new PagMaster();
                                                }
                                            }
                                            else
                                                return;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Atenção", ex.Message, "OK");
                            }
                        }
                        else if (item.Comando == "trocar_clinica")
                        {
                            try
                            {
                                ApiFilial apiFilial = new ApiFilial();
                                // Loads the clinics of the logged user; the same list is used for
                                // the choice, for the chosen clinic and for the trocaFilial flag.
                                var filiais = await apiFilial.filialsUsuarioLogado("");
                                Filial filialEscolhida = new Filial();
                                bool transacao = false;
                                var apiDentista = new APIDentista();
                                Usuario userLogado = BaseApp.usuarioLogado;

                                if (filiais.Count() > 1)
                                {
                                    var filiaisSelecionar = new List<Filial>();
                                    for (int i = 0; i < filiais.Count(); i++)
                                    {
                                        // Drops repeated clinic ids, keeping the first clinic seen
                                        // for each id, so the sheet lists each clinic once.
                                        if (!filiaisSelecionar.Exists(x => x.id == filiais[i].id))
                                        {
                                            filiaisSelecionar.Add(filiais[i]);
                                        }
                                    }

                                    string[] split = filiaisSelecionar.OrderBy(y => y.nome)
                                                                      .Select(x => string.Format("{0} - {1}", x.id,
                                                                                                              x.nome.ToUpper()))
                                                                      .ToArray();

                                    string escolha = "";
                                    escolha = await DisplayActionSheet("Por favor, Informe a clínica",
                                                                    "Cancelar", null, split);

                                    if (!string.IsNullOrEmpty(escolha))
                                    {
                                        // Both anonymous objects have the same property name and
                                        // type, so they share one type and the reassignment below
                                        // compiles.
                                        var cdFilial = new { codigoFilial = 0 };
                                        if (escolha.Equals("Cancelar")) return;

                                        // int.Parse throws when the text before the dash is not a
                                        // number, and the catch below turns this into an alert.
                                        cdFilial = new { codigoFilial = int.Parse(escolha.Split('-')[0].Trim()) };

                                        // With multiple registrations enabled, the dentist's
                                        // registrations at the chosen clinic decide which employee
                                        // code the session is moved to. If none are returned, the
                                        // login is not updated and only the clinic changes.
                                        if (BaseApp.configuracoes.MultiplosCadastrosAppDentista)
                                        {
                                            List<LoginDentistaClinica> loginDentistaClinica = await apiDentista.BuscaCadastrosDentista(BaseApp.usuarioLogado.tokenSessao, cdFilial.codigoFilial,false);
                                            if (loginDentistaClinica != null && loginDentistaClinica.Count > 0)
                                            {
                                                var cdFunc = new { codigoUsuario = 0 };

                                                // With several registrations the user picks one;
                                                // choosing the clinic and dentist already active
                                                // returns without changes.
                                                if (loginDentistaClinica.Count > 1)
                                                {
                                                    string escolhaUser = "";
                                                    while (string.IsNullOrEmpty(escolhaUser))
                                                    {
                                                        string[] dentistas = loginDentistaClinica
                                                        .Select(x => string.Format("{0} - {1}", x.cdFuncionario,
                                                                                         x.nmEmpregado.ToUpper()))
                                                        .ToArray();

                                                        escolhaUser = await DisplayActionSheet("Por favor, Informe o dentista",
                                                                         "Cancelar", null, dentistas);
                                                    }

                                                    if (escolhaUser.Equals("Cancelar")) return;

                                                    cdFunc = new { codigoUsuario = int.Parse(escolhaUser.Split('-')[0].Trim()) };
                                                    if (cdFilial.codigoFilial == BaseApp.filialAtual.id && cdFunc.codigoUsuario == BaseApp.usuarioLogado.codigoUsuario) return;
                                                }
                                                else
                                                {
                                                    // With a single registration, choosing the current
                                                    // clinic returns without changes; otherwise that
                                                    // registration's employee code is used.
                                                    if (cdFilial.codigoFilial == BaseApp.filialAtual.id) return;
                                                    cdFunc = new { codigoUsuario = loginDentistaClinica[0].cdFuncionario };
                                                }

                                                APIAutenticacao apiAutenticacao = new APIAutenticacao();
                                                transacao = await apiAutenticacao.atualizaLoginDentista(BaseApp.usuarioLogado.tokenSessao, cdFunc.codigoUsuario, cdFilial.codigoFilial);

                                                if (transacao)
                                                {
                                                    // userLogado is the same object as
                                                    // BaseApp.usuarioLogado, so the name and code of the
                                                    // chosen registration are written into the current
                                                    // user, and the rebuild below carries them over.
                                                    userLogado.nome = loginDentistaClinica.Where(x => x.cdFuncionario == cdFunc.codigoUsuario).Select(y => y.nmEmpregado).FirstOrDefault();
                                                    userLogado.codigoUsuario = cdFunc.codigoUsuario;
                                                }
                                            }
                                        }
                                        // The chosen clinic is looked up by id in the list as
                                        // returned by the API, not in the deduplicated one.
                                        filialEscolhida = filiais.Where(f => f.id == cdFilial.codigoFilial).FirstOrDefault();
                                    }
                                    else 
                                        return;

                                }
                                else
                                {
                                    // With one clinic it is used directly; with an empty list this
                                    // is null, reading its id next throws, and the catch below
                                    // shows the message.
                                    filialEscolhida = filiais.FirstOrDefault();                                
                                }

                                bool biometriaFacial = await apiFilial.biometriaFacial(filialEscolhida.id, "");
                                // Builds a new logged user from the current one, taking the name
                                // and code from userLogado and falling back to the current name
                                // when that one is empty. The clinic, the clinic-switch flag and
                                // the facial biometry flag come from the choice just made.
                                BaseApp.usuarioLogado = new Usuario
                                {
                                    nome = !string.IsNullOrEmpty(userLogado.nome) ? userLogado.nome : BaseApp.usuarioLogado.nome,
                                    tokenAutenticacao = BaseApp.usuarioLogado.tokenAutenticacao,
                                    tokenSessao = BaseApp.usuarioLogado.tokenSessao,
                                    agenda = BaseApp.usuarioLogado.agenda,
                                    carteira = BaseApp.usuarioLogado.carteira,
                                    email = BaseApp.usuarioLogado.email,
                                    planos = BaseApp.usuarioLogado.planos,
                                    site = BaseApp.usuarioLogado.site,
                                    telefone = BaseApp.usuarioLogado.telefone,
                                    codigoDependente = BaseApp.usuarioLogado.codigoDependente,
                                    codigoGrauParentesco = BaseApp.usuarioLogado.codigoGrauParentesco,
                                    codigoUsuario = userLogado.codigoUsuario,
                                    cpf = BaseApp.usuarioLogado.cpf,
                                    idPlano = BaseApp.usuarioLogado.idPlano,
                                    dataAtualizacao = BaseApp.usuarioLogado.dataAtualizacao,
                                    listaPlanos = BaseApp.usuarioLogado.listaPlanos,
                                    usuario = BaseApp.usuarioLogado.usuario,
                                    codigoFilial = filialEscolhida.id,
                                    trocaFilial = filiais.Count > 1,
                                    biometriaFacialFilial = biometriaFacial,
                                    isClinica = BaseApp.usuarioLogado.isClinica,
                                    cdCargo = BaseApp.usuarioLogado.cdCargo
                                };

                                BaseApp.filialAtual = filialEscolhida;
                                // The "TROCAR CLÍNICA" item is kept only while the user has more
                                // than one clinic. It is inserted before the last menu item and
                                // matched by lower-case title, so it is never added twice.
                                if (BaseApp.usuarioLogado.trocaFilial)
                                {
                                    var menu_ = BaseApp.configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("trocar clínica"));
                                    if (menu_ == null)
                                    {
                                        BaseApp.configuracoes.aplicacao.menu.itens.Insert
                                        (BaseApp.configuracoes.aplicacao.menu.itens.Count - 1,
                                        new MenuItem
                                        {
                                            Icone = "baseline_refresh_black",
                                            Titulo = "TROCAR CLÍNICA",
                                            Comando = "trocar_clinica",
                                            Ordem = 1
                                        });
                                    }
                                }
                                else
                                {
                                    BaseApp.configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("trocar clínica")).ToList().ForEach(menu => BaseApp.configuracoes.aplicacao.menu.itens.Remove(menu));
                                }

                                var ativo = BaseApp.configuracoes.ConfigApp.ExibeElegibilidadeAppDentista;
                                // The "ELEGIBILIDADE" item is shown only when the chosen clinic
                                // uses facial biometry and the configuration enables it; otherwise
                                // every item with that title is removed.
                                if (BaseApp.usuarioLogado.biometriaFacialFilial && ativo)
                                {
                                    var menu_ = BaseApp.configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("elegibilidade"));
                                    if (menu_ == null)
                                    {
                                        BaseApp.configuracoes.aplicacao.menu.itens.Insert
                                        (BaseApp.configuracoes.aplicacao.menu.itens.Count - 1,
                                        new MenuItem
                                        {
                                            Icone = "baseline_search_black_24",
                                            Titulo = "ELEGIBILIDADE",
                                            Tipo = typeof(PagElegibilidade),
                                            Comando = "elegibilidade",
                                            Ordem = 5
                                        });
                                    }
                                }
                                else
                                {
                                    BaseApp.configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("elegibilidade")).ToList().ForEach(menu => BaseApp.configuracoes.aplicacao.menu.itens.Remove(menu));
                                }

                                // Not awaited, so the main page is replaced while the alert is
                                // still open.
                                _ = DisplayAlert("Sucesso", "Clínica alterada com sucesso", "OK");
                                Application.Current.MainPage = new PagMaster();

                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Atenção", ex.Message, "OK");
                            }
                        }
                        else
                        {
                            // An item without parameters is created through its parameterless
                            // constructor.
                            if (item.Parametros == null)
                            {
                                await Navigation.PushAsync((Page)Activator.CreateInstance(item.Tipo));
                            }
                            else
                            {
                                var constructors = item.Tipo.GetConstructors();
                                // Picks the first public constructor whose parameter count matches
                                // the stored parameters; parameter types are not compared. If none
                                // matches, ct is null, the next line throws, and the outer catch
                                // shows the error.
                                var ct = constructors.FirstOrDefault(obj => obj.GetParameters().Length == item.Parametros.Length);
                                var parameters = new object[item.Parametros.Length];
                                var ctparams = ct.GetParameters();
                                for (int x = 0; x < ctparams.Length; x++)
                                {
                                    if (ctparams[x].ParameterType.IsEnum)
                                    {
                                        // Enum parameters are parsed from the stored value's text,
                                        // so a stored "Agenda" becomes the enum member with that
                                        // name.
                                        parameters[x] = Enum.Parse(ctparams[x].ParameterType, item.Parametros[x].ToString());
                                    }
                                    else
                                    {
                                        // Other values are converted to the parameter's type; a
                                        // stored long 5 becomes int 5 for an int parameter, and
                                        // values that cannot be converted throw, which the outer
                                        // catch reports.
                                        parameters[x] = Convert.ChangeType(item.Parametros[x], ctparams[x].ParameterType);
                                    }
                                }
                                var pag = (Page)ct.Invoke(parameters);
                                await Navigation.PushAsync(pag);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Erro", ex.Message, "OK");
                    }
                };

                nw.Children.Add(img);
                nw.Children.Add(lb);
                // Places the cell at column idx and row row of the grid built above.
                grdMenu.Children.Add(nw, idx, row);
                idx++;
            }
        }
    }
}
