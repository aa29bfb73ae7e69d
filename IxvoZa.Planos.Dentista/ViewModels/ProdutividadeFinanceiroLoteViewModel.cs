/*
 * Backs the page for one financial batch: it loads the closed productivity entries of that batch
 * for a clinic and lets the user attach an invoice file to the batch. The caller must set Clinica
 * and ProdutividadeFinanceiro before calling OnCarregarItens. OnCarregarItens reads both to fetch
 * the list and, when the app setting allows, adds a toolbar item bound to the Upload command.
 * OnUpload takes a photo from the camera or gallery, or a PDF from the file picker, turns its
 * bytes into Base64 and sends it with the batch and the current branch id. Both methods show the
 * processing box for the whole call and report any exception in an alert.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ProdutividadeFinanceiroLoteViewModel : PageViewModel
    {
        ObservableCollection<ProdutividadeFechadaLote> itens;
        Clinica clinica;
        ProdutividadeFinanceiro produtividadeFinanceiro;

        public ObservableCollection<ProdutividadeFechadaLote> Itens { get { return itens; } set { itens = value; OnPropertyChanged(nameof(Itens)); } }
        public Clinica Clinica { get { return clinica; } set { clinica = value; OnPropertyChanged(nameof(Clinica)); } }
        public ProdutividadeFinanceiro ProdutividadeFinanceiro { get { return produtividadeFinanceiro; } set { produtividadeFinanceiro = value; OnPropertyChanged(nameof(ProdutividadeFinanceiro)); } }
        public ICommand Upload { get; set; }

        private void inicializador()
        {
            Upload = new Command(OnUpload);
        }

        public ProdutividadeFinanceiroLoteViewModel() { inicializador(); }
        public ProdutividadeFinanceiroLoteViewModel(ContentPage pagina) : base(pagina) { inicializador(); }


        public async void OnCarregarItens()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                APIProdutividade apiProdutividade = new APIProdutividade();


                // If Clinica or ProdutividadeFinanceiro is still null, this line throws, and the
                // catch below shows the error instead of loading.
                var lista = await apiProdutividade.recuperarFechadaLote(this.Clinica.id, this.ProdutividadeFinanceiro.loteFinanceiro);

                this.Itens = new ObservableCollection<ProdutividadeFechadaLote>(lista);

                // The toolbar item is added on every call where this setting is on, and nothing
                // here removes one added earlier.
                if (BaseApp.configuracoes.ConfigApp.UploadNotaFiscalProdutividade)
                {
                    this.pagina.ToolbarItems.Add(new ToolbarItem()
                    {
                        Text = "Upload",
                        IconImageSource = "uploadNF",
                        Command = Upload
                    });
                }


            }
            catch (Exception e)
            {
                await pagina.DisplayAlert("Erro", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

        public async void OnUpload()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                byte[] arrayBytes = null;

                await CrossMedia.Current.Initialize();

                // Which of arquivo and streamPdf ends up non-null depends on the option picked.
                // After the switch the image is tested first, then the PDF; with neither (cancel,
                // a dismissed picker or a non-PDF name) nothing is sent.
                MediaFile arquivo = null;
                Stream streamPdf = null;
                FileResult fileResult = null;

                string action = await pagina.DisplayActionSheet("Selecionar a imagem ou o PDF a partir de:", "Cancelar", null, "📷 Camera", "🖼 Galeria de fotos", "📄 Documento");

                // Cancelling or dismissing the sheet gives a value that matches no case, so
                // control goes straight to finally without an upload.
                switch (action)
                {
                    case "📷 Camera":
                        {
                            arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                SaveMetaData = false,
                                CompressionQuality = 50,
                            });
                            break;
                        }
                    case "🖼 Galeria de fotos":
                        {
                            // ConfigureAwait(false) lets the rest of the method resume off the UI
                            // thread, which is why the alerts below check MainThread.IsMainThread
                            // and otherwise marshal onto it.
                            arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                            {
                                PhotoSize = PhotoSize.Medium,
                                CompressionQuality = 50,
                                SaveMetaData = false
                            }).ConfigureAwait(false);
                            break;
                        }
                    case "📄 Documento":
                        {
                            fileResult = await FilePicker.PickAsync(new PickOptions
                            {
                                FileTypes = FilePickerFileType.Pdf,
                                PickerTitle = "Selecione um PDF:"
                            });

                            if (fileResult != null)
                            {
                                // A picked file whose name does not end in "pdf" leaves streamPdf
                                // null, and nothing is uploaded.
                                if (fileResult.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                                {
                                    streamPdf = await fileResult.OpenReadAsync();
                                    
                                }
                            }

                            break;
                        }
                }

                if (arquivo != null) // IMAGEM
                {
                    using Stream arquivoSelecionado = arquivo.GetStream();

                    using (var memoryStream = new MemoryStream())
                    {
                        arquivoSelecionado.CopyTo(memoryStream);
                        arrayBytes = memoryStream.ToArray();
                    }

                    string base64 = Convert.ToBase64String(arrayBytes);

                    APIProdutividade apiProdutividade = new APIProdutividade();

                    // Keeps the text after the last '/' of the media path and splits it at the
                    // last '.', so a path ending in "/IMG_01.jpg" gives FileName "IMG_01" and
                    // Extension ".jpg". A name without '.' makes LastIndexOf return -1, and
                    // Substring(0, -1) throws ArgumentOutOfRangeException, which lands in the
                    // catch.
                    var filePath = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);

                    var FileName = filePath.Substring(0, filePath.LastIndexOf('.'));
                    var Extension = filePath.Substring(filePath.LastIndexOf('.'));

                    string mensagem = "";

                    // The file goes as Base64 text with the batch of ProdutividadeFinanceiro and
                    // the current branch id; the returned mensagem is the text of the success
                    // alert.
                    var retorno = await apiProdutividade.anexarNotaFiscal(0, this.produtividadeFinanceiro.loteFinanceiro, BaseApp.filialAtual.id, FileName, Extension, base64);
                    mensagem = retorno.mensagem;

                    if (MainThread.IsMainThread)
                        await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                    else
                        MainThread.BeginInvokeOnMainThread(async () => {
                            await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                        });
                }
                else if (streamPdf != null) // PDF
                {
                    // Disposing streamPdf here closes the picked file once its bytes have been
                    // copied into memory.
                    using (streamPdf)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        streamPdf.CopyTo(ms);
                        arrayBytes = ms.ToArray();
                    }

                    string base64 = Convert.ToBase64String(arrayBytes);


                    APIProdutividade apiProdutividade = new APIProdutividade();

                    string filePath = fileResult.FileName;

                    // The name has already passed the "pdf" ending check, so "nota.pdf" splits
                    // into "nota" and ".pdf". A name with no '.' throws here just as in the image
                    // branch.
                    var FileName = filePath.Substring(0, filePath.LastIndexOf('.'));
                    var Extension = filePath.Substring(filePath.LastIndexOf('.'));


                    string mensagem = "";
                    var retorno = await apiProdutividade.anexarNotaFiscal(0, this.produtividadeFinanceiro.loteFinanceiro, BaseApp.filialAtual.id, FileName, Extension, base64);
                    mensagem = retorno.mensagem;

                    if (MainThread.IsMainThread)
                        await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                    else
                        MainThread.BeginInvokeOnMainThread(async () => {
                            await pagina.DisplayAlert("Sucesso", mensagem, "OK");
                        });
                }
            }
            catch (Exception e)
            {
                if (MainThread.IsMainThread)
                    await pagina.DisplayAlert("Erro", e.Message, "OK");
                else // if you want to use something UI related like DisplayAlert, you must wrap it in BeginInvokeOnMainThread
                    MainThread.BeginInvokeOnMainThread(async () => { await pagina.DisplayAlert("Erro", e.Message, "OK"); });

            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

    }
}
