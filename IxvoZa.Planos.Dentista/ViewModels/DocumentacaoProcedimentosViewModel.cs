/*
 * Searches treatment documentation either directly by GTO number or through a patient lookup, then
 * exposes the first result's GTO for PDF download and photo upload. OnPesquisarAsync resets the
 * toolbar, the dependent label and Itens, resolves the search type into a list of Documentacao
 * records, and adds Download and Upload toolbar items according to flags on the first record.
 * OnDownload and OnUpload then work on Itens[0], so they assume a search left at least one record;
 * the toolbar items that invoke them are added only in that case. Each command hides the
 * processing overlay in finally and reports exceptions through an alert.
 */
using IxvoZa.Core;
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
    /// Searches treatment records by GTO or by patient, and offers download and upload toolbar
    /// actions when the first record allows them.
    /// </summary>
    public class DocumentacaoProcedimentosViewModel : PageViewModel
    {
        /// <summary>
        /// Public backing field for PesquisaValor; OnPesquisarAsync validates this field but passes
        /// the property to the API, and both return the same value.
        /// </summary>
        public string pesquisaValor;
        public ObservableCollection<Documentacao> itens;

        /// <summary>
        /// Selects the lookup path: "GTO" (case-sensitive) queries records directly, "NOME" always
        /// forces a choice among matches, and any other value goes to recuperarDependentes as the
        /// search type.
        /// </summary>
        public string pesquisaTipo;
        public string pesquisaMascara;
        /// <summary>
        /// Filled from the first result's dependenteNome with a "USUÁRIO: " prefix and cleared at
        /// the start of each search.
        /// </summary>
        private string nomeDependente;
        private bool isVisibleNomeDependente;
        
        #region insumos para tela 
        public string PesquisaValor
        {
            get { return pesquisaValor; }
            set { pesquisaValor = value; OnPropertyChanged("PesquisaValor"); }
        }

        public ObservableCollection<Documentacao> Itens
        {
            get { return itens; }
            set { itens = value; OnPropertyChanged("Itens"); }
        }



        public string PesquisaTipo
        {
            get { return pesquisaTipo; }
            set { pesquisaTipo = value; OnPropertyChanged("PesquisaTipo"); }
        }

        public string PesquisaMascara
        {
            get { return pesquisaMascara; }
            set { pesquisaMascara = value; OnPropertyChanged("PesquisaMascara"); }
        }

        public string NomeDependente
        {
            get { return nomeDependente; }
            set { nomeDependente = value; OnPropertyChanged("NomeDependente"); }
        }

        public bool IsVisibleNomeDependente
        {
            get { return isVisibleNomeDependente; }
            set { isVisibleNomeDependente = value; OnPropertyChanged("IsVisibleNomeDependente"); }
        }
        #endregion

        #region Comandos
        public ICommand Pesquisar { get; set; }
        /// <summary>
        /// Attached to the toolbar items that OnPesquisarAsync creates when the first GTO record
        /// has impressao or upload set.
        /// </summary>
        public ICommand Download { get; set; }
        public ICommand Upload { get; set; }



        #endregion

        /// <summary>
        /// Both constructors call this so the three commands exist before any toolbar item
        /// references Download or Upload.
        /// </summary>
        private void inicializador()
        {
            Pesquisar = new Command(OnPesquisarAsync);
            Download = new Command(OnDownload);
            Upload = new Command(OnUpload);
        }

        public DocumentacaoProcedimentosViewModel() : base()
        {
            inicializador();
        }

        public DocumentacaoProcedimentosViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        #region metodos

        /// <summary>
        /// Virtual, so a subclass can replace the search flow; async void because Command invokes
        /// it, with all exceptions caught below.
        /// </summary>
        public virtual async void OnPesquisarAsync()
        {
            try
            {
                ExibirCaixaProcessamento();

                // Toolbar actions from a previous result are removed so they never point at stale
                // items.
                pagina.ToolbarItems.Clear();

                IsVisibleNomeDependente = false;
                NomeDependente = "";


                // Setting Itens to null empties the bound list at once, so a failed or slow search
                // does not keep showing the previous results.
                Itens = null;
               
                var api = new APIDocumentacao();
                var lista = new List<Documentacao>();

                // Both a search type and a value are required; the message is shown by the catch.
                if (string.IsNullOrEmpty(PesquisaTipo) || string.IsNullOrEmpty(pesquisaValor))
                    throw new Exception("Filtro inválido.");




                // Compares the field, e.g. PesquisaTipo "GTO" and PesquisaValor "12345" call
                // recuperar("12345") and skip the dependent lookup.
                if (pesquisaTipo == "GTO")
                    lista = await api.recuperar(PesquisaValor);
                
                else
                {
                    // Returns the patients matching the given type and value; each match carries
                    // the id used to load that patient's records with recuperar("D", id).
                    var dependentes = await api.recuperarDependentes(PesquisaTipo, PesquisaValor);

                    // A single match is used directly, except for name searches, which always ask
                    // the user to pick.
                    if (dependentes.Count == 1 && !"NOME".Equals(PesquisaTipo))
                        lista = await api.recuperar("D", dependentes.FirstOrDefault().id);
                    else
                    {
                        string[] select;
                        string nome = "";

                        // With no matches no sheet is shown, nome stays empty and the list stays
                        // empty.
                        if (dependentes.Count > 0)
                        {
                            // Builds one option per match, e.g. id 7 and nome "ANA" give "7 -
                            // ANA", the exact text compared with the choice below.
                            select = dependentes.Select(sel => $"{sel.id} - {sel.nome}").ToArray();
                            nome = await pagina.DisplayActionSheet("Selecione", "Cancelar", null, select);
                        }

                        
                        // Cancel returns the button text, which matches no name, so dependente is
                        // null and nothing is loaded.
                        if (!string.IsNullOrEmpty(nome))
                        {
                            // Each option is "id - name", so dependents sharing a name stay apart.
                            var dependente = dependentes.FirstOrDefault(obj => $"{obj.id} - {obj.nome}".Equals(nome));

                            if (dependente != null)
                                lista = await api.recuperar("D", dependente.id);
                        }
                    }
                }


                // Empty results show "not found" even for patient searches and cancelled
                // selections.
                Itens = new ObservableCollection<Documentacao>(lista);
                if (Itens.Count == 0)
                    await pagina.DisplayAlert("", "GTO não encontrada.", "OK");
                else
                {
                    // The label appears only when the first record names a dependent; otherwise it
                    // stays hidden from the reset at the top.
                    if (!string.IsNullOrEmpty(lista[0].dependenteNome))
                    {
                        IsVisibleNomeDependente = true;
                        NomeDependente = "USUÁRIO: " + lista[0].dependenteNome;
                    }


                    // Download and upload buttons are added only for GTO searches, based on flags
                    // of the first record.
                    if (pesquisaTipo == "GTO")
                    {
                        // impressao on the first record alone decides whether Download appears,
                        // even if later records differ.
                        if (Itens[0].impressao)
                            pagina.ToolbarItems.Add(
                                                     new ToolbarItem
                                                     {
                                                         Text = "Download",
                                                         IconImageSource = "baseline_download_gto_white_24",
                                                         Command = Download
                                                     });

                        // Reads the backing field, which holds the same collection as Itens;
                        // upload on the first record adds the Upload action.
                        if (itens[0].upload)
                            pagina.ToolbarItems.Add(
                                                     new ToolbarItem
                                                     {
                                                         Text = "Upload",
                                                         IconImageSource = "baseline_upload_gto_white_24",
                                                         Command = Upload
                                                     });
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error the toolbar stays cleared and Itens may still be null from the
                // reset above, so no download or upload action is left reachable.
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }

        /// <summary>
        /// Saves the first record's GTO PDF to the documents folder as "&lt;gto&gt;.pdf",
        /// overwriting any earlier copy, then opens it in an external viewer.
        /// </summary>
        public async void OnDownload()
        {
            try
            {
                ExibirCaixaProcessamento();

                var api = new APIDocumentacao();
                // The file name is the GTO value itself, e.g. gto "12345" gives "12345.pdf" in the
                // documents folder.
                var arquivoCaminho = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $"{Itens[0].gto}.pdf");
                // The API receives dependenteId and dentistaId as strings plus gto, all from the
                // first record, and returns the PDF bytes written below.
                var arquivoBytes = await api.baixarGTO(itens[0].dependenteId.ToString(), itens[0].dentistaId.ToString(), Itens[0].gto);

                // The file must exist before Launcher opens it, so this write comes first.
                File.WriteAllBytes(arquivoCaminho, arquivoBytes);

                // Launcher hands the saved file to an installed app that opens that file type.
                await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(arquivoCaminho)
                });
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

        /// <summary>
        /// Attaches a photo to the first record's GTO; here the photo is compressed to quality 50
        /// with metadata stripped.
        /// </summary>
        public async void OnUpload()
        {
            try
            {
                ExibirCaixaProcessamento();

                var api = new APIDocumentacao();

                // The media plugin is initialized before either picker call.
                await CrossMedia.Current.Initialize();
                MediaFile arquivo = null;
                // The sheet returns the pressed button's text; "Cancelar", or any other result,
                // matches no case and leaves arquivo null.
                var action = await pagina.DisplayActionSheet($"Selecionar a imagem a partir de:", "Cancelar", null, new string[] {
                                   "📷 Camera",
                                   "🖼 Biblioteca",
                                   });
                switch (action)
                {
                    // The cases must match the sheet's button text exactly, emoji included.
                    case "📷 Camera":
                        arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            SaveMetaData = false,
                            CompressionQuality = 50

                        }, System.Threading.CancellationToken.None);
                        break;

                    case "🖼 Biblioteca":
                        // ConfigureAwait(false) lets the rest of the method continue on a worker
                        // thread, which is why the alerts below check MainThread.
                        arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Full,
                            CompressionQuality = 50,
                            SaveMetaData = false

                        }).ConfigureAwait(false);
                        break;

                }


                // A null arquivo ends the method silently, with no upload and no alert.
                if (arquivo != null)
                {
                    using var stream = arquivo.GetStream();
                    byte[] data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // ToArray copies the whole buffered image; Base64 then expands it by 4/3,
                        // e.g. 150000 bytes become 200000 characters.
                        data = ms.ToArray();
                    }
                    string arquivoBase64 = Convert.ToBase64String(data);


                    // E.g. "/photos/IMG_9.jpg" gives nomeCompleto "IMG_9.jpg", nome "IMG_9" and
                    // extensao ".jpg"; a name without a dot throws in Substring and is reported as
                    // an error.
                    var nomeCompleto = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);
                    var nome = nomeCompleto.Substring(0, nomeCompleto.LastIndexOf('.'));
                    // The extension includes the dot, as in the GTO upload but unlike the
                    // file-attachment upload.
                    var extensao = nomeCompleto.Substring(nomeCompleto.LastIndexOf('.'));

                    var mensagem = "";
                    ApiRetorno retorno;
                    // The upload targets the first record's gto, the same record whose upload flag
                    // made the Upload button appear.
                    retorno = await api.anexarGTO(Itens[0].gto, nome, extensao, arquivoBase64);


                    mensagem = retorno.mensagem;

                    if (MainThread.IsMainThread)
                    {
                        await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                    }
                    else
                    {
                        // The lambda captures mensagem; BeginInvokeOnMainThread returns at once,
                        // so finally may hide the overlay before the alert appears.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                        });
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors use the same thread check, since an exception after the gallery path can
                // be thrown on a worker thread.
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
                // Runs on every path, including cancellation, so each ExibirCaixaProcessamento
                // call is matched by OcultarCaixaProcessamento.
                OcultarCaixaProcessamento();
            }
        }




        #endregion
    }
}
