/*
 * Wraps the authentication endpoints. Each method builds a query string, posts it through the
 * inherited httpRequisicao and reads an ApiRetorno envelope. On success it returns the
 * deserialized conteudo, a flag or the server's message; otherwise it throws with the server's
 * mensagem. User login sends a Base64 encoding of login:senha, and clinic login a Base64 encoding
 * of login:deviceId. The two atualizaLogin calls report the session token, the device id and the
 * platform codes. Every catch throws a new Exception holding only the message, so callers always
 * see that one exception type.
 */
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using IxvoZa.Core.Services;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIAutenticacao : IxvoZa.Core.APIBase
    {

        public async Task<Usuario> autenticarUsuario(string login, string senha)
        {
            // Encodes login:senha as UTF-8 and then Base64. For example, login "a" and senha "b"
            // give "a:b", which becomes "YTpi". Base64 output can contain '+', '/' and '=', so the
            // token is escaped before it goes into the query.
            string token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(login + ":" + senha));
            try
            {
                HttpRetorno retornoHttp = await httpRequisicao.post($"/loginMobile?token={Uri.EscapeDataString(token)}");
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);
                if (retorno.verdadeiro)
                {
                    return JsonConvert.DeserializeObject<Usuario>(retorno.conteudo.ToString());
                }
                else
                {
                    // A false envelope becomes an exception with the server's message, which the
                    // catch below wraps again.
                    throw new Exception(retorno.mensagem);
                }

            }
            catch (System.Exception erro)
            {
                throw new Exception(erro.Message);

            }
        }
        public async Task<UsuarioClinica> autenticarClinica(string login, string senha)
        {
			// The clinic token pairs the login with this device's id from the IDispositivo
			// dependency service, instead of a password.
			string deviceId = DependencyService.Get<IDispositivo>().id;
			string token = login + ":" + deviceId;

			token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(token));

            try
            {
                HttpRetorno retornoHttp = await httpRequisicao.post($"/loginMobileFilial?token={Uri.EscapeDataString(token)}");
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);
                if (retorno.verdadeiro)
                {
                    // The clinic login unwraps to UsuarioClinica rather than Usuario.
                    return JsonConvert.DeserializeObject<UsuarioClinica>(retorno.conteudo.ToString());
                }
                else
                {
                    throw new Exception(retorno.mensagem);
                }

            }
            catch (System.Exception erro)
            {
                throw new Exception(erro.Message);

            }
        }

    
        
        /// <summary>
        /// The session token comes from the caller, unlike desconectarUsuario, which reads it from
        /// BaseApp.usuarioLogado.
        /// </summary>
        public async Task<Boolean> atualizaLoginClinica(string tokenSessao,  int idDentista)
        {
            
            try
            {
				// devicetypeid: 1 = iOS, 2 = other; platformid: 1 = tablet, 2 = other
				string deviceId = DependencyService.Get<IDispositivo>().id;
                HttpRetorno retornoHttp = await httpRequisicao.post($"/atualizaLoginClinica?token={tokenSessao}&idDentista={idDentista}&deviceid={deviceId}&devicetypeid={(DeviceInfo.Platform == DevicePlatform.iOS? 1 : 2)}&platformid={(DeviceInfo.Idiom == DeviceIdiom.Tablet ? 1 : 2)}");
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);
                // The method never returns false: it either returns true or throws.
                if (retorno.verdadeiro)
                {

                    return true;
                }
                else
                {
                    throw new Exception(retorno.mensagem);
                }

            }
            catch (System.Exception erro)
            {
                throw new Exception(erro.Message);

            }
        }
        /// <summary>
        /// Same flow as atualizaLoginClinica, but it also sends idFilial.
        /// </summary>
        public async Task<Boolean> atualizaLoginDentista(string tokenSessao, int idDentista, int idFilial)
        {
            try
            {				
				string deviceId = DependencyService.Get<IDispositivo>().id;
                // devicetypeid: 1 = iOS, 2 = other; platformid: 1 = tablet, 2 = other
                HttpRetorno retornoHttp = await httpRequisicao.post($"/atualizaLoginDentista?token={tokenSessao}&idDentista={idDentista}&idFilial={idFilial}&deviceid={deviceId}&devicetypeid={(DeviceInfo.Platform == DevicePlatform.iOS? 1 : 2)}&platformid={(DeviceInfo.Idiom == DeviceIdiom.Tablet ? 1 : 2)}");
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);
                if (retorno.verdadeiro)
                {
                    return true;
                }
                else
                {
                    throw new Exception(retorno.mensagem);
                }
            }
            catch (System.Exception erro)
            {
                throw new Exception(erro.Message);

            }
        }
        public async Task<string> desconectarUsuario()
        {
            try
            {
                HttpRetorno retornoHttp = await httpRequisicao.post($"/desconectar?token={BaseApp.usuarioLogado.tokenSessao}");
                ApiRetorno retorno = JsonConvert.DeserializeObject<ApiRetorno>(retornoHttp.conteudo);
                if (retorno.verdadeiro)
                {
                    // On success the server's message is the result.
                    return retorno.mensagem;
                }
                else
                {
                    throw new Exception(retorno.mensagem);
                }
            }
            catch (System.Exception erro)
            {
                throw new Exception(erro.Message);

            }
        }

    }
}
