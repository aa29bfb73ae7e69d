/*
 * Shows a list of Documentacao items bound to a DocumentacaoProcedimentosViewModel that the page
 * creates and keeps. Tapping an item opens a PagDocumentacaoArquivos page for it, and the picker's
 * chosen text is passed to the view model's PesquisaTipo.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacaoProcedimentos : ContentPage
    {
        DocumentacaoProcedimentosViewModel documentacaoViewModel;

        public PagDocumentacaoProcedimentos()
        {
            InitializeComponent();

            documentacaoViewModel = new DocumentacaoProcedimentosViewModel();
            documentacaoViewModel.pagina = this;
            BindingContext = documentacaoViewModel;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem in finally lets the same item be tapped again, and it raises
            // this handler once more with a null item, which this check skips.
            if (e.SelectedItem != null)
            {
                try
                {
                    PagDocumentacaoArquivos dp = new PagDocumentacaoArquivos((Documentacao)e.SelectedItem);
                    await Navigation.PushAsync(dp);
                }
                catch (Exception ex)
                {
                    // Errors from building or pushing the page are shown in an alert rather than
                    // escaping the async void handler.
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
            Picker picker = (Picker)sender;
            documentacaoViewModel.PesquisaTipo = picker.SelectedItem.ToString();
        }
    }
}
