/*
 * Runs the dentist app's master-detail shell: the side menu comes from the configured item list,
 * and picking an entry either logs out, switches the active dentist, switches the active clinic
 * (branch), or opens that entry's page in the detail area. State is shared through the static
 * BaseApp fields (usuarioLogado, filialAtual, configuracoes), which the handlers read, mutate and
 * write back. The menu list in the configuration is edited in place, adding or removing the
 * productivity, clinic-switch and eligibility entries, and is then rebound to the list view sorted
 * by Ordem. OnAppearing and both switch flows call the cargo lookup and menu toggle defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxvoZa.Core.Configuracao;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = IxvoZa.Core.Configuracao.MenuItem;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagMaster : MasterDetailPage
    {
        /// <summary>
        /// One-shot flag: true only until the first OnAppearing, so the menu opens on the first
        /// appearance and is closed on later ones.
        /// </summary>
        private bool isPresented;

        public PagMaster()
        {
            InitializeComponent();
            isPresented = true;
            // Subscribes before any appearance, so taps are handled from the start;
            // BaseApp.filialAtual must already be set when the page is built, because its name is
            // read on the next line.
            menuPage.ltvItens.ItemSelected += LtvItens_ItemSelected;
            menuPage.clinicaAtual.Text = BaseApp.filialAtual.nome;
        }

        /// <summary>
        /// async void override, so exceptions from the awaited lookup are not caught here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Applies the flag's current value, then clears it; for example, first call opens the
            // menu (true), a later return to this page closes it (false).
            IsPresented = isPresented;
            isPresented = false;

            if (BaseApp.usuarioLogado != null)
            {
                if (BaseApp.usuarioLogado.isClinica)
                {
                    menuPage.usuarioLogado.Text = BaseApp.usuarioLogado.nome;
                }

                // The cargo lookup and productivity toggle run only when the home page is not in
                // icon mode.
                if (!BaseApp.configuracoes.ConfigApp.ExibeIconesPagInicialAppDentista)
                {
                    int cdCargo = await buscaCargoDentista();

                    // Writes the cargo into the shared logged-in user object, including 0 when
                    // none was found.
                    Usuario u = BaseApp.usuarioLogado;
                    u.cdCargo = cdCargo;
                    BaseApp.usuarioLogado = u;

                    // A cargo of 0 also goes through here, which removes the productivity entry.
                    ExibeOcultaMenuProdutividade(cdCargo);
                }
            }
        }


        protected override bool OnBackButtonPressed() => true;


        /// <summary>
        /// Returns the position code of the logged-in dentist, or 0 when no user is logged in, the
        /// API returns null, or the code is not positive; OnAppearing uses this lowercase variant.
        /// </summary>
        public async Task<int> buscaCargoDentista()
        {
            APIDentista api = new APIDentista();
            Core.Models.Dentista dentista = BaseApp.usuarioLogado != null ? await api.BuscaDentista() : null;

            if (dentista != null && dentista.cdFuncionarioCargo > 0)
            {
                return dentista.cdFuncionarioCargo;
            }

            return 0;
        }


        /// <summary>
        /// Same lookup and same 0 fallback as buscaCargoDentista; the dentist-switch flow calls
        /// this variant.
        /// </summary>
        public async Task<int> BuscaCargoDentista()
        {
            APIDentista api = new APIDentista();
            Core.Models.Dentista dentista = BaseApp.usuarioLogado != null ? await api.BuscaDentista() : null;

            if (dentista != null && dentista.cdFuncionarioCargo > 0)
            {
                return dentista.cdFuncionarioCargo;
            }

            return 0;
        }

        /// <summary>
        /// Shows the productivity entry only for cargo 32 and removes it for any other value, then
        /// rebinds the menu.
        /// </summary>
        public void ExibeOcultaMenuProdutividade(int cdCargo)
        {
            Configuracoes config = BaseApp.configuracoes;

            if (cdCargo != 32)
            {
                // Matches the title case-insensitively and removes every match; ToList takes a
                // snapshot first, because removing from the list while the Where query is still
                // enumerating it would throw.
                config.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("produtividade")).ToList().ForEach(menu => config.aplicacao.menu.itens.Remove(menu));
            }
            else if (config.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("produtividade")) == null)
            {
                // Added only when missing, so repeated calls with 32 never duplicate it; it goes
                // before the current last item, e.g. index 4 in a five-item list, though the
                // displayed order comes from Ordem.
                config.aplicacao.menu.itens.Insert(config.aplicacao.menu.itens.Count - 1, new Core.Configuracao.MenuItem { Icone = "ic_attach_money_black_24dp", Titulo = "PRODUTIVIDADE", Comando = "produtividade", Tipo = typeof(PagProdutividade), Ordem = 4 });
            }

            BaseApp.configuracoes = config;
            // The view gets a new list sorted by Ordem, while the stored list keeps its insertion
            // order.
            menuPage.ltvItens.ItemsSource = config.aplicacao.menu.itens.OrderBy(sel => sel.Ordem).ToList();
        }


        /// <summary>
        /// Also fires when a branch resets SelectedItem to null; the null check below turns that
        /// re-entry into a no-op.
        /// </summary>
        private async void LtvItens_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MenuItem menu = e.SelectedItem as MenuItem;

            if (menu != null)
            {
                // Logout is matched by title, compared in lower case, not by command.
                if (!string.IsNullOrEmpty(menu.Titulo) && menu.Titulo.ToLower() == "sair")
                {
                    if (await DisplayAlert("", "Deseja realmente sair do aplicativo?", "Sim", "Não"))
                    {
                        APIAutenticacao api = new APIAutenticacao();
                        await api.desconectarUsuario();

                        // The login page type comes from configuration and is instantiated by
                        // reflection, so it needs a parameterless constructor; the whole app root
                        // is replaced, not just the detail.
                        Type paginaLogin = BaseApp.configuracoes.paginaLogin;
                        BaseApp.usuarioLogado = null;
                        Application.Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(paginaLogin));

                        IsPresented = false;
                    }
                    // Clearing the selection lets the same entry be tapped again, whether or not
                    // the user confirmed.
                    menuPage.ltvItens.SelectedItem = null;

                }
                else if (menu.Comando == "trocar_dentista")
                {
                    try
                    {
                        APIAutenticacao api = new APIAutenticacao();

                        // With one or no employees nothing happens, apart from clearing the
                        // selection in finally.
                        if (BaseApp.listaFuncionarios.Count > 1)
                        {
                            List<Usuario> funcionarios = BaseApp.listaFuncionarios;
                            // Each option reads "code - NAME", sorted by name, e.g. "15 - ANA";
                            // the code is later recovered from the text before the first '-'.
                            string[] arr = funcionarios.OrderBy(y => y.nome).Select(x => string.Format("{0} - {1}", x.codigoUsuario, x.nome.ToUpper())).ToArray();

                            string confirmado = "";
                            // Dismissing the sheet without a choice yields null or empty and shows
                            // it again; the cancel button returns the text "Cancelar".
                            while (string.IsNullOrEmpty(confirmado))
                            {
                                confirmado = await DisplayActionSheet("Por favor, informe o dentista", "Cancelar", null, arr);
                            }

                            if (!string.IsNullOrEmpty(confirmado))
                            {
                                string codigoDentista = confirmado.Split('-')[0].Trim();

                                // Choosing Cancel or the dentist already logged in ends the flow;
                                // the finally block still clears the selection.
                                if (confirmado.Equals("Cancelar") || codigoDentista.Equals(BaseApp.usuarioLogado.codigoUsuario.ToString()))
                                {
                                    return;
                                }

                                // Name and code are looked up again by comparing each employee's
                                // code as a string with the parsed prefix.
                                Usuario usuario = new Usuario { nome = funcionarios.Where(y => y.codigoUsuario.ToString().Equals(codigoDentista)).Select(x => x.nome).FirstOrDefault() };
                                usuario.codigoUsuario = (int)funcionarios.Where(y => y.codigoUsuario.ToString().Equals(codigoDentista)).Select(x => x.codigoUsuario).FirstOrDefault();
                                bool loginAtualizado = false;

                                // Clinic logins update through the clinic endpoint; otherwise the
                                // dentist endpoint is used only when the name after the '-'
                                // differs from the current one, else the flow stops.
                                if (BaseApp.usuarioLogado.isClinica)
                                {
                                    loginAtualizado = await api.atualizaLoginClinica(BaseApp.usuarioLogado.tokenSessao, (int)usuario.codigoUsuario);
                                }
                                else if (!confirmado.Split('-')[1].Trim().Equals(BaseApp.usuarioLogado.nome))
                                {
                                    loginAtualizado = await api.atualizaLoginDentista(BaseApp.usuarioLogado.tokenSessao, (int)usuario.codigoUsuario, BaseApp.filialAtual.id);
                                }
                                else
                                {
                                    return;
                                }

                                // A failed update throws, so the catch below shows the message and
                                // the cargo refresh is skipped.
                                if (loginAtualizado)
                                {
                                    menuPage.usuarioLogado.Text = usuario.nome;
                                    // Mutates the shared user object in place before assigning it
                                    // back.
                                    Usuario u = BaseApp.usuarioLogado;
                                    u.nome = usuario.nome;
                                    u.codigoUsuario = usuario.codigoUsuario;
                                    BaseApp.usuarioLogado = u;
                                    await DisplayAlert("Sucesso", "Dentista alterado com sucesso", "OK");
                                }
                                else
                                {
                                    throw new Exception("Falha na transissão de dados, tente novamente e alguns instantes!");
                                }

                                // Unlike OnAppearing, a cargo of 0 leaves the menu as it was.
                                int cdCargo = await BuscaCargoDentista();
                                if (cdCargo > 0)
                                {
                                    ExibeOcultaMenuProdutividade(cdCargo);
                                }

                            }
                        }
                    }
                    catch (Exception er)
                    {
                        await DisplayAlert("Atenção", er.Message, "OK");
                    }
                    finally
                    {
                        menuPage.ltvItens.SelectedItem = null;
                    }

                }
                else if (!string.IsNullOrEmpty(menu.Titulo) && menu.Titulo.ToLower() == "trocar clínica")
                {
                    try
                    {
                        ApiFilial apiFilial = new ApiFilial();
                        Filial filialSelecionada = new Filial();

                        Usuario usuario = new Usuario();

                        bool biometriaFacialFilial = false;

                        //capturando as filiais
                        List<Filial> filiais = await apiFilial.filialsUsuarioLogado("");

                        APIDentista apiDentista = new APIDentista();

                        Usuario user = BaseApp.usuarioLogado;

                        // With zero or one branch no prompt is shown and the first branch (or
                        // null) is used directly.
                        if (filiais.Count > 1)
                        {
                            // Drops repeated ids, keeping the first occurrence of each, so the
                            // sheet lists each branch once.
                            var filiaisSelecionar = new List<Filial>();

                            for (int y = 0; y < filiais.Count; y++)
                            {
                                var filialIncluida = filiaisSelecionar.Exists(x => x.id == filiais[y].id);

                                if (!filialIncluida)
                                {
                                    filiaisSelecionar.Add(filiais[y]);
                                }

                            }


                            // Options read "id - NAME", sorted by name; this sheet is shown once,
                            // not repeated until a choice.
                            string[] arr = filiaisSelecionar.OrderBy(y => y.nome).Select(x => string.Format("{0} - {1}", x.id, x.nome.ToUpper())).ToArray();
                            string confirmado = await DisplayActionSheet("Por favor, Informe a clínica", "Cancelar", null, arr);

                            bool loginAtualizado = false;
                            int codigoFilial;

                            if (!string.IsNullOrEmpty(confirmado))
                            {
                                if (!confirmado.Equals("Cancelar"))
                                {
                                    // Int32.Parse throws on a non-numeric prefix; the catch below
                                    // displays that message.
                                    codigoFilial = Int32.Parse(confirmado.Split('-')[0].Trim());

                                    // With multiple registrations enabled, the dentist records for
                                    // the chosen branch decide which login to switch to.
                                    if (BaseApp.configuracoes.MultiplosCadastrosAppDentista)
                                    {
                                        List<LoginDentistaClinica> loginDentista = await apiDentista.BuscaCadastrosDentista(BaseApp.usuarioLogado.tokenSessao, codigoFilial, false);

                                        if (loginDentista != null && loginDentista.Count > 0)
                                        {
                                            int codigoUsuario;

                                            // Several records require picking one; with a single
                                            // record it is used without a prompt.
                                            if (loginDentista.Count > 1)
                                            {
                                                string dentistaEscolhido = "";

                                                arr = loginDentista.Select(x => string.Format("{0} - {1}", x.cdFuncionario, x.nmEmpregado.ToUpper())).ToArray();

                                                // Re-shows while dismissed without a choice; Cancel
                                                // returns "Cancelar".
                                                while (string.IsNullOrEmpty(dentistaEscolhido))
                                                {
                                                    dentistaEscolhido = await DisplayActionSheet("Por favor, Informe o dentista", "Cancelar", null, arr);
                                                }

                                                if (dentistaEscolhido.Equals("Cancelar"))
                                                {
                                                    return;
                                                }

                                                codigoUsuario = int.Parse(dentistaEscolhido.Split('-')[0].Trim());

                                                // Picking the same branch and the same dentist
                                                // already active ends the flow with no change.
                                                if ((codigoFilial == BaseApp.filialAtual.id) && (codigoUsuario == BaseApp.usuarioLogado.codigoUsuario))
                                                {
                                                    return;
                                                }

                                                arr = null;
                                            }
                                            else
                                            {
                                                // With one record, picking the current branch ends
                                                // the flow.
                                                if (codigoFilial == BaseApp.filialAtual.id)
                                                {
                                                    return;
                                                }

                                                codigoUsuario = loginDentista[0].cdFuncionario;
                                            }

                                            APIAutenticacao api = new APIAutenticacao();
                                            // If this returns false, user keeps its previous name
                                            // and code and the flow still continues to the branch
                                            // switch below.
                                            loginAtualizado = await api.atualizaLoginDentista(BaseApp.usuarioLogado.tokenSessao, codigoUsuario, codigoFilial);

                                            if (loginAtualizado)
                                            {
                                                // user references the same object as
                                                // BaseApp.usuarioLogado, so these assignments change
                                                // the shared user immediately.
                                                user.nome = loginDentista.Where(y => y.cdFuncionario == codigoUsuario).Select(y => y.nmEmpregado).FirstOrDefault();
                                                user.codigoUsuario = codigoUsuario;

                                                // FirstOrDefault yields 0 when no record matches,
                                                // which skips the menu toggle.
                                                int cdCargo = loginDentista.Where(y => y.cdFuncionario == codigoUsuario).Select(y => y.cdCargo).FirstOrDefault();

                                                if (cdCargo > 0)
                                                {
                                                    ExibeOcultaMenuProdutividade(cdCargo);
                                                }
                                            }
                                        }

                                        // When the record list is null or empty no login update
                                        // happens, but the branch is still switched.
                                        filialSelecionada = filiais.FirstOrDefault(f => f.id == codigoFilial);
                                    }
                                    else
                                    {
                                        filialSelecionada = filiais.FirstOrDefault(f => f.id == codigoFilial);
                                    }

                                }
                                else
                                {
                                    return;
                                }

                            }
                            else
                            {
                                // Dismissing the branch sheet ends the flow, and the assignment
                                // here has no later effect.
                                filialSelecionada = filiais.FirstOrDefault();

                                return;
                            }
                        }
                        else
                        {
                            // With an empty list this is null, so the biometrics call below throws
                            // and the catch shows its message.
                            filialSelecionada = filiais.FirstOrDefault();
                        }

                        // Asks whether the selected branch uses facial biometrics; this drives the
                        // eligibility entry below.
                        biometriaFacialFilial = await apiFilial.biometriaFacial(filialSelecionada.id, "");

                        // Builds a fresh user that keeps the session and profile fields, takes
                        // name and code from user (possibly just updated), and records the new
                        // branch; trocaFilial uses the count before duplicates were removed.
                        usuario = new Usuario
                        {
                            nome = user.nome,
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
                            codigoUsuario = user.codigoUsuario,
                            cpf = BaseApp.usuarioLogado.cpf,
                            idPlano = BaseApp.usuarioLogado.idPlano,
                            dataAtualizacao = BaseApp.usuarioLogado.dataAtualizacao,
                            listaPlanos = BaseApp.usuarioLogado.listaPlanos,
                            usuario = BaseApp.usuarioLogado.usuario,
                            codigoFilial = filialSelecionada.id,
                            trocaFilial = filiais.Count > 1,
                            biometriaFacialFilial = biometriaFacialFilial,
                            isClinica = BaseApp.usuarioLogado.isClinica,
                            cdCargo = BaseApp.usuarioLogado.cdCargo
                        };

                        BaseApp.usuarioLogado = usuario;
                        BaseApp.filialAtual = filialSelecionada;

                        menuPage.clinicaAtual.Text = filialSelecionada.nome;

                        menuPage.usuarioLogado.Text = usuario.nome;
                        List<MenuItem> menus = BaseApp.configuracoes.aplicacao.menu.itens;

                        // The clinic-switch entry is kept only while the user has more than one
                        // branch, and is added at most once.
                        if (BaseApp.usuarioLogado.trocaFilial)
                        {
                            if (menus.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("trocar clínica")) == null)
                            {
                                menus.Insert(menus.Count - 1, new MenuItem { Icone = "baseline_refresh_black", Titulo = "TROCAR CLÍNICA", Comando = "trocar_clinica", Ordem = 1 });
                            }
                        }
                        else
                        {
                            menus.Where(obj => obj.Titulo.ToLower().Equals("trocar clínica")).ToList().ForEach(item => menus.Remove(item));
                        }

                        bool ExibeElegibilidadeAppDentista = BaseApp.configuracoes.ConfigApp.ExibeElegibilidadeAppDentista;
                        Configuracoes config = BaseApp.configuracoes;
                        // Eligibility needs both the branch's biometrics flag and the app setting;
                        // the page type falls back to PagElegibilidade when none is configured.
                        if (BaseApp.usuarioLogado.biometriaFacialFilial  && ExibeElegibilidadeAppDentista)
                        {
                            if (menus.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("elegibilidade")) == null)
                            {
                                menus.Insert(menus.Count - 1, new MenuItem { Icone = "baseline_search_black_24", Titulo = "ELEGIBILIDADE", Tipo = config.pagElegibilidade != null ? config.pagElegibilidade : typeof(PagElegibilidade), Comando = "elegibilidade", Ordem = 5 });
                            }
                        }
                        else
                        {
                            menus.Where(obj => obj.Titulo.ToLower().Equals("elegibilidade")).ToList().ForEach(item => menus.Remove(item));
                        }

                        // Same pattern as the productivity toggle: display sorted by Ordem,
                        // storage in insertion order.
                        menuPage.ltvItens.ItemsSource = menus.OrderBy(sel => sel.Ordem).ToList();

                        // menus is the same list object already held by the configuration;
                        // assigning it back keeps the write explicit.
                        config.aplicacao.menu.itens = menus;
                        BaseApp.configuracoes = config;

                        // Replaces the detail with a fresh home page so screens from the previous
                        // branch are discarded.
                        Detail = new NavigationPage(new PagInicial());
                        await DisplayAlert("Sucesso", "Clínica alterada com sucesso", "OK");
                    }
                    catch (Exception er)
                    {
                        await DisplayAlert("Atenção", er.Message, "OK");
                    }
                    finally
                    {
                        menuPage.ltvItens.SelectedItem = null;
                    }

                }
                else
                {
                    // In icon or banner mode the page is pushed on top of the current detail
                    // stack, so back returns to it; otherwise the detail is replaced outright.
                    if (BaseApp.configuracoes.ConfigApp.ExibeIconesPagInicialAppDentista || BaseApp.configuracoes.ConfigApp.ExibeBannerAppDentista)
                    {
                        // menu.Tipo must be a Page type with a parameterless constructor, since
                        // Activator creates it by reflection.
                        await Detail.Navigation.PushAsync((Page)Activator.CreateInstance(menu.Tipo));
                    }
                    else
                    {
                        Detail = new NavigationPage((Page)Activator.CreateInstance(menu.Tipo));
                    }

                    menuPage.ltvItens.SelectedItem = null;
                    // Closes the side menu after navigating.
                    IsPresented = false;
                }

            }
        }


    }
}
