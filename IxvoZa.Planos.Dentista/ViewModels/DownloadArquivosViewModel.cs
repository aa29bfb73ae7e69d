/*
 * Fetches the list of utility files from APIArquivo into ArquivosCollection for binding. The fetch
 * starts in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class DownloadArquivosViewModel : PageViewModel
    {
        public ObservableCollection<Arquivo> arquivosCollection { get; set; }
        public ObservableCollection<Arquivo> ArquivosCollection
        {
            get { return arquivosCollection; }
            set { arquivosCollection = value; OnPropertyChanged("ArquivosCollection"); }
        }

        /// <summary>
        /// The collection starts empty so bindings have a value at once. BuscaArquivos is started
        /// without being awaited, and it replaces the collection later.
        /// </summary>
        public DownloadArquivosViewModel() : base()
        {
            ArquivosCollection = new ObservableCollection<Arquivo>();
            BuscaArquivos();
        }

        public async void BuscaArquivos()
        {
            var api = new APIArquivo();
            var listaArquivos = await api.buscaArquivosUtilitarios();

            // A null or empty result keeps the existing empty collection instead of replacing it.
            if (listaArquivos != null && listaArquivos.Count > 0)
            {
                ArquivosCollection = new ObservableCollection<Arquivo>(listaArquivos);
            }
        }
    }
}
