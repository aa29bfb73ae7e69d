/*
 * Code-behind for a XAML page that creates a ProdutividadeViewModel, gives it a reference back to
 * this page, and makes it the page's binding context.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividade : ContentPage
    {
        private ProdutividadeViewModel produtividadeViewModel;

        public PagProdutividade()
        {
            InitializeComponent();
            produtividadeViewModel = new ProdutividadeViewModel(false);

            // The back-reference is assigned before the view model becomes the binding context, so
            // it is already set when the bindings first read the view model.
            produtividadeViewModel.pagina = this;
            this.BindingContext = produtividadeViewModel;
        }


    }
}
