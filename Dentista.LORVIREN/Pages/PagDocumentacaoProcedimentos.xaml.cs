/*
 * Shows procedure documentation: the constructor creates one view model, gives it this page and
 * binds it, selecting a list entry opens that entry's files page, and the picker sets the view
 * model's search type.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using IxvoZa.Core.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dentista.LORVIREN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacaoProcedimentos : ContentPage
    {
        DocumentacaoProcedimentosViewModel documentacaoViewModel;
        public PagDocumentacaoProcedimentos()
        {
            InitializeComponent();
            documentacaoViewModel = new DocumentacaoProcedimentosViewModel();
            // The view model keeps a reference back to this page.
            documentacaoViewModel.pagina = this;
            BindingContext = documentacaoViewModel;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                try
                {
                    // The selection is cast to Documentacao; any error is shown in an alert, and
                    // the selection is always cleared so the same entry can be tapped again.
                    var page = new PagDocumentacaoArquivos((Documentacao)e.SelectedItem);
                    await Navigation.PushAsync(page);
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

        private void pkrDocumentacoes_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;

            // The chosen option's text becomes PesquisaTipo.
            documentacaoViewModel.PesquisaTipo = picker.SelectedItem.ToString();
        }
    }
}
