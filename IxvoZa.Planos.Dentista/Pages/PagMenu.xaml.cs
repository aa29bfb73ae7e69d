/*
 * Builds the dentist app's side menu each time the page is constructed. It edits the shared menu
 * item list in BaseApp.configuracoes according to the logged-in user's flags, then binds a sorted
 * copy of that list to the list view. The switch-dentist, switch-clinic and eligibility entries
 * are each added only if absent and removed otherwise, so building the page again does not
 * duplicate them. BaseApp.usuarioLogado and BaseApp.configuracoes with its menu must be set before
 * construction.
 */
using IxvoZa.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagMenu : ContentPage
    {
        public PagMenu()
        {
            InitializeComponent();

            // Clinic users, and users who cannot switch branch but have more than one employee
            // listed, see the clinic grid and never keep the switch-clinic entry.
            if ((BaseApp.usuarioLogado.isClinica) ||
                (!BaseApp.usuarioLogado.trocaFilial && BaseApp.listaFuncionarios != null && BaseApp.listaFuncionarios.Count > 1))
            {
                var configuracoes = BaseApp.configuracoes;

                // The switch-dentist entry is offered only when there is more than one employee;
                // with one or none, any existing entry is removed.
                if (BaseApp.listaFuncionarios.Count > 1)
                {
                    // The lookup compares the lowercased command, so an entry that already exists
                    // is not inserted again. Inserting at Count - 1 places the new item before the
                    // current last item and needs the list to hold at least one item.
                    if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Comando.ToLower().Equals("trocar_dentista")) == null)
                    {
                        configuracoes.aplicacao.menu.itens.Insert(configuracoes.aplicacao.menu.itens.Count - 1, new Core.Configuracao.MenuItem() { Icone = "baseline_refresh_black", Titulo = "TROCAR DENTISTA", Comando = "trocar_dentista", Ordem = 1 });
                    }
                }
                else
                {
                    // ToList copies the matches first, so removing them does not change the list
                    // while it is being enumerated.
                    configuracoes.aplicacao.menu.itens.Where(obj => obj.Comando.ToLower().Equals("trocar_dentista")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));
                }

                // Switch-clinic entries are matched by their lowercased title rather than by their
                // command.
                if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("trocar clínica")) != null)
                {
                    configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("trocar clínica")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));
                }

                BaseApp.configuracoes = configuracoes;

                GdClinica.IsVisible = true;
            }
            else
            {
                var configuracoes = BaseApp.configuracoes;

                if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Comando.ToLower().Equals("trocar_dentista")) != null)
                {
                    configuracoes.aplicacao.menu.itens.Where(obj => obj.Comando.ToLower().Equals("trocar_dentista")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));
                }

                // Users allowed to switch branch see the clinic grid and get the switch-clinic
                // entry.
                if (BaseApp.usuarioLogado.trocaFilial)
                {
                    GdClinica.IsVisible = true;

                    if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("trocar clínica")) == null)
                    {
                        configuracoes.aplicacao.menu.itens.Insert(configuracoes.aplicacao.menu.itens.Count - 1, new Core.Configuracao.MenuItem() { Icone = "baseline_refresh_black", Titulo = "TROCAR CLÍNICA", Comando = "trocar_clinica", Ordem = 1 });

                        BaseApp.configuracoes = configuracoes;
                    }
                }
                else
                {
                    GdClinica.IsVisible = false;

                    configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("trocar clínica")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));

                    BaseApp.configuracoes = configuracoes;
                }
            }

            // The eligibility entry is decided separately from the branches above and needs both
            // the branch's facial biometrics flag and the app setting.
            var habilitarElegibilidadeApp = BaseApp.configuracoes.ConfigApp.ExibeElegibilidadeAppDentista;

            if (BaseApp.usuarioLogado.biometriaFacialFilial && habilitarElegibilidadeApp)
            {
                var configuracoes = BaseApp.configuracoes;

                if (configuracoes.aplicacao.menu.itens.FirstOrDefault(obj => obj.Titulo.ToLower().Equals("elegibilidade")) == null)
                {
                    // The page type comes from the configured eligibility page when one is set,
                    // and otherwise defaults to PagElegibilidade.
                    configuracoes.aplicacao.menu.itens.Insert(configuracoes.aplicacao.menu.itens.Count - 1, new Core.Configuracao.MenuItem() { Icone = "baseline_search_black_24", Titulo = "ELEGIBILIDADE", Tipo = configuracoes.pagElegibilidade != null ? configuracoes.pagElegibilidade : typeof(PagElegibilidade), Comando = "elegibilidade", Ordem = 5 });

                    BaseApp.configuracoes = configuracoes;
                }
            }
            else
            {
                var configuracoes = BaseApp.configuracoes;

                configuracoes.aplicacao.menu.itens.Where(obj => obj.Titulo.ToLower().Equals("elegibilidade")).ToList().ForEach(menu => configuracoes.aplicacao.menu.itens.Remove(menu));

                BaseApp.configuracoes = configuracoes;
            }

            // OrderBy is stable, so items with equal Ordem keep their list order. For example, two
            // items with Ordem 1 appear in the order they were inserted.
            ltvItens.ItemsSource = BaseApp.configuracoes.aplicacao.menu.itens.OrderBy(sel => sel.Ordem).ToList();
        }
    }
}
