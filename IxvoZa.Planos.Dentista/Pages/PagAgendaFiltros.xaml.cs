/*
 * Code-behind for the agenda filters page: it takes its view model from the BindingContext, links
 * the view model back to this page, then asks it to refresh clinics.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagAgendaFiltros : ContentPage
    {
        AgendaFiltrosViewModel agendaFiltrosViewModel { get; set; }

        public PagAgendaFiltros()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which is expected to set BindingContext; the cast
            // throws if it holds another type.
            agendaFiltrosViewModel = (AgendaFiltrosViewModel)BindingContext;

            agendaFiltrosViewModel.pagina = this;

            agendaFiltrosViewModel.OnAtualizarClinicas();
        }
    }
}
