/*
 * Looks up dentist data: the logged-in dentist's profile, the clinic registrations for a token and
 * branch, and whether a branch change is allowed. BuscaDentista reads the token from
 * BaseApp.usuarioLogado, while the other two take it as an argument and so work with any token
 * passed in. Failures surface as an Exception carrying the server's message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIDentista : APIBase
    {
        public async Task<IxvoZa.Core.Models.Dentista> BuscaDentista()
        {
            var tokenSessao = BaseApp.usuarioLogado.tokenSessao;
            var httpRetorno = await httpRequisicao.post($"/buscaDentista?token={tokenSessao}");
            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // A true reply with null content is treated as a failure and thrown.
            if (retorno.verdadeiro && retorno.conteudo != null)
            {
                var dentista = JsonConvert.DeserializeObject<IxvoZa.Core.Models.Dentista>(retorno.conteudo.ToString());
                return dentista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<List<LoginDentistaClinica>> BuscaCadastrosDentista(string tokenSessao, int idFilial, bool retornarNulo = false)
        {
            try
            {
                var httpRetorno = await httpRequisicao.post($"/buscaCadastrosDentista?token={tokenSessao}&idFilial={idFilial}");
                var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

                if (retorno.verdadeiro && retorno.conteudo != null)
                { 
                    var cadastros = JsonConvert.DeserializeObject<List<LoginDentistaClinica>>(retorno.conteudo.ToString());
                    return cadastros;
                }
                else if (retornarNulo)
                    return null;
                else
                    throw new Exception(retorno.mensagem);
            }
            catch (Exception ex)
            {
                // Every failure, including the one raised just above, is rethrown as a new plain
                // Exception that keeps only the message text.
                throw new Exception(ex.Message);
            }
        }

        public async Task<bool> VerificaTrocaFilialDentista(string tokenSessao, int idDentista, int idFilial)
        {
            try
            {
                var httpRetorno = await httpRequisicao.post($"/verificaTrocaFilialDentista?token={tokenSessao}&idDentista={idDentista}&idFilial={idFilial}");
                var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

                // Returns true on success and never false: a refused change always throws with the
                // server's message.
                if (retorno.verdadeiro)
                    return true;
                else
                    throw new Exception(retorno.mensagem);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
