/*
 * Starts password recovery for a CPF and, when the server accepts the request, returns its title
 * and message.
 */
using System;
using IxvoZa.Core;
using IxvoZa.Core.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIEsqueciMinhaSenha : APIBase
    {
        public async Task<EsqueciMinhaSenha> EsqueciSenha(string cpf)
        {
            // The CPF is escaped into the id parameter. A null cpf makes Uri.EscapeDataString
            // throw ArgumentNullException before any request is sent.
            var httpRetorno = await httpRequisicao.post($"/esqueciMinhaSenha?id={ Uri.EscapeDataString(cpf) }");
            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                return new EsqueciMinhaSenha
                {
                    Message = retorno.mensagem,
                    Titulo = retorno.titulo
                };
            }
            else
                throw new Exception(retorno.mensagem);
        }
    }
}
