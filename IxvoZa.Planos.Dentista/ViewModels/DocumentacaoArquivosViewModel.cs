/*
 * Shows the attachments of one Documentacao record and uploads new photos to it, both keyed by
 * Documentacao.sequencial, which must be set before either command runs. OnCarregarItens fetches
 * the list through APIDocumentacao, replaces Itens and flips the ExibirLista/OcultarLista pair.
 * OnIncluir takes a photo from the camera or gallery as the app settings allow, sends it as Base64
 * and, on success, calls OnCarregarItens so the list refreshes. Both methods report any exception
 * through an error alert.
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
    /// <summary>
    /// Lists the files attached to one Documentacao and attaches new photos to it.
    /// </summary>
    public class DocumentacaoArquivosViewModel : PageViewModel
    {
        /// <summary>
        /// The record whose sequencial keys the attachment query and each upload; it is
        /// dereferenced without a null check, so an unset value throws inside the try and surfaces
        /// as an error alert.
        /// </summary>
        private Documentacao documentacao;
        public Documentacao Documentacao
        {
            get { return documentacao; }
            set { documentacao = value; OnPropertyChanged("Documentacao"); }
        }

        private ObservableCollection<DocumentacaoArquivo> itens;
        public ObservableCollection<DocumentacaoArquivo> Itens
        {
            get { return itens; }
            set { itens = value; OnPropertyChanged("Itens"); }
        }
        public ICommand Incluir { get; set; }
        private bool exibirLista;
        public bool ExibirLista
        {
            get { return exibirLista; }
            set { exibirLista = value; OnPropertyChanged("ExibirLista"); }
        }

        private bool ocultarLista;
        public bool OcultarLista
        {
            get { return ocultarLista; }
            set { ocultarLista = value; OnPropertyChanged("OcultarLista"); }
        }
       
        
        /// <summary>
        /// Both constructors call this, so the Incluir command and the initial visibility pair
        /// exist with or without a page argument.
        /// </summary>
        private void inicializador()
        {
            // Starts with the empty-state shown and the list hidden until OnCarregarItens runs.
            OcultarLista = true;
            ExibirLista = false;
            Incluir = new Command(OnIncluir);
        }



        public DocumentacaoArquivosViewModel() : base()
        {
            inicializador();
        }

        public DocumentacaoArquivosViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        /// <summary>
        /// async void so it can be bound to a Command; nothing awaits it, which is why every
        /// exception is caught here and turned into an alert, and the finally block hides the
        /// processing overlay on each path.
        /// </summary>
        public async void OnIncluir()
        {
            try
            {
                ExibirCaixaProcessamento();

                // Prepares the media plugin; TakePhotoAsync and PickPhotoAsync are called only
                // after this completes.
                await CrossMedia.Current.Initialize();
                MediaFile arquivo = null;
                // App settings decide the source: both enabled shows a choice, one enabled goes
                // straight to it, neither leaves arquivo null and nothing happens.
                if (BaseApp.configuracoes.aplicacao.habilitarAcessoBiblioteca && BaseApp.configuracoes.aplicacao.habilitarAcessoCamera)
                {
                    // Returns the chosen button's text; cancelling yields the "Cancelar" text,
                    // which matches neither case, so arquivo stays null.
                    var action = await pagina.DisplayActionSheet($"Selecionar foto a partir de:", "Cancelar", null, new string[] {
                                   "📷 Camera",
                                   "🖼 Biblioteca",
                                   });
                    switch (action)
                    {
                        case "📷 Camera":
                            // Camera capture at compression quality 50 without metadata; this
                            // await has no ConfigureAwait(false), so it resumes on the captured
                            // context.
                            arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                SaveMetaData = false,
                                CompressionQuality = 50

                            }, System.Threading.CancellationToken.None);
                            break;

                        case "🖼 Biblioteca":
                            arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                PhotoSize = PhotoSize.Full,
                                CompressionQuality = 50,
                                SaveMetaData = false

                            }).ConfigureAwait(false);
                            // ConfigureAwait(false) can continue off the UI thread, hence the
                            // MainThread checks below.
                            break;
                    }
                }
                else
                {
                    if (BaseApp.configuracoes.aplicacao.habilitarAcessoBiblioteca)
                    {
                        arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Full,
                            CompressionQuality = 50,
                            SaveMetaData = false

                        }).ConfigureAwait(false);
                    }
                    else if (BaseApp.configuracoes.aplicacao.habilitarAcessoCamera)
                    {
                        arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            SaveMetaData = false,
                            CompressionQuality = 50

                        }, System.Threading.CancellationToken.None);
                    }
                }

                // Null here means the user cancelled, the picker returned nothing, or neither
                // source is enabled, and the method ends without an upload or alert.
                if (arquivo != null)
                {
                    using var stream = arquivo.GetStream();
                    byte[] data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        data = ms.ToArray();
                    }
                    // Base64 turns every 3 bytes into 4 characters, so a 300000-byte photo becomes
                    // a 400000-character string in the request.
                    string arquivoBase64 = Convert.ToBase64String(data);

                    var api = new APIDocumentacao();
                    // Keeps the text after the last '/', e.g. "/storage/Pictures/IMG_01.jpg" gives
                    // "IMG_01.jpg"; with no '/', LastIndexOf returns -1 and the whole path is
                    // kept.
                    var nomeCompleto = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);
                    // Cuts at the last dot, so "a.b.jpg" gives "a.b"; a name with no dot makes
                    // LastIndexOf return -1 and Substring(0, -1) throw
                    // ArgumentOutOfRangeException, which the catch reports.
                    var nome = nomeCompleto.Substring(0, nomeCompleto.LastIndexOf('.'));
                    // Unlike the other uploads the extension drops the dot, e.g. "foto.jpg" gives
                    // "jpg".
                    var extensao = nomeCompleto.Substring(nomeCompleto.LastIndexOf('.') + 1);


                    var retorno = await api.anexarArquivo(Documentacao.sequencial, nome, extensao, arquivoBase64);
                    if (MainThread.IsMainThread)
                    {
                        await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                        // Reloads the list after the alert so the new attachment appears.
                        OnCarregarItens();
                    }
                    else
                    {
                        // BeginInvokeOnMainThread only queues the lambda, so execution continues
                        // to finally while the alert and the reload wait for the main thread.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                            OnCarregarItens();
                        });
                    }
                }
                 

            }
            catch (Exception ex)
            {
                // Same thread check as the success path, since an exception after the gallery
                // picker can also arrive on a worker thread.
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

        /// <summary>
        /// Loads the attachments of Documentacao.sequencial and toggles between the list and the
        /// empty state.
        /// </summary>
        public async void OnCarregarItens()
        {
            try
            {
                ExibirCaixaProcessamento();

                var api = new APIDocumentacao();

                // If this call throws, Itens and the visibility flags keep their previous values
                // because neither is assigned before the exception.
                var arquivos = await api.recuperarArquivos(Documentacao.sequencial);
                // A null result makes the ObservableCollection constructor throw
                // ArgumentNullException, which lands in the catch below.
                Itens = new ObservableCollection<DocumentacaoArquivo>(arquivos);

               


                // Exactly one of OcultarLista and ExibirLista is true.
                OcultarLista = Itens.Count == 0;
                // Reads the backing field, which holds the collection just assigned through Itens;
                // for 3 files this gives OcultarLista false and ExibirLista true.
                ExibirLista = itens.Count == 0 ? false : true;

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
