/*
 * Gives the utilities screen a command that pushes the file-download page onto the current page's
 * navigation stack.
 */
using IxvoZa.Planos.Dentista.Pages;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class UtilitariosViewModel : PageViewModel
    {
        public ICommand DownloadArquivos { get; set; }

        public UtilitariosViewModel() : base()
        {
            DownloadArquivos = new Command(OnDownloadArquivos);
        }


        public void OnDownloadArquivos()
        {
            // The push is not awaited.
            pagina.Navigation.PushAsync(new PagDownloadArquivos());
        }
    }
}
