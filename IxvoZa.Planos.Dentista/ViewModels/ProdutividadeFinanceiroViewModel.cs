/*
 * Holds the clinic and the list of financial productivity entries shown on one page.
 * ProdutividadeViewModel fills both before pushing the page, and this class sets up no commands of
 * its own.
 */
using System.Net.Http;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using IxvoZa.Core.Models;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ProdutividadeFinanceiroViewModel : PageViewModel
    {
        ObservableCollection<ProdutividadeFinanceiro> itens;
        Clinica clinica;


        public ObservableCollection<ProdutividadeFinanceiro> Itens { get { return itens; } set { itens = value; OnPropertyChanged(nameof(Itens)); } }
        public Clinica Clinica { get { return clinica; } set { clinica = value; OnPropertyChanged(nameof(Clinica)); } }

        private void inicializador()
        {

        }

        public ProdutividadeFinanceiroViewModel() { inicializador(); }
        public ProdutividadeFinanceiroViewModel(ContentPage pagina) : base(pagina) { inicializador(); }
    }
}
