/*
 * Holds calls that send no session token: the clinic list and the server's current date and time.
 * recuperarClinicas throws on a refused reply, while recuperarDataHoraAtual returns null instead,
 * so its callers must handle null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIDiversas: APIBase
    {
        /// <summary>
        /// Each array element is converted to a Clinica.
        /// </summary>
        public async Task<List<IxvoZa.Core.Models.Clinica>> recuperarClinicas()
        {
            var httpRetorno = await this.httpRequisicao.post("/clinicaslista");
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<IxvoZa.Core.Models.Clinica>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<IxvoZa.Core.Models.Clinica>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<DataHoraServidor> recuperarDataHoraAtual()
        {
            var httpRetorno = await this.httpRequisicao.post("/buscaDataHoraServidor?");
            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // A reply that parses to null, or one that is refused, yields null rather than an
            // exception.
            if (retorno != null && retorno.verdadeiro)
            {
                var dataHora = JsonConvert.DeserializeObject<DataHoraServidor>(retorno.conteudo.ToString());
                return dataHora;
            }
            else
                return null;
        }
    }
}
