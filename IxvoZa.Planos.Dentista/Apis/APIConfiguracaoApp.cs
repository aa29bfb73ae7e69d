/*
 * Fetches the app configuration with its own HttpRequisicao aimed at the address stored under the
 * "webApiV2" preference, not the inherited client. The JSON body carries a fixed key and, when
 * someone is logged in, the session token. A refused reply yields a default ConfiguracoesApp
 * instead of an exception.
 */
using System;
using IxvoZa.Core;
using IxvoZa.Core.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core.Http;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIConfiguracaoApp : APIBase
    {
        public async Task<ConfiguracoesApp> ConfiguracoesApp()
        {
            ConfiguracoesApp configuracao = new ConfiguracoesApp();
            var envio = new
            {
                chave = "API_KEY_PLACEHOLDER",
                tokenOBROVAN = BaseApp.usuarioLogado?.tokenSessao
            };
            var httpRetorno = await new HttpRequisicao(Xamarin.Essentials.Preferences.Get("webApiV2", null))
                                .post("/appconfiguracao", "application/json", envio);
            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                configuracao = JsonConvert.DeserializeObject<ConfiguracoesApp>(retorno.conteudo.ToString());

            return configuracao;
        }
    }
}
