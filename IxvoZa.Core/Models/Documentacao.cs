/*
 * Holds documentation entries with their print and upload flags, the files attached to them, and
 * dependents identified by id, name and CPF.
 */
namespace IxvoZa.Core.Models
{
    public class Documentacao
    {
        public int sequencial { get; set; }
        public string gto { get; set; }
        public string nome { get; set; }
        public string dependenteNome { get; set; }
        /// <summary>
        /// Nullable, so an entry can carry no dependent id or no dentist id.
        /// </summary>
        public int? dependenteId { get; set; }
        public int? dentistaId { get; set; }
        public bool impressao { get; set; }
        public bool upload { get; set; }
    }

    public class DocumentacaoArquivo
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string extensao { get; set; }
    }

    public class Dependente
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string cpf { get; set; }
    }
}
