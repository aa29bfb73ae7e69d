/*
 * Holds a member's eligibility data and the request used for facial biometrics, with the photo
 * kept as base64 text.
 */
using IxvoZa.Core.Converters;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace IxvoZa.Core.Models
{
    public class DadosCliente
    {
        public int cd_sequencial { get; set; }
        public int cd_associado { get; set; }
        public int cd_sequencial_depTitular { get; set; }
        public int eleId { get; set; }
        public string nm_dependente { get; set; }
        public string parentescoNome { get; set; }
        public string nm_plano { get; set; }
        public string eleBiometriaDescricao { get; set; }
        public string eleBiometriaCor { get; set; }
        /// <summary>
        /// Nullable, so the value can be absent as well as true or false.
        /// </summary>
        public bool? eleBiometria { get; set; }
    }

    public class UsuarioConsultaBiometriaFacial
    {
        public string token { get; set; }
        public int CodigoDependente { get; set; }
        public int CodigoAssociado { get; set; }
        public int CodigoFilial { get; set; }
        public int CodigoElegibilidade { get; set; }
        public int OrigemDigital { get; set; }
        public int CodigoDependenteTitular { get; set; }
        public string base64Image { get; set; }
        public bool? eleBiometria { get; set; }
        public string cpf { get; set; }
        public string matricula { get; set; }
        public string nascimento { get; set; }

        /// <summary>
        /// Excluded from JSON, so only base64Image is sent. Each read builds a new ImageSource, and
        /// a null or empty base64Image gives null.
        /// </summary>
        [JsonIgnore]
        public ImageSource Image => (ImageSource)new ConvertBase64ParaImagem().Convert(base64Image, null, null, null);
    }
}
