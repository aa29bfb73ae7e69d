/*
 * Page code-behind that opens a lot-detail page for whichever closed-productivity row the user
 * taps, passing along the clinic held by the bound view model.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividadeFechada : ContentPage
    {
        public PagProdutividadeFechada()
        {
            InitializeComponent();
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in the finally block raises this event again with a null
            // item, so this check keeps that second call from navigating.
            if (e.SelectedItem != null)
            {
                try
                {
                    // A wrong item type or BindingContext type throws here, and the catch below
                    // shows it as an alert.
                    var selectedItem = (ProdutividadeFechada)e.SelectedItem;

                    PagProdutividadeFechadaLote pgFechadaLote =
                        new PagProdutividadeFechadaLote(
                            ((ProdutividadeFechadaViewModel)BindingContext).Clinica, selectedItem);

                    await Navigation.PushAsync(pgFechadaLote);
                }
                catch (System.Exception ex)
                {
                    await DisplayAlert("Erro", ex.Message, "OK");
                }
                finally
                {
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }
    }
}
