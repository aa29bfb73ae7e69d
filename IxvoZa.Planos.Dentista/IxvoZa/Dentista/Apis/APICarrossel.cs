/*
 * Fetches the carousel images by posting the logged-in user's session token to the "/banner" route
 * of the web API address kept in preferences under "webApiV2". The reply is unwrapped in two
 * steps: first into the generic response wrapper, then its content into the image list.
 */
using IxvoZa.Core;
using IxvoZa.Core.Http;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using IxvoZa.Core.Models;
using Xamarin.Essentials;

namespace IxvoZa.Dentista.Apis
{
    public class APICarrossel : APIBase
    {
        #region Metodos


        public List<ImagemCarrossel> BuscaImagens()
        {
            try
            {
                List<ImagemCarrossel> lista = new List<ImagemCarrossel>();
                httpRequisicao = new HttpRequisicao(Preferences.Get("webApiV2", null));
           
                var retornoHttp = httpRequisicao.postV2($"/banner", "application/json", new { tokenSessao = Planos.Dentista.BaseApp.usuarioLogado.tokenSessao, login = true, dtConsulta = true });
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);

                // The list is only filled when the wrapper reports success; otherwise the empty
                // list built above is returned.
                if (retorno.verdadeiro)
                {
                    lista = JsonConvert.DeserializeObject<List<ImagemCarrossel>>(retorno.conteudo.ToString());
                }
                return lista;
            }
            catch (HttpException ex)
            {
                // Callers get a plain Exception that carries only the HTTP error's message.
                throw new Exception(ex.Message);
            }
        }

        #endregion
    }
}
