using System.ComponentModel;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the page that shows alerts and navigates,
    /// and the processing indicator.
    /// </summary>
    public class PageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ContentPage pagina { get; set; }

        public PageViewModel()
        {
        }

        public PageViewModel(ContentPage pagina)
        {
            this.pagina = pagina;
        }

        public void OnPropertyChanged(string propriedade)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        }

        /// <summary>
        /// Shows the page's busy indicator. It is posted to the main thread, since callers may run
        /// on a worker, and never blocks an alert or picker opened while it shows.
        /// </summary>
        public void ExibirCaixaProcessamento()
        {
            alterarProcessamento(true);
        }

        public void OcultarCaixaProcessamento()
        {
            alterarProcessamento(false);
        }

        private void alterarProcessamento(bool processando)
        {
            var pagina = this.pagina;
            if (pagina != null)
                Device.BeginInvokeOnMainThread(() => pagina.IsBusy = processando);
        }
    }
}
