/*
 * Holds a dentist's production records: open items, closed batches with their dates and gross
 * value, and the financial batch with its amounts and withheld taxes.
 */
namespace IxvoZa.Core.Models
{
    // An item in progress is a batch item that has its documentation id.
    public class ProdutividadeEmAndamento : ProdutividadeFechadaLote
    {
        public int id { get; set; }
    }

    public class ProdutividadeFechadaLote
    {
        public string data { get; set; }
        /// <summary>
        /// These values arrive already formatted as text, while ProdutividadeFinanceiro carries raw
        /// decimal amounts.
        /// </summary>
        public string valorFormatado { get; set; }
        public string servico { get; set; }
        public string associado { get; set; }
    }

    public class ProdutividadeFechada
    {
        /// <summary>
        /// ProdutividadeFinanceiro is identified by the same loteFinanceiro number.
        /// </summary>
        public int lote { get; set; }
        public int loteFinanceiro { get; set; }
        public int procedimentos { get; set; }
        public string dataFechamento { get; set; }
        public string dataPagamento { get; set; }
        public string valorBrutoFormatado { get; set; }
    }

    public class ProdutividadeFinanceiro
    {
        public int loteFinanceiro { get; set; }
        public string prestador { get; set; }
        public string dataPagamento { get; set; }
        public decimal acerto { get; set; }
        public decimal glosa { get; set; }
        public decimal analise { get; set; }
        public decimal valorPago { get; set; }
        public decimal valorLiquido { get; set; }
    }

    public class AliquotaLoteFinanceiro
    {
        public string descricao { get; set; }
        public string valorRetido { get; set; }
    }
}
