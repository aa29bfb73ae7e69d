/*
 * Builds the utilities page, pairing it with a new UtilitariosViewModel that holds a reference
 * back to this page and serves as its binding source.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagUtilitarios : ContentPage {
        UtilitariosViewModel utilitariosViewModel;

        public PagUtilitarios() {
            InitializeComponent();

            utilitariosViewModel = new UtilitariosViewModel();
            utilitariosViewModel.pagina = this;

            // Set last, after the view model is built and linked to the page, so the XAML bindings
            // resolve against it.
            BindingContext = utilitariosViewModel;
        }
    }
}
