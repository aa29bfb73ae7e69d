using System.Collections.ObjectModel;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for the in-progress productivity list, filled by the search page.
    /// </summary>
    public class ProdutividadeEmAndamentoViewModel : PageViewModel
    {
        private ObservableCollection<ProdutividadeEmAndamento> itens;
        public ObservableCollection<ProdutividadeEmAndamento> Itens
        {
            get { return itens; }
            set { itens = value; OnPropertyChanged("Itens"); }
        }

        /// <summary>
        /// The header's text, bound as "clinica".
        /// </summary>
        private string _clinica;
        public string clinica
        {
            get { return _clinica; }
            set { _clinica = value; OnPropertyChanged("clinica"); }
        }

        public ProdutividadeEmAndamentoViewModel() : base()
        {
        }
    }
}
