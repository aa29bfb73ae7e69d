/*
 * Captures a face photo for a client and submits it for biometric registration. OnIncluir takes a
 * camera picture when the application settings allow camera access. It stores the picture as
 * base64 in Itens, together with identifiers from the DadosCliente given to the constructor and
 * from the logged-in user. OnValidar must come after it, since it rejects a null Itens. OnValidar
 * skips the API when Itens already marks the biometry as done; otherwise it calls ApiElegibilidade
 * and, on success, rebuilds Itens with eleBiometria set to true. Errors are shown on the main
 * thread, either directly or marshalled with BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IxvoZa.Core.Models;
using System.Threading.Tasks;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Core.BiometriaFacial;

using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace IxvoZa.Planos.Dentista.ViewModels {
    public class ConsultaBiometriaFacialViewModel: PageViewModel {

        #region Propriedades

        private UsuarioConsultaBiometriaFacial usuarioConsultaBiometriaFacial;
        public UsuarioConsultaBiometriaFacial UsuarioConsultaBiometriaFacial {
            get { return usuarioConsultaBiometriaFacial; }
            set
            {
                usuarioConsultaBiometriaFacial = value;
                OnPropertyChanged("UsuarioConsultaBiometriaFacial");
            }
        }


        /// <summary>
        /// Holds the last capture; it stays null until OnIncluir gets a photo, and OnValidar checks
        /// it first.
        /// </summary>
        UsuarioConsultaBiometriaFacial itens;
        public UsuarioConsultaBiometriaFacial Itens
        {
            get { return itens; }
            set
            {
                itens = value;
                OnPropertyChanged("Itens");
            }
        }

        /// <summary>
        /// Source of the associate, dependent and eligibility codes copied into every request built
        /// in Itens.
        /// </summary>
        DadosCliente dadosCliente;

        public ICommand Incluir { get; set; }

        

        #endregion

        void inicializador()
        {
            Incluir = new Command(OnIncluir);
        }

        public ConsultaBiometriaFacialViewModel(DadosCliente dados)
        {

            inicializador();
            dadosCliente = dados;
        }

        public async void OnIncluir()
        {
            try{
                this.ExibirCaixaProcessamento();
                await CrossMedia.Current.Initialize();

                MediaFile foto = null;

                // With camera access disabled, foto stays null and the method ends without
                // touching Itens, so any previous capture is kept.
                if (BaseApp.configuracoes.aplicacao.habilitarAcessoCamera)
                {
                    foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveMetaData  = false,
                        CompressionQuality = 90,
                        PhotoSize = PhotoSize.Small
                    });
                }

                if (foto != null)
                {
                    byte[] resultadoBytes;

                    // Copies the image stream, with the plugin's rotation applied, fully into
                    // memory before encoding, and disposes both streams at the end of the block.
                    using (var rotacionada = foto.GetStreamWithImageRotatedForExternalStorage())
                    using (var ms = new MemoryStream())
                    {
                        rotacionada.CopyTo(ms);
                        resultadoBytes = ms.ToArray();
                    }

                    var resultadoB64 = System.Convert.ToBase64String(resultadoBytes);
                    // Replaces Itens wholesale, so eleBiometria carries whatever the client data
                    // says at capture time.
                    Itens = new UsuarioConsultaBiometriaFacial
                    {
                        token = BaseApp.usuarioLogado.tokenSessao,
                        CodigoDependente = dadosCliente.cd_sequencial,
                        base64Image = resultadoB64,
                        CodigoAssociado = dadosCliente.cd_associado,
                        CodigoFilial = BaseApp.usuarioLogado.codigoFilial,
                        CodigoElegibilidade = dadosCliente.eleId,
                        OrigemDigital = 5,
                        CodigoDependenteTitular = dadosCliente.cd_sequencial_depTitular,
                        eleBiometria = dadosCliente.eleBiometria
                    };
                }

            }catch(Exception ex){
                // DisplayAlert has to run on the UI thread; when the code is on another thread,
                // the alert is posted there without being awaited.
                if(MainThread.IsMainThread){
                    await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
                }else{
                    MainThread.BeginInvokeOnMainThread(async ()=>{
                        await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
                    });
                }
            }finally{
                this.OcultarCaixaProcessamento();
            }
        }

        public async Task<bool> OnValidar()
        {
            if(Itens == null)
            {
                await pagina.DisplayAlert("Atenção", "Face não capturada!", "OK");
                return false;
            }

            // A null eleBiometria counts as not registered.
            var ehValido = ((this.Itens.eleBiometria == null) ? false : this.Itens.eleBiometria.Value);

            try
            {
                this.ExibirCaixaProcessamento();

                // Already registered: shows a notice and returns true without calling the API; the
                // finally block still hides the processing box.
                if (ehValido)
                {
                    await pagina.DisplayAlert("Atenção", "Registro biométrico já realizado!", "OK");
                    
                    return ehValido;
                }

                var api = new ApiElegibilidade();
                var cadastro = await api.consultaBiometriaFacial(Itens);

                // For example, CodigoRetorno 1 shows only Mensagem under "Sucesso!", while any
                // other code adds a new line with IDRequisicao under "Atenção!".
                var msg = cadastro.CodigoRetorno == 1 ? cadastro.Mensagem : cadastro.Mensagem + " " + System.Environment.NewLine + "Requisição: " + cadastro.IDRequisicao;
                var msgTitulo = cadastro.CodigoRetorno == 1 ? "Sucesso!" : "Atenção!";

                // A non-empty PessoaID also counts as success, even though the title above is then
                // "Atenção!". The rebuilt Itens keeps the captured image and marks eleBiometria
                // true, so the next OnValidar returns early.
                if (cadastro.CodigoRetorno == 1 || !String.IsNullOrEmpty(cadastro.PessoaID))
                {
                    Itens = new UsuarioConsultaBiometriaFacial
                    {
                        token = BaseApp.usuarioLogado.tokenSessao,
                        CodigoDependente = dadosCliente.cd_sequencial,
                        base64Image = Itens.base64Image,
                        CodigoAssociado = dadosCliente.cd_associado,
                        CodigoFilial = BaseApp.usuarioLogado.codigoFilial,
                        CodigoElegibilidade = dadosCliente.eleId,
                        OrigemDigital = 5,
                        CodigoDependenteTitular = dadosCliente.cd_sequencial_depTitular,
                        eleBiometria = true
                    };
                    ehValido = true;
                }
                await this.pagina.DisplayAlert(msgTitulo, msg, "OK");
                
                
                
            }
            catch (Exception ex)
            {
                
                if (MainThread.IsMainThread)
                {
                    await this.pagina.DisplayAlert("Erro", ex.Message, "OK");
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () => {
                        await this.pagina.DisplayAlert("Erro", ex.Message, "OK");
                    });
                }
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }

            // On an exception, ehValido keeps the value reached so far, normally false, because
            // the already-registered case returns earlier.
            return ehValido;
        }
    }
}
