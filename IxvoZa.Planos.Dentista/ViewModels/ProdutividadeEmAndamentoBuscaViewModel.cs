/*
 * Searches in-progress productivity of the current branch for a date range and opens the results.
 * The constructor sets the clinic or dentist label and both dates to today. OnPesquisar fetches
 * the items, sorts them by date and hands them to a new PagProdutividadeEmAndamento's view model
 * before pushing it. BaseApp.filialAtual must be set, since OnPesquisar always reads its id.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for the in-progress productivity search: a period of the current branch.
    /// </summary>
    public class ProdutividadeEmAndamentoBuscaViewModel : PageViewModel
    {
        public string FilialOuDentistaAtual { get; set; }

        private DateTime dataInicial;
        public DateTime DataInicial
        {
            get { return dataInicial; }
            set { dataInicial = value; OnPropertyChanged("DataInicial"); }
        }

        private DateTime dataFinal;
        public DateTime DataFinal
        {
            get { return dataFinal; }
            set { dataFinal = value; OnPropertyChanged("DataFinal"); }
        }
        public ICommand Pesquisar { get; set; }

        public ProdutividadeEmAndamentoBuscaViewModel() : base()
        {
            // A clinic user is labelled with its own name; anyone else gets the branch name
            // without trailing spaces.
            FilialOuDentistaAtual = BaseApp.usuarioLogado.isClinica ? BaseApp.usuarioLogado.nome : BaseApp.filialAtual.nome.TrimEnd();
            DataInicial = DateTime.Today;
            DataFinal = DateTime.Today;
            Pesquisar = new Command(OnPesquisar);
        }

        public async void OnPesquisar()
        {
            try
            {
                ExibirCaixaProcessamento();
                var lista = await new APIProdutividade().recuperarEmAndamento(DataInicial, DataFinal, BaseApp.filialAtual.id);
                // Entries with an empty date go last.
                if (lista != null && lista.Count > 1)
                    lista = lista.OrderBy(x => !string.IsNullOrEmpty(x.data) ? DateTime.ParseExact(x.data, "dd/MM/yyyy", CultureInfo.CreateSpecificCulture("pt-BR")) : DateTime.MaxValue).ToList();

                // A date not in dd/MM/yyyy form makes the sort above throw, so the alert shows and
                // no page opens. Lists of 0 or 1 items skip the sort.
                var pagina = new PagProdutividadeEmAndamento();
                var viewModel = (ProdutividadeEmAndamentoViewModel)pagina.BindingContext;
                viewModel.clinica = FilialOuDentistaAtual;
                viewModel.Itens = new ObservableCollection<ProdutividadeEmAndamento>(lista);
                // The this. prefix is needed because the local pagina declared above hides the
                // field for the whole method.
                await this.pagina.Navigation.PushAsync(pagina);
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Atenção", e.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }
    }
}
