/*
 * Creates a view model for this page, gives it a reference back to the page, and makes it the
 * source for the page's XAML bindings.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividadeEmAndamentoBusca : ContentPage
    {
        ProdutividadeEmAndamentoBuscaViewModel produtividadeEmAndamentoBuscaViewModel = null;
        public PagProdutividadeEmAndamentoBusca()
        {
            InitializeComponent();
            produtividadeEmAndamentoBuscaViewModel = new ProdutividadeEmAndamentoBuscaViewModel();
            // The view model receives this page in its pagina field before any binding reads from
            // it.
            produtividadeEmAndamentoBuscaViewModel.pagina = this;
            // From here on, bindings declared in the XAML resolve against this view model.
            BindingContext = produtividadeEmAndamentoBuscaViewModel;
        }
    }
}
