/*
 * Fetches the utility files for the logged-in session: it posts the session token, reads the
 * ApiRetorno envelope and turns its conteudo into Arquivo objects.
 */
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;

namespace IxvoZa.Planos.Dentista.Apis
{
	public class APIArquivo: IxvoZa.Core.APIBase
	{

		public async Task<List<Arquivo>> buscaArquivosUtilitarios()
		{
			try
			{
				HttpRetorno retornoHttp = await httpRequisicao.post($"/buscaArquivosUtilitarios?token={BaseApp.usuarioLogado.tokenSessao}");
				var retorno = JsonConvert.DeserializeObject<IxvoZa.Core.ApiRetorno>(retornoHttp.conteudo);
				List<Arquivo> arquivos = new List<Arquivo>();

				// If the envelope is not successful, the result is an empty list rather than an
				// error.
				if (retorno.verdadeiro)
				{
					arquivos = JsonConvert.DeserializeObject<List<Arquivo>>(retorno.conteudo.ToString());
				}
				return arquivos;
			}
			catch (Exception ex) 
			{
				// Any failure reaches the caller as a plain Exception that keeps only the original
				// message.
				throw new Exception(ex.Message);
			}
		}
    }
}
