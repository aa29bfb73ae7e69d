/*
 * Page that takes its view model from the BindingContext set in XAML and gives that model a
 * reference back to the page. Tapping a list item opens the documentation-files page for that
 * item, shows any error in an alert, and then clears the selection.
 */
using System;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagProdutividadeEmAndamento : ContentPage
    {
        ProdutividadeEmAndamentoViewModel produtividadeEmAndamentoViewModel;
        public PagProdutividadeEmAndamento()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which is where the XAML sets BindingContext to
            // this view model.
            produtividadeEmAndamentoViewModel = (ProdutividadeEmAndamentoViewModel)BindingContext;
            produtividadeEmAndamentoViewModel.pagina = this;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in the finally block fires this handler again with null,
            // which this check skips.
            if (e.SelectedItem != null)
            {
                try
                {
                    var item = (ProdutividadeEmAndamento)e.SelectedItem;
                    // The item's id is passed as the documentation's sequencial.
                    PagDocumentacaoArquivos pagDocumentacaoArquivos = new PagDocumentacaoArquivos(new Documentacao() { sequencial = item.id });
                    await Navigation.PushAsync(pagDocumentacaoArquivos);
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
