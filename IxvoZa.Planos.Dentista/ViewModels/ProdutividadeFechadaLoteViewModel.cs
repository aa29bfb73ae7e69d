/*
 * Loads the items of a closed productivity batch for a clinic and, when the app configuration
 * allows, that batch's withheld tax rates and their currency total, exposing them through
 * change-notifying properties for the bound page. It also uploads an invoice image or PDF for the
 * batch as Base64. Clinica and either ProdutividadeFechada or ProdutividadeFinanceiro must be set
 * before OnCarregarItens runs. Both async methods show the processing box first and hide it in
 * finally, and any exception becomes an "Erro" alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ProdutividadeFechadaLoteViewModel : PageViewModel
    {
        /// <summary>
        /// Each setter raises OnPropertyChanged with the property's name, so the page refreshes
        /// whenever a whole new collection or value is assigned.
        /// </summary>
        public ObservableCollection<ProdutividadeFechadaLote> Itens { get => itens; set { itens = value; OnPropertyChanged("Itens"); } }
        public ObservableCollection<AliquotaLoteFinanceiro> Aliquotas { get => aliquotas; set { aliquotas = value; OnPropertyChanged("Aliquotas"); } }
        public Clinica Clinica { get => clinica; set { clinica = value; OnPropertyChanged("Clinica"); } }
        public ProdutividadeFechada ProdutividadeFechada { get => produtividadeFechada; set { produtividadeFechada = value; OnPropertyChanged("ProdutividadeFechada"); } }
        public ProdutividadeFinanceiro ProdutividadeFinanceiro {
            get => produtividadeFinanceiro; set { produtividadeFinanceiro = value; OnPropertyChanged("ProdutividadeFinanceiro"); }}
        public string TotalAliquotas { get => totalAliquotas; set { totalAliquotas = value; OnPropertyChanged("TotalAliquotas"); } }
        public double HeightRequestLvAliquotas { get => heightRequestLvAliquotas; set { heightRequestLvAliquotas = value; OnPropertyChanged("HeightRequestLvAliquotas"); } }
        public ICommand Upload { get; set; }
        private ObservableCollection<ProdutividadeFechadaLote> itens;
        private Clinica clinica;
        private ObservableCollection<AliquotaLoteFinanceiro> aliquotas;
        private ProdutividadeFechada produtividadeFechada;
        private ProdutividadeFinanceiro produtividadeFinanceiro;
        private string totalAliquotas;
        private double heightRequestLvAliquotas;
        private bool gbAliquotaIsVisible;

        /// <summary>
        /// Shared by both constructors so the Upload command exists whichever one is used.
        /// </summary>
        private void inicializador()
        {
            this.Upload = new Command(OnUpload);
        }
        public ProdutividadeFechadaLoteViewModel()
        {
            inicializador();
        }

        /// <summary>
        /// The page passed here is the one later used for alerts, the action sheet and the toolbar.
        /// </summary>
        public ProdutividadeFechadaLoteViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        public async void OnCarregarItens()
        {
            try
            {
                this.ExibirCaixaProcessamento();

                var api = new APIProdutividade();
                // A closed batch with lote above zero is looked up by that lote with -1 as the
                // third argument; otherwise the lookup uses 0 and
                // ProdutividadeFinanceiro.loteFinanceiro, so ProdutividadeFinanceiro must be set
                // in that case.
                var lotes = (this.ProdutividadeFechada != null && this.ProdutividadeFechada.lote > 0) ? await api.recuperarFechadaLote(this.Clinica.id, this.ProdutividadeFechada.lote, -1)
                    : await api.recuperarFechadaLote(Clinica.id, 0, this.ProdutividadeFinanceiro.loteFinanceiro);

                this.Itens = new ObservableCollection<ProdutividadeFechadaLote>(lotes);

                // The Upload toolbar item is added only when the configuration enables invoice
                // upload.
                if (BaseApp.configuracoes.ConfigApp.UploadNotaFiscalProdutividade)
                    this.pagina.ToolbarItems.Add(new ToolbarItem { Text = "Upload", IconImageSource = "uploadNF", Command = this.Upload });

                // Tax rates are only fetched for a financial batch; in every other path the rate
                // group is hidden.
                if(BaseApp.configuracoes.ConfigApp.ExibeProdutividadeFinanceiroAppDentista && ProdutividadeFinanceiro != null)
				{
                    var loteAliquota = await api.recuperarAliquotaLoteFinanceiro(this.ProdutividadeFinanceiro.loteFinanceiro);

                    if (loteAliquota != null && loteAliquota.Count > 0)
                    {
                        this.Aliquotas = new ObservableCollection<AliquotaLoteFinanceiro>(loteAliquota);

                        decimal total = 0;

                        foreach (var x in loteAliquota)
                        {
                            // Values arrive with a comma decimal mark, which is turned into a dot
                            // before parsing: "12,50" becomes "12.50" and adds 12.50 to the total.
                            total += decimal.Parse(x.valorRetido.Replace(',', '.'), new NumberFormatInfo() { NumberGroupSeparator = "." });
                        }

                        // The list height is one row per rate, each row being the default Label
                        // font size plus 10; with 3 rates and a size of 14 this gives 3 × 24 = 72.
                        this.HeightRequestLvAliquotas = loteAliquota.Count * (Device.GetNamedSize(NamedSize.Default, typeof(Label)) + 10);

                        // The total is formatted as Brazilian currency, so 12.5 shows as "R$
                        // 12,50".
                        this.TotalAliquotas = total.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));

                        this.GbAliquotaIsVisible = true;
					}
					else
					{
                        this.GbAliquotaIsVisible = false;
					}
				}
                else
				{
                    this.GbAliquotaIsVisible = false;
                }
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Erro", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

        /// <summary>
        /// Runs from the Upload command. It asks for camera, gallery or PDF, reads the chosen file
        /// fully into memory, and sends it with the batch numbers.
        /// </summary>
        public async void OnUpload()
        {
            try
            {
                this.ExibirCaixaProcessamento();

                // The media plugin is initialised before any camera or gallery call.
                await CrossMedia.Current.Initialize();

                MediaFile arquivo = null;
                Stream streamPdf = null;

                FileResult result = null;

                // Choosing "Cancelar" or dismissing the sheet matches no case, so both arquivo and
                // streamPdf stay null and nothing is sent.
                var acao = await this.pagina.DisplayActionSheet("Selecionar a imagem ou o PDF a partir de:", "Cancelar", null, "📷 Camera", "🖼 Galeria de fotos", "📄 Documento");

                switch (acao)
                {
                    case "📷 Camera":
                        arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveMetaData = false, CompressionQuality = 50 });
                        break;
                    case "🖼 Galeria de fotos":
                        // ConfigureAwait(false) lets the rest of the method continue off the UI
                        // thread, which is why the alerts below check MainThread before
                        // displaying.
                        arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                        {
                            PhotoSize = PhotoSize.Full,
                            CompressionQuality = 50,
                            SaveMetaData = false
                        }).ConfigureAwait(false);
                    break;
                    case "📄 Documento":
                        result = await FilePicker.PickAsync(new PickOptions { FileTypes = FilePickerFileType.Pdf, PickerTitle = "Selecione um PDF:" });
                        if (result != null)
                        {
                            // A picked file whose name does not end in "pdf" leaves streamPdf null,
                            // and nothing is uploaded.
                            if (result.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                            {
                                streamPdf = await result.OpenReadAsync();
                            }
                        }
                        break;
                }

                if (arquivo != null)
                {
                    using var stream = arquivo.GetStream();

                    byte[] buffer;

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        //BINARY STREAM
                        stream.CopyTo(memoryStream);

                        buffer = memoryStream.ToArray();
                    }

                    //BASE64 STRING
                    var base64 = System.Convert.ToBase64String(buffer);

                    var api = new APIProdutividade();

                    // The name is cut after the last '/' and split at the last '.';
                    // "/photos/IMG_1.jpg" gives "IMG_1" and ".jpg", the extension keeping its dot.
                    // A name with no '.' makes Substring throw, and the catch shows the error.
                    var fileName = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);
                    var fileUploadName = fileName.Substring(0, fileName.LastIndexOf('.'));
                    var extensao = fileName.Substring(fileName.LastIndexOf('.'));

                    var mensagem = "";
                    // The lote is the closed batch's or 0. The financial batch comes from the
                    // closed batch first, then from ProdutividadeFinanceiro, else 0.
                    var retorno = await api.anexarNotaFiscal(this.produtividadeFechada != null ? this.produtividadeFechada.lote : 0, 
                        this.produtividadeFechada != null ? this.produtividadeFechada.loteFinanceiro : this.produtividadeFinanceiro != null ? this.produtividadeFinanceiro.loteFinanceiro : 0, 
                        BaseApp.filialAtual.id, 
                        fileUploadName, extensao, base64);

                    // The server's message is shown as the success text.
                    mensagem = retorno.mensagem;
                    

                    if (MainThread.IsMainThread)
                        await this.pagina.DisplayAlert("Sucesso", mensagem, "OK");
                    else
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await this.pagina.DisplayAlert("Sucesso", mensagem, "OK");
                        });
                }
                else if (streamPdf != null)
                {
                    byte[] buffer;

                    // The outer using disposes the stream opened from the picked file once it has
                    // been copied.
                    using (streamPdf)
                    using(MemoryStream ms = new MemoryStream())
                    {
                        streamPdf.CopyTo(ms);
                        buffer = ms.ToArray();
                    }

                    var base64pdf = System.Convert.ToBase64String(buffer);

                    var api = new APIProdutividade();

                    // This uses the picked file's name, which already passed the "pdf" ending
                    // check, rather than a path.
                    var fileName = result.FileName;
                    var fileUploadName = fileName.Substring(0, fileName.LastIndexOf('.'));
                    var extensao = fileName.Substring(fileName.LastIndexOf('.'));

                    var mensagem = "";
                    var retorno = await api.anexarNotaFiscal(this.produtividadeFechada != null ? this.produtividadeFechada.lote : 0, 
                        this.produtividadeFechada != null ? this.produtividadeFechada.loteFinanceiro : this.produtividadeFinanceiro != null ? this.produtividadeFinanceiro.loteFinanceiro : 0, 
                        BaseApp.filialAtual.id, 
                        fileUploadName, extensao, base64pdf);

                    mensagem = retorno.mensagem;

                    if (MainThread.IsMainThread)
                        await this.pagina.DisplayAlert("Sucesso", mensagem, "OK");
                    else
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await this.pagina.DisplayAlert("Sucesso", mensagem, "OK");
                        });
                }
            }
            catch (Exception e)
            {
                // The alert is marshalled to the UI thread when the failure happened after a
                // continuation left it.
                if(MainThread.IsMainThread)
                    await this.pagina.DisplayAlert("Erro", e.Message, "OK");
                else
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await this.pagina.DisplayAlert("Erro", e.Message, "OK");
                    });
            }
            finally
            {
                // The processing box is hidden whether the upload finished, was cancelled or
                // failed.
                this.OcultarCaixaProcessamento();
            }
        }

        /// <summary>
        /// Bound to the tax-rate group; OnCarregarItens sets it true only when at least one rate
        /// was returned.
        /// </summary>
        public bool GbAliquotaIsVisible { get => gbAliquotaIsVisible; set { gbAliquotaIsVisible = value; OnPropertyChanged("GbAliquotaIsVisible"); } }
    }
}
