/*
 * Holds the ticket records exchanged with the API, plus file, clinic schedule and specialty
 * records.
 */
using System.Collections.Generic;

namespace IxvoZa.Core.Models
{
    public class Chamado
    {
        /// <summary>
        /// Sent to the API to identify the ticket when a photo is attached to it.
        /// </summary>
        public int id { get; set; }
        public string protocolo { get; set; }
        public string data { get; set; }
        /// <summary>
        /// The ticket list filters on this value and builds its filter choices from its distinct
        /// non-empty values.
        /// </summary>
        public string situacao { get; set; }
        public string cor { get; set; }
        public string assunto { get; set; }
        public string assuntoDetalhado { get; set; }
    }

    public class ChamadoAssunto
    {
        public int id { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// Each subject carries its own detailed subjects.
        /// </summary>
        public List<ChamadoAssuntoDetalhado> assuntosDetalhados { get; set; }
    }

    public class ChamadoAssuntoDetalhado
    {
        public int id { get; set; }
        public string descricao { get; set; }
    }

    public class ChamadoMensagem
    {
        public string data { get; set; }
        public string responsavel { get; set; }
        public string mensagem { get; set; }
    }

    public class Arquivo
    {
        public string nome { get; set; }
        public string extensao { get; set; }
        public string caminhoCompletoArquivo { get; set; }
    }

    public class AgendaClinica
    {
        public string Hora { get; set; }
        /// <summary>
        /// A nested object, so bindings reach the name through Especialidade.Nome.
        /// </summary>
        public Especialidade Especialidade { get; set; }
        public string Cor { get; set; }
        public string Situacao { get; set; }
        public string Nome { get; set; }
    }

    public class Especialidade
    {
        public string Nome { get; set; }
    }
}
