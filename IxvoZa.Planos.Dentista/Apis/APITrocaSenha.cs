/*
 * Sends a password change for a CPF to the remote service and returns true, or throws with the
 * server's message; it never returns false.
 */
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace IxvoZa.Planos.Dentista.Apis
{
    public class APITrocaSenha : APIBase
    {
        public async Task<bool> TrocaSenha(TrocaSenha trocaSenha)
        {
            // With no logged-in user the token is sent empty. The CPF and token are escaped into
            // the query string, and null passwords become empty strings in the JSON body.
            string usuarioToken = BaseApp.usuarioLogado != null ? BaseApp.usuarioLogado.tokenSessao : string.Empty;

            HttpRetorno httpRetorno = await this.httpRequisicao.post(
                $"/alterarSenha?cpf={Uri.EscapeDataString(trocaSenha.Cpf ?? string.Empty)}&token={Uri.EscapeDataString(usuarioToken ?? string.Empty)}",
                "application/json", new { senhaAtual = trocaSenha.SenhaAtual ?? string.Empty, senhaNova = trocaSenha.SenhaNova ?? string.Empty });

            ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                return true;
            }
            else
            {
                throw new Exception(retorno.mensagem);
            }
        }
    }
}
