/*
 * Holds a facial biometrics result: a return code, a message, a request id and a person id.
 */
namespace IxvoZa.Core.BiometriaFacial
{
    public class Resultado
    {
        public int CodigoRetorno { get; set; }
        public string Mensagem { get; set; }
        public string IDRequisicao { get; set; }
        public string PessoaID { get; set; }
    }
}
