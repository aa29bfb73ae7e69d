/*
 * Code-behind for a page that lists the files of one Documentacao and lets the user add, open or
 * delete them. The constructor wires the view model from the XAML binding context and triggers the
 * first load. Tapping a row opens the file in the system browser. A context menu item deletes a
 * file through APIDocumentacao and then reloads the list from the same view model.
 */
using Plugin.Media;
using IxvoZa.Core;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacaoArquivos : ContentPage
    {
        private DocumentacaoArquivosViewModel documentacaoArquivosViewModel;
        public PagDocumentacaoArquivos(Documentacao documentacao)
        {
            InitializeComponent();

            // The cast throws if the binding context is not a DocumentacaoArquivosViewModel.
            documentacaoArquivosViewModel = (DocumentacaoArquivosViewModel)BindingContext;

            // The page and the Documentacao are assigned before OnCarregarItens runs below.
            documentacaoArquivosViewModel.pagina = this;
            documentacaoArquivosViewModel.Documentacao = documentacao;
            // This assumes the page declares at least one toolbar item; the first one becomes the
            // add command.
            ToolbarItems[0].Command = documentacaoArquivosViewModel.Incluir;

            documentacaoArquivosViewModel.OnCarregarItens();
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                try
                {
                    DocumentacaoArquivo documentacaoArquivo = (DocumentacaoArquivo)e.SelectedItem;
                    // The address is webApp, then the fixed path, then the file name appended
                    // unchanged.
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
        private async void Deletar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the sender is not a MenuItem, the next line throws and the catch shows the
                // message.
                var menuItem = sender as MenuItem;
                var item = menuItem.CommandParameter as DocumentacaoArquivo;

                if (item != null && item.id > 0)
                {
                    // "Não" is the accept button, so DisplayAlert returns false only for "Sim",
                    // and only then does the deletion run.
                    if (!await DisplayAlert("", "Deseja realmente excluir o arquivo " + item.nome + "?", "Não", "Sim"))
                    {
                        APIDocumentacao apiDocumentacao = new APIDocumentacao();
                        ApiRetorno apiRetorno = await apiDocumentacao.excluirArquivo(item.id);
                        if (apiRetorno.verdadeiro)
                        {
                            DisplayAlert("", apiRetorno.mensagem, "OK");
                            // The list is reloaded only after a successful deletion.
                            documentacaoArquivosViewModel.OnCarregarItens();
                        }
                        else
                            await DisplayAlert("Erro", apiRetorno.mensagem, "OK");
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
