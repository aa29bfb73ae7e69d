/*
 * Looks up beneficiary data and face-biometric results with the logged-in user's session token, so
 * BaseApp.usuarioLogado must be set before either call. recuperaDadosCliente makes two sequential
 * posts with the same tipo and valor and joins their arrays into one list. consultaBiometriaFacial
 * sends the user object as a JSON body and also repeats its cpf, matricula and nascimento in the
 * query string. A false reply throws an Exception carrying the server's mensagem.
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
    /// <summary>
    /// Eligibility and face biometrics lookups for beneficiaries.
    /// </summary>
    public class ApiElegibilidade : APIBase
    {
        /// <summary>
        /// Both calls must succeed; holders from the first route come first, followed by dependants
        /// from the second.
        /// </summary>
        public async Task<List<DadosCliente>> recuperaDadosCliente(string tipo, string valor )
        {
            // tipo and valor are interpolated without escaping, so they must already be URL-safe.
            var httpRetorno = await this.httpRequisicao.post($"/elegibilidadeBenef?token={BaseApp.usuarioLogado.tokenSessao}&tipo={tipo}&valor={valor}");
            var retornoBeneficiarios = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retornoBeneficiarios.verdadeiro)
            {

                // This request is only sent after the first one succeeds, so a failure there skips
                // it.
                httpRetorno = await this.httpRequisicao.post($"/elegibilidadedependente?token={BaseApp.usuarioLogado.tokenSessao}&tipo={tipo}&valor={valor}");
                var retornoDependentes = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

                if (retornoDependentes.verdadeiro)
                {
                    var beneficiarios = new List<DadosCliente>();
                    var dependentes = new List<DadosCliente>();

                    // The "as" cast yields null when conteudo is not a JSON array, and the foreach
                    // then throws, so both successful replies must hold arrays, even empty ones.
                    foreach (var itemRetorno in retornoBeneficiarios.conteudo as Newtonsoft.Json.Linq.JArray)
                        beneficiarios.Add(itemRetorno.ToObject<DadosCliente>());

                    foreach (var itemRetorno in retornoDependentes.conteudo as Newtonsoft.Json.Linq.JArray)
                        dependentes.Add(itemRetorno.ToObject<DadosCliente>());

                    // For example, 2 holders and 3 dependants give a list of 5, with the holders
                    // at indexes 0 and 1.
                    beneficiarios.AddRange(dependentes);
                    return beneficiarios;
                }
                else
                    throw new Exception(retornoDependentes.mensagem);
            }
            else
                throw new Exception(retornoBeneficiarios.mensagem);   
        }

        /// <summary>
        /// Sends the captured face, with the patient's codes, for validation.
        /// </summary>
        public async Task<Core.BiometriaFacial.Resultado> consultaBiometriaFacial(Core.Models.UsuarioConsultaBiometriaFacial usuarioConsultaBiometriaFacial)
        {
             var token = BaseApp.usuarioLogado.tokenSessao;
            var httpRetorno = await this.httpRequisicao.post($"/consultaBiometriaFacial?token={token}&documento={usuarioConsultaBiometriaFacial.cpf}&matricula={usuarioConsultaBiometriaFacial.matricula}&nascimento={usuarioConsultaBiometriaFacial.nascimento}", "application/json", usuarioConsultaBiometriaFacial);

            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (!retorno.verdadeiro)
                throw new Exception(retorno.mensagem);

            // conteudo is turned back into JSON text and parsed as Resultado; a true reply with
            // null conteudo throws a NullReferenceException here.
            return JsonConvert.DeserializeObject<Core.BiometriaFacial.Resultado>(retorno.conteudo.ToString());
        }
    }
}
