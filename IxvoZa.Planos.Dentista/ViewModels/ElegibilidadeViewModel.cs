/*
 * Runs an eligibility search screen: the bound PesquisaTipo and PesquisaValor filters feed
 * OnPesquisar, run through the Pesquisar command, which fetches the dependants matching the filter
 * and then loads client data into Itens. With exactly one dependant it queries by the original
 * filter; with several it asks the user to pick one in an action sheet and queries by that
 * dependant's id, or by CPF when the id is not positive. A processing indicator covers the search
 * and is hidden in a finally block, and any error, an empty filter included, appears as an alert.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ElegibilidadeViewModel : PageViewModel
    {
        private String pesquisaValor;
        private ObservableCollection<DadosCliente> itens;
        private String pesquisaTipo;

        public String PesquisaValor
        {
            get { return pesquisaValor; }
            set
            {
                pesquisaValor = value;
                base.OnPropertyChanged("PesquisaValor");
            }
        }

        public ObservableCollection<DadosCliente> Itens
        {
            get { return itens; }
            set
            {
                itens = value;
                base.OnPropertyChanged("Itens");
            }
        }

        public String PesquisaTipo
        {
            get { return pesquisaTipo; }
            set
            {
                pesquisaTipo = value;
                base.OnPropertyChanged("PesquisaTipo");
            }
        }

        public ICommand Pesquisar { get; set; }
        

        private void inicializador()
        {
            // The command is created once, from the constructor, so bindings see it from the
            // start.
            Pesquisar = new Command(OnPesquisar);
        }

        public ElegibilidadeViewModel()
        {
            inicializador();
        }

        /// <summary>
        /// Being async void, callers cannot await it; every exception is handled by the catch below
        /// instead.
        /// </summary>
        public async void OnPesquisar()
        {
            try
            {
                pagina.ToolbarItems.Clear();

                ExibirCaixaProcessamento();
                ApiElegibilidade api = new ApiElegibilidade();
                List<DadosCliente> lista = new List<DadosCliente>();

                // Validation runs after the indicator is shown; throwing here routes the message
                // "Filtro inválido." to the alert in the catch.
                if (String.IsNullOrEmpty(PesquisaTipo) || String.IsNullOrEmpty(pesquisaValor)) throw new Exception("Filtro inválido.");

                APIDocumentacao apiDocumentacao = new APIDocumentacao();
                List<Dependente> dependentes = await apiDocumentacao.recuperarDependentes(PesquisaTipo, PesquisaValor);

                // No dependants leaves lista empty, so Itens is reset to an empty collection.
                if (dependentes.Count == 1)
                {
                    lista = await api.recuperaDadosCliente(PesquisaTipo, PesquisaValor);
                }
                else if (dependentes.Count > 1)
                {
                    String[] options = dependentes.Select(sel => $"{sel.id} - {sel.nome}").ToArray();
                    String answer = await pagina.DisplayActionSheet("Selecione", "Cancelar", null, options);
                    if (!String.IsNullOrEmpty(answer))
                    {
                        // Each option is "id - name", so dependants sharing a name stay apart.
                        Dependente temp = dependentes.FirstOrDefault(obj => $"{obj.id} - {obj.nome}".Equals(answer));
                        // An answer that matches no option leaves temp null, so lista stays empty.
                        if (temp != null)
                        {
                            // For example, a dependant with id 0 is looked up by "CPF DEPENDENTE"
                            // with its cpf instead.
                            if (temp.id > 0)
                            {
                                lista = await api.recuperaDadosCliente("ID DEPENDENTE", temp.id.ToString());
                            }
                            else
                                lista = await api.recuperaDadosCliente("CPF DEPENDENTE", temp.cpf);
                        }
                    }
                }

                // The whole collection is replaced, so results from earlier searches never
                // accumulate.
                Itens = new ObservableCollection<DadosCliente>(lista);
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Atenção", ex.Message, "OK");

            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }
    }
}
