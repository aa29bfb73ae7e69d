/*
 * Builds the XAML page, makes a new TrocarClinicaViewModel its binding context, gives that model a
 * reference back to the page, then calls OnTrocarClinica during construction.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagTrocarClinica : ContentPage
    {
        TrocarClinicaViewModel trocarClinicaViewModel;

        public PagTrocarClinica()
        {
            InitializeComponent();
            BindingContext = trocarClinicaViewModel = new TrocarClinicaViewModel();
            // Assigned before the call below, so pagina is already set when OnTrocarClinica runs.
            trocarClinicaViewModel.pagina = this;

            trocarClinicaViewModel.OnTrocarClinica();
        }
    }
}
