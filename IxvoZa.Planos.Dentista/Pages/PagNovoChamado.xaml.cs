/*
 * Builds the new-ticket page, takes its view model from the XAML binding context, gives it a
 * reference back to the page, then asks it to refresh subjects.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagNovoChamado : Xamarin.Forms.ContentPage
    {
        NovoChamadoViewModel novoChamadoViewModel;
        public PagNovoChamado()
        {
            InitializeComponent();

            // InitializeComponent must leave BindingContext holding a NovoChamadoViewModel:
            // another type throws InvalidCastException, and null fails on the next line.
            novoChamadoViewModel = (NovoChamadoViewModel)this.BindingContext;
            novoChamadoViewModel.pagina = this;

            // Called only after pagina is assigned, so the view model already holds this page.
            novoChamadoViewModel.OnAtualizarAssuntos();
        }
    }
}
