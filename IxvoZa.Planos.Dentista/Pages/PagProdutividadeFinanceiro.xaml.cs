/*
 * Opens a detail page for the tapped financial productivity entry, passing along the clinic from
 * the page's view model. Any error is shown in an alert, and the selection is then cleared so the
 * same row can be tapped again.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividadeFinanceiro : ContentPage
    {
        public PagProdutividadeFinanceiro()
        {
            InitializeComponent();
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in finally raises this event again with a null item, and this
            // check makes that second call do nothing.
            if (e.SelectedItem != null)
            {
                try
                {
                    ProdutividadeFinanceiro p = (ProdutividadeFinanceiro)e.SelectedItem;
                    // If BindingContext is not a ProdutividadeFinanceiroViewModel, this cast
                    // throws and the catch shows its message.
                    PagProdutividadeFechadaLote pag = new PagProdutividadeFechadaLote(((ProdutividadeFinanceiroViewModel)BindingContext).Clinica,
                                                                                      p);
                    await Navigation.PushAsync(pag);
                }
                catch (Exception ex)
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
