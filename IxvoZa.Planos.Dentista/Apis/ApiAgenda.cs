/*
 * Loads one clinic's agenda for one day: it posts the session token, the clinic id and the date,
 * then unwraps the ApiRetorno envelope into AgendaClinica entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxvoZa.Core.Http;
using IxvoZa.Core.Services;
using Newtonsoft.Json;
using IxvoZa.Core.Models;
using Rg.Plugins.Popup.Services;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class ApiAgenda : IxvoZa.Core.APIBase
    {

        public async Task<List<AgendaClinica>> Agendas(Clinica clinica, DateTime Data)
        {
            // Only the yyyy-MM-dd part of Data is sent, so its time of day is dropped.
            HttpRetorno retornoHttp = await httpRequisicao.post($"/agenda?token={BaseApp.usuarioLogado.tokenSessao}&filial={clinica.id}&data={Data.ToString("yyyy-MM-dd")}");
            var retorno = JsonConvert.DeserializeObject<IxvoZa.Core.ApiRetorno>(retornoHttp.conteudo);
            // There is no try/catch here. A successful envelope with a null conteudo also ends in
            // the throw below.
            if (retorno.verdadeiro && retorno.conteudo != null)
				return JsonConvert.DeserializeObject<List<AgendaClinica>>(retorno.conteudo.ToString());
			throw new Exception(retorno.mensagem);
        }

    }
}
