/*
 * Holds a clinic and its closed-productivity items as change-notifying properties for the page
 * bound to it. It has no loading logic of its own: Itens is only refreshed by whatever assigns it.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ProdutividadeFechadaViewModel : PageViewModel
    {
        public ObservableCollection<ProdutividadeFechada> Itens { get => itens; set { itens = value; OnPropertyChanged("Itens"); } }
        public Clinica Clinica { get => clinica; set { clinica = value; OnPropertyChanged("Clinica"); } }

        private ObservableCollection<ProdutividadeFechada> itens;
        private Clinica clinica;

        /// <summary>
        /// Empty, so either constructor only runs the base constructor.
        /// </summary>
        private void inicializador()
        {

        }

        public ProdutividadeFechadaViewModel()
        {
            inicializador();
        }

        public ProdutividadeFechadaViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }
    }
}
