/*
 * Lets the user attach a photo to the current ticket. It picks the photo source the app settings
 * allow, reads the chosen image into memory, sends it as base64 with its file name and shows the
 * server's message. Any failure, including the upload, becomes an alert, and the busy indicator is
 * always hidden afterwards.
 */
using System;
using System.IO;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// Attaches a photo to a ticket, from the camera or the library as the app's settings allow.
    /// </summary>
    public class ChamadoArquivosViewModel : PageViewModel
    {
        private Chamado chamado;
        public Chamado Chamado
        {
            get { return chamado; }
            set { chamado = value; OnPropertyChanged("Chamado"); }
        }
        public ICommand Incluir { get; set; }

        public ChamadoArquivosViewModel() : base()
        {
            Incluir = new Command(OnIncluir);
        }

        public async void OnIncluir()
        {
            try
            {
                ExibirCaixaProcessamento();

                await CrossMedia.Current.Initialize();
                MediaFile arquivo = null;
                var aplicacao = BaseApp.configuracoes.aplicacao;
                // With only one source enabled, that source is used without asking; with neither,
                // origem stays null and nothing is taken.
                var origem = aplicacao.habilitarAcessoCamera ? "📷 Camera" : aplicacao.habilitarAcessoBiblioteca ? "🖼 Biblioteca" : null;
                // When both are enabled, the action sheet returns the chosen label, or "Cancelar"
                // or null; those last two match neither branch and skip the upload.
                if (aplicacao.habilitarAcessoBiblioteca && aplicacao.habilitarAcessoCamera)
                    origem = await pagina.DisplayActionSheet("Selecionar foto a partir de:", "Cancelar", null, "📷 Camera", "🖼 Biblioteca");

                // Both sources save no metadata and compress to quality 50.
                if (origem == "📷 Camera")
                    arquivo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveMetaData = false, CompressionQuality = 50 });
                else if (origem == "🖼 Biblioteca")
                    arquivo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Full, CompressionQuality = 50, SaveMetaData = false });

                // Null when the user backs out of the camera or the picker.
                if (arquivo != null)
                {
                    byte[] data;
                    using (var foto = arquivo.GetStream())
                    using (var ms = new MemoryStream())
                    {
                        foto.CopyTo(ms);
                        data = ms.ToArray();
                    }
                    // The API takes no extension, so the name keeps it, e.g. "foto.jpg".
                    var nomeCompleto = arquivo.Path.Substring(arquivo.Path.LastIndexOf('/') + 1);
                    // Chamado must be set before the command runs. nomeCompleto is the text after
                    // the last '/', so "/a/b/foto.jpg" gives "foto.jpg"; with no '/', LastIndexOf
                    // returns -1 and the whole path is kept.
                    var retorno = await new APIChamados().anexarArquivo(Chamado.id, nomeCompleto, Convert.ToBase64String(data));
                    await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                }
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
