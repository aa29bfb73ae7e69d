/*
 * Reads the branches linked to a session token and whether a branch requires facial biometric
 * capture. Both methods fall back to the logged-in user's token when the argument is null or
 * empty, so in that case BaseApp.usuarioLogado must be set. Refused replies throw with the
 * server's message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class ApiFilial : APIBase
    {
        public async Task<List<Filial>> filialsUsuarioLogado(string token = "")
        {
            string tokenLogado = string.IsNullOrEmpty(token) ? BaseApp.usuarioLogado.tokenSessao : token;
            var httpRetorno = await this.httpRequisicao.post($"/filial?token={tokenLogado}");

            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro && retorno.conteudo != null)
            {
                var filiais = JsonConvert.DeserializeObject<List<Filial>>(retorno.conteudo.ToString());

                // Duplicates by id are dropped, keeping the first occurrence in server order; for
                // example, ids [3, 5, 3] give [3, 5]. The Exists scan over the growing list makes
                // this quadratic in the list size. A null or empty list is returned unchanged.
                if (filiais != null && filiais.Count > 0)
                {
                    List<Filial> listaTemp = new List<Filial>();
                    for (int i = 0; i < filiais.Count; i++)
                    {
                        var itemLista = listaTemp.Exists(x => x.id == filiais[i].id);

                        if (!itemLista)
                            listaTemp.Add(filiais[i]);
                    }

                    return listaTemp;
                }
                else
                    return filiais;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<bool> biometriaFacial(int cd_filial, string token = "")
        {
            string tokenLogado = string.IsNullOrEmpty(token) ? BaseApp.usuarioLogado.tokenSessao : token;
            var httpRetorno = await this.httpRequisicao.post($"/Biometria/Verifica/NecessarioCapturaPorFilial?token={tokenLogado}&codigoFilial={cd_filial}");

            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // Returns the content as a bool on success, so false comes back only when the server's
            // content is false; a refused reply throws instead.
            if (retorno.verdadeiro)
                return (bool)retorno.conteudo;

                throw new Exception(retorno.mensagem);
        }
    }
}
