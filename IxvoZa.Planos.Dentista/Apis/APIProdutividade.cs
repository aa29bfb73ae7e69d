/*
 * Queries the productivity endpoints of the remote service. Each method builds a path from the
 * logged-in user's session token and user name plus its own filters, awaits the inherited
 * httpRequisicao, and deserializes the body with Json.NET. BaseApp.usuarioLogado must be set
 * first, because every method reads it without a null check. The list queries return whatever the
 * body parses to; only the invoice upload checks the verdadeiro flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using Newtonsoft.Json;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIProdutividade : APIBase
    {

        /// <summary>
        /// Both bounds are cut to their calendar day and written as yyyy-MM-dd segments, so times
        /// of day never reach the server.
        /// </summary>
        public async Task<List<ProdutividadeEmAndamento>> recuperarEmAndamento(DateTime dataInicial, DateTime dataFinal, int clinicaId) {
            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.get("/produtividade/emaberto/" + BaseApp.usuarioLogado.tokenSessao + "/" + BaseApp.usuarioLogado.usuario + "/" + String.Format("{0:yyyy-MM-dd}", dataInicial.Date) + "/" + String.Format("{0:yyyy-MM-dd}", dataFinal.Date) + "/" + clinicaId);

            List<ProdutividadeEmAndamento> listProducao = JsonConvert.DeserializeObject<List<ProdutividadeEmAndamento>>(httpRetorno.conteudo);

            return listProducao;
        }

        /// <summary>
        /// This uses the same path pattern with no date range; the financeiro query below differs
        /// only in its path segment and result type.
        /// </summary>
        public async Task<List<ProdutividadeFechada>> recuperarFechada(int clinicaId)
        {
            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.get("/produtividade/fechada/" + BaseApp.usuarioLogado.tokenSessao + "/" + BaseApp.usuarioLogado.usuario + "/" + clinicaId);

            List<ProdutividadeFechada> listProducao = JsonConvert.DeserializeObject<List<ProdutividadeFechada>>(httpRetorno.conteudo);

            return listProducao;
        }

        public async Task<List<ProdutividadeFinanceiro>> recuperarFinanceiro(int clinicaId)
        {
            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.get("/produtividade/financeiro/" + BaseApp.usuarioLogado.tokenSessao + "/" + BaseApp.usuarioLogado.usuario + "/" + clinicaId);

            List<ProdutividadeFinanceiro> listProducao = JsonConvert.DeserializeObject<List<ProdutividadeFinanceiro>>(httpRetorno.conteudo);

            return listProducao;
        }

        /// <summary>
        /// The path puts lote before clinicaId, the reverse of the parameter order, and always
        /// sends loteFinanceiro, so lote 12, clinic 3 and the default give the tail /12/3/-1.
        /// </summary>
        public async Task<List<ProdutividadeFechadaLote>> recuperarFechadaLote(int clinicaId, int lote, int loteFinanceiro = -1) {
            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.get("/produtividadeLote/Fechada/" + BaseApp.usuarioLogado.tokenSessao + "/" + BaseApp.usuarioLogado.usuario + "/" + lote + "/" + clinicaId + "/" + loteFinanceiro);
            List< ProdutividadeFechadaLote> listProducao = JsonConvert.DeserializeObject<List<ProdutividadeFechadaLote>>(httpRetorno.conteudo);

            return listProducao;

        }

        /// <summary>
        /// This query filters by financial lot alone and sends no clinic id.
        /// </summary>
        public async Task<List<AliquotaLoteFinanceiro>> recuperarAliquotaLoteFinanceiro(int loteFinanceiro)
        {
            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.get("/produtividadeLote/aliquotas/" + BaseApp.usuarioLogado.tokenSessao + "/" + BaseApp.usuarioLogado.usuario + "/" +loteFinanceiro);

            List<AliquotaLoteFinanceiro> listProducao = JsonConvert.DeserializeObject<List<AliquotaLoteFinanceiro>>(httpRetorno.conteudo);

            return listProducao;

        }


        /// <summary>
        /// Here the session token travels in the JSON body under usuarioLogado, beside the lot ids
        /// and the file fields, which are passed through as given.
        /// </summary>
        public async Task<ApiRetorno> anexarNotaFiscal(int lote, int loteFinanceiro, int filial , string arquivoNome, string arquivoExtensao, string arquivoConteudo)
        {
            var dados = new
            {
                usuarioLogado = BaseApp.usuarioLogado.tokenSessao,
                lote= lote,
                loteFinanceiro = loteFinanceiro,
                filial = filial,
                arquivoNome = arquivoNome,
                arquivoExtensao = arquivoExtensao,
                arquivoConteudo = arquivoConteudo
            };

            HttpRetorno httpRetorno;

            httpRetorno = await this.httpRequisicao.post("/uploadNotaFiscal", "application/json", dados);

            ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if(retorno.verdadeiro)
            {
                return (retorno);
            }
            else
            {
                // A false flag becomes a plain Exception carrying the server's mensagem, so
                // callers catch it rather than test a result.
                throw new Exception(retorno.mensagem);
            }
        }
    }
}
