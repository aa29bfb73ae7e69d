/*
 * Lists GTO documentation files and, when one is tapped, downloads it as base64, saves it to the
 * user's documents folder and opens it with the platform's file handler. The constructor hands the
 * bound view model a reference back to the page. Download, decode, write and open errors are shown
 * in an alert, and the selection is then cleared.
 */
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacaoGTOs : ContentPage
    {
        DocumentacaoGTOsViewModel documentacaoViewModel;

        public PagDocumentacaoGTOs()
        {
            InitializeComponent();
            // The cast relies on InitializeComponent having set BindingContext, so it must follow
            // that call; a null context makes the next line throw.
            documentacaoViewModel = (DocumentacaoGTOsViewModel)BindingContext;
            documentacaoViewModel.pagina = this;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in finally raises this event again with null, which this
            // check ignores.
            if (e.SelectedItem != null)
            {
                try
                {
                    Core.Models.DocumentacaoArquivo itemSelecionado = (Core.Models.DocumentacaoArquivo)e.SelectedItem;
                    APIDocumentacao apiDocumentacao = new APIDocumentacao();
                    string base64 = await apiDocumentacao.baixarArquivoGTO(itemSelecionado.id);
                    // GetFileName drops any directory part, so a name "../a" with extension ".pdf"
                    // becomes "a.pdf" and stays inside the documents folder.
                    string nomeNovoArquivo = System.IO.Path.GetFileName(itemSelecionado.nome + itemSelecionado.extensao);
                    if (string.IsNullOrWhiteSpace(nomeNovoArquivo) || nomeNovoArquivo == "." || nomeNovoArquivo == "..")
                    {
                        throw new InvalidOperationException("Nome de arquivo inválido.");
                    }
                    string diretorioNovoArquivo = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), nomeNovoArquivo);
                    byte[] bytesNovoArquivo = Convert.FromBase64String(base64);
                    // An existing file with the same name is overwritten.
                    System.IO.File.WriteAllBytes(diretorioNovoArquivo, bytesNovoArquivo);
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(diretorioNovoArquivo)
                    });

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
