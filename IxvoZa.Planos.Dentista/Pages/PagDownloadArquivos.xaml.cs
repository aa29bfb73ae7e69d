/*
 * Opens a chosen file's full path in the system browser, using a view model that holds a reference
 * to this page and serves as its binding context.
 */
using System;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDownloadArquivos : ContentPage
    {
        private DownloadArquivosViewModel downloadArquivosViewModel;

        public PagDownloadArquivos()
        {
            InitializeComponent();
            this.downloadArquivosViewModel = new DownloadArquivosViewModel();
            this.downloadArquivosViewModel.pagina = this;
            this.BindingContext = this.downloadArquivosViewModel;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
                downloadArquivosViewModel.ExibirCaixaProcessamento();
                IxvoZa.Core.Models.Arquivo arquivo = e.SelectedItem as IxvoZa.Core.Models.Arquivo;

                if (arquivo != null && !String.IsNullOrEmpty(arquivo.caminhoCompletoArquivo))
				{
                    // Nothing opens for items that are not Arquivo or whose path is null or empty;
                    // a malformed path makes the Uri constructor throw, and the error message is
                    // shown in the alert.
                    await Browser.OpenAsync(new Uri(arquivo.caminhoCompletoArquivo), BrowserLaunchMode.SystemPreferred);
                }
            }
			catch (Exception ex)
			{
                await DisplayAlert("Erro", ex.Message, "OK");
            }
			finally
			{
                // Clearing the selection lets the same file be chosen again; it raises
                // ItemSelected once more with a null item, which the null check lets through
                // without opening anything.
                this.lvArquivos.SelectedItem = null;
                downloadArquivosViewModel.OcultarCaixaProcessamento();
            }
        }
    }
}
