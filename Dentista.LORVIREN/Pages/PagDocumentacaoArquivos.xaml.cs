/*
 * Lists the files attached to one documentation record and lets the user open or delete them. The
 * constructor builds a view model, gives it this page and the record, wires the first toolbar item
 * to its add command, loads the items and binds the page to it. Tapping a row opens the file in
 * the system browser. A context menu item deletes a file through the documentation API and then
 * asks the view model to reload the list.
 */
using Rg.Plugins.Popup.Services;
using IxvoZa.Core;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Essentials;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Dentista.LORVIREN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacaoArquivos : ContentPage
    {
        DocumentacaoArquivosViewModel documentacaoArquivosViewModel;

        public PagDocumentacaoArquivos(Documentacao documentacao)
        {
            InitializeComponent();
            documentacaoArquivosViewModel = new DocumentacaoArquivosViewModel();
            documentacaoArquivosViewModel.pagina = this;
            documentacaoArquivosViewModel.Documentacao = documentacao;
            // The XAML must declare at least one toolbar item, or this index throws.
            this.ToolbarItems[0].Command = documentacaoArquivosViewModel.Incluir;
            documentacaoArquivosViewModel.OnCarregarItens();
            BindingContext = documentacaoArquivosViewModel;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in the finally block fires this handler again with null,
            // which this check ignores; clearing it also lets the same row be tapped again.
            if (e.SelectedItem != null)
            {
                try
                {
                    DocumentacaoArquivo documentacaoArquivo = ((DocumentacaoArquivo)e.SelectedItem);
                    // The address is the configured web app base plus a fixed folder and the file
                    // name, e.g. name "a.jpg" gives webApp +
                    // "/SYS/Clinico/FotosDigitalizadas/a.jpg".
                    await Browser.OpenAsync(new Uri(BaseApp.configuracoes.webApp + "/SYS/Clinico/FotosDigitalizadas/" + documentacaoArquivo.nome), BrowserLaunchMode.SystemPreferred);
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

        async void Deletar_Clicked(object sender, EventArgs e)
        {
            try
            {
                MenuItem menu = sender as MenuItem;
                DocumentacaoArquivo documentacaoArquivo = menu.CommandParameter as DocumentacaoArquivo;

                // A missing parameter or an id of zero or less counts as an invalid file and never
                // reaches the API.
                if (documentacaoArquivo is object && documentacaoArquivo.id > 0)
                {
                    // The accept button is "Não", so DisplayAlert returns false when "Sim" is
                    // chosen, and the negation runs the delete only then.
                    if (!await DisplayAlert("", "Deseja realmente excluir o arquivo " + documentacaoArquivo.nome + "?", "Não", "Sim"))
                    {
                        ApiRetorno apiRetorno = await new APIDocumentacao().excluirArquivo(documentacaoArquivo.id);
                        if (apiRetorno.verdadeiro)
                        {
                            // This alert is not awaited, so the list reload starts while it is
                            // still showing.
                            DisplayAlert("", apiRetorno.mensagem, "OK");
                            documentacaoArquivosViewModel.OnCarregarItens();
                        }
                        else
                        {
                            await DisplayAlert("Erro", apiRetorno.mensagem, "OK");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Erro", "Arquivo inválido", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", ex.Message, "OK");
            }
        }
    }
}
