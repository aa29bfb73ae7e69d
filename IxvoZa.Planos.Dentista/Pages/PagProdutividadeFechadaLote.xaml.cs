/*
 * Shows the items of one productivity batch for a clinic, loaded either from a closed productivity
 * record or from a financial productivity record. Each constructor takes the view model that the
 * XAML set as BindingContext, gives it the clinic and the source record, then asks it to load
 * items.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividadeFechadaLote : ContentPage
    {
        private ProdutividadeFechadaLoteViewModel paginaViewModel;
        public PagProdutividadeFechadaLote(Clinica clinica, ProdutividadeFechada produtividadeFechada)
        {
            InitializeComponent();
            // BindingContext exists only after InitializeComponent builds the XAML, so this cast
            // must follow that call.
            this.paginaViewModel = (ProdutividadeFechadaLoteViewModel)this.BindingContext;
            this.paginaViewModel.pagina = this;

            this.paginaViewModel.Clinica = clinica;
            this.paginaViewModel.ProdutividadeFechada = produtividadeFechada;

            // The clinic and the source record are assigned first, so loading sees them.
            this.paginaViewModel.OnCarregarItens();
            // The financial constructor never sets this, so the aliquot group stays as the view
            // model left it.
            this.paginaViewModel.GbAliquotaIsVisible = false;
        }

        public PagProdutividadeFechadaLote(Clinica clinica,
            ProdutividadeFinanceiro produtividadeFinanceiro)
        {
            InitializeComponent();
            this.paginaViewModel = (ProdutividadeFechadaLoteViewModel)this.BindingContext;
            this.paginaViewModel.pagina = this;
            this.paginaViewModel.Clinica = clinica;
            this.paginaViewModel.ProdutividadeFinanceiro = produtividadeFinanceiro;
            this.paginaViewModel.OnCarregarItens();
            // For example, loteFinanceiro 12 gives the title "Lote financeiro 12".
            this.Title = "Lote financeiro " + produtividadeFinanceiro.loteFinanceiro.ToString();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
    }
}
