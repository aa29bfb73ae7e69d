/*
 * Drives the GTO documentation screen. Pesquisar checks the typed GTO value through
 * APIDocumentacao and, if it is found, loads that GTO's files into Itens and locks the search.
 * Anexar takes or picks a photo, uploads it Base64-encoded under the same PesquisaValor and
 * reloads the list. Fechar unlocks the search and empties the list. Anexar reuses PesquisaValor,
 * so it depends on a successful Pesquisar having run first. Each handler runs between
 * ExibirCaixaProcessamento and OcultarCaixaProcessamento and shows any exception as an alert on
 * the page.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.IO;
using Xamarin.Essentials;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class DocumentacaoGTOsViewModel : PageViewModel
    {
        private string pesquisaValor;
        public string PesquisaValor
        {
            get { return pesquisaValor; }
            set { pesquisaValor = value; OnPropertyChanged("PesquisaValor"); }
        }

        private ObservableCollection<DocumentacaoArquivo> itens;
        public ObservableCollection<DocumentacaoArquivo> Itens
        {
            get { return itens; }
            set { itens = value; OnPropertyChanged("Itens"); }
        }

        private bool gtoEncontrada;
        public bool GTOEncontrada
        {
            get { return gtoEncontrada; }
            set { gtoEncontrada = value; OnPropertyChanged("GTOEncontrada"); }
        }
        
        private bool habilitarBusca;
        public bool HabilitarBusca
        {
            get { return habilitarBusca; }
            set { habilitarBusca = value; OnPropertyChanged("HabilitarBusca"); }
        }

        public ICommand Pesquisar { get; set; }
        public ICommand Anexar { get; set; }
        public ICommand Fechar { get; set; }
  
        /// <summary>
        /// Both constructors call this. It binds the three commands to their handlers and starts
        /// with searching enabled, since no GTO has been found yet.
        /// </summary>
        private void inicializador()
        {
            HabilitarBusca = true;
            Pesquisar = new Command(OnPesquisar);
            Anexar = new Command(OnAnexar);
            Fechar = new Command(OnFechar);
        }

        public DocumentacaoGTOsViewModel() : base()
        {
            inicializador();
        }

        public DocumentacaoGTOsViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        /// <summary>
        /// This is async void so the Command can invoke it directly. Every failure must therefore
        /// be caught here and shown as an alert.
        /// </summary>
        public async void OnPesquisar()
        {
            try
            {
                ExibirCaixaProcessamento();

                var api = new APIDocumentacao();
                var arquivos = new List<DocumentacaoArquivo>();
                // The previous results are cleared first, so an invalid or unfound GTO never
                // leaves another GTO's files on screen.
                Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);

                // Only null or empty values are rejected here. A whitespace-only value still goes
                // to validarGTO.
                if (string.IsNullOrEmpty(PesquisaValor))
                    throw new Exception("GTO inválido.");

                GTOEncontrada = await api.validarGTO(PesquisaValor);
                // The two flags are kept opposite. Once a GTO is found the search is locked, and
                // only OnFechar unlocks it.
                HabilitarBusca = !GTOEncontrada;

                if (GTOEncontrada)
                {
                    arquivos = await api.recuperarGTOArquivos(PesquisaValor);

                    Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);
                }
                else
                    throw new Exception("GTO não encontrada.");
            }
            catch (Exception ex)
            {
                // The exceptions thrown above reach the user only through this alert, for example
                // "GTO não encontrada." when validarGTO returns false.
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }

        public async void OnAnexar()
        {
            try
            {
                ExibirCaixaProcessamento();

                // The media plugin is initialised before the camera or picker is used.
                await CrossMedia.Current.Initialize();
                MediaFile arquivo = null;

                var action = await pagina.DisplayActionSheet($"Selecionar foto a partir de:", "Cancelar", null, new string[] {
                                   "Camera",
                                   "Biblioteca",
                                   });
                // If the sheet is cancelled or dismissed, no case matches. arquivo stays null and
                // the method ends without uploading.
                switch (action)
                {
                    case "Camera":
                        arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions(), System.Threading.CancellationToken.None);
                        break;
                    case "Biblioteca":
                        // ConfigureAwait(false) lets the rest of the method resume off the UI
                        // thread. That is why the UI calls below check MainThread.IsMainThread.
                        arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Full, CompressionQuality = 99 }).ConfigureAwait(false);
                        break;

                }



                if (arquivo != null)
                {
                    // The whole photo is buffered into a byte array, because the API takes the
                    // file as a single Base64 string.
                    using var stream = arquivo.GetStream();
                    byte[] data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        data = ms.ToArray();
                    }
                    string arquivoBase64 = Convert.ToBase64String(data);

                    var api = new APIDocumentacao();
                    // For example, the path "/storage/DCIM/IMG_01.jpg" gives nomeCompleto
                    // "IMG_01.jpg", nome "IMG_01" and extensao ".jpg", which keeps its dot. A file
                    // name with no dot makes Substring throw, and the catch reports that as an
                    // error.
                    var nomeCompleto = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);
                    var nome = nomeCompleto.Substring(0, nomeCompleto.LastIndexOf('.'));
                    var extensao = nomeCompleto.Substring(nomeCompleto.LastIndexOf('.'));

                    // The value is trimmed for the upload, but the reload below uses the untrimmed
                    // PesquisaValor.
                    var retorno = await api.anexarArquivoGTO(PesquisaValor.Trim(), nome, extensao, arquivoBase64);
                    // DisplayAlert and the Itens update must run on the UI thread. After the
                    // picker path they are marshalled there with BeginInvokeOnMainThread.
                    if (MainThread.IsMainThread)
                    {
                        await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                        var arquivos = await api.recuperarGTOArquivos(PesquisaValor);

                        Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);
                    }
                    else
                    {
                        // This lambda is queued rather than awaited. The finally block can
                        // therefore hide the processing indicator before the alert appears.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                            var arquivos = await api.recuperarGTOArquivos(PesquisaValor);

                            Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors can be raised on either thread because of the ConfigureAwait(false)
                // above, so the alert is marshalled the same way.
                if (MainThread.IsMainThread)
                {
                    await pagina.DisplayAlert("Erro", ex.Message, "OK");
                }
                else
                {

                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await pagina.DisplayAlert("Erro", ex.Message, "OK");
                    });
                }
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }

        public async void OnFechar()
        {
            try
            {
                ExibirCaixaProcessamento();

                // This returns the screen to its starting state: no GTO, search enabled and an
                // empty file list.
                GTOEncontrada = false;
                HabilitarBusca = !GTOEncontrada;

                var arquivos = new List<DocumentacaoArquivo>();
                Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }
    }
}
