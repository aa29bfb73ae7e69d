/*
 * Wraps the ticket endpoints of the web API: listing tickets, their subjects and message logs,
 * opening a ticket, adding a message and uploading an attachment. Every method posts through the
 * inherited httpRequisicao with the logged-in user's session token, so BaseApp.usuarioLogado must
 * be set before any call. Each reply is parsed into an ApiRetorno. When verdadeiro is false the
 * method throws an Exception carrying the server's mensagem, so callers get either data or an
 * exception, never an error value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIChamados: APIBase
    {
        public APIChamados( )
        {

        }

        /// <summary>
        /// Builds the list by converting each element of the JSON array in conteudo to a Chamado,
        /// so an empty array yields an empty list rather than null.
        /// </summary>
        public async Task<List<Chamado>> recuperar( )
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/chamadoslistagemdentista?token={0}", BaseApp.usuarioLogado.tokenSessao));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<Chamado>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<Chamado>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        /// <summary>
        /// Follows the same flow as recuperar, mapping each array element to a ChamadoAssunto.
        /// </summary>
        public async Task<List<ChamadoAssunto>> recuperarAssuntos( )
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/chamadosassuntos?token={0}", BaseApp.usuarioLogado.tokenSessao));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<ChamadoAssunto>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<ChamadoAssunto>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<List<ChamadoMensagem>> recuperarMensagens(int id)
        {
            // Messages are fetched for one ticket, chosen by the idChamado query parameter.
            var httpRetorno = await this.httpRequisicao.post(string.Format("/CRMListagemLogMensagem?token={0}&idChamado={1}", BaseApp.usuarioLogado.tokenSessao, id));
            var retorno = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<ChamadoMensagem>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<ChamadoMensagem>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<ApiRetorno> incluir(int assuntoId, int assuntoDetalhadoId, string mensagem)
        {
            // The free text is escaped with Uri.EscapeDataString so characters such as & or = stay
            // inside the mensagem parameter; for example "a&b" is sent as "a%26b". A null message
            // is sent as an empty value.
            var httpRetorno = await this.httpRequisicao.post(string.Format("/chamadosinclusao?token={0}&assuntoid={1}&assuntodetalhadoid={2}&mensagem={3}", BaseApp.usuarioLogado.tokenSessao, assuntoId, assuntoDetalhadoId, Uri.EscapeDataString(mensagem ?? string.Empty)));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // Success also requires the Data result type, so a true reply of any other type is
            // thrown as an error with its mensagem.
            if (retorno.verdadeiro && retorno.retornoTipo == ApiTiposRetorno.Data)
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<ApiRetorno> incluirMensagem(int chamadoId, string protocolo, string mensagem)
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/chamadosmensagem?token={0}&crmId={1}&protocolo={2}&descricao={3}", BaseApp.usuarioLogado.tokenSessao, chamadoId, protocolo, Uri.EscapeDataString(mensagem ?? string.Empty)));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // A reply counts as success only if it is Data and its mensagem matches the fixed
            // confirmation text ignoring case, so any other wording throws even when verdadeiro is
            // true. A true Data reply with a null mensagem ends in a NullReferenceException from
            // ToUpper.
            if (retorno.verdadeiro && retorno.retornoTipo == ApiTiposRetorno.Data && retorno.mensagem.ToUpper() == "Mensagem cadastrada com sucesso.".ToUpper() )
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<ApiRetorno> anexarArquivo(int chamadoId, string arquivoNome, string arquivoConteudo)
        {
            // The file is sent in a JSON body rather than the query string, and arquivoConteudo
            // goes as given, so its encoding is the caller's choice.
            var parametros    = new { token = BaseApp.usuarioLogado.tokenSessao, chamadoId = chamadoId, arquivoNome = arquivoNome, arquivoConteudo = arquivoConteudo };
            var httpRetorno   = await this.httpRequisicao.post("/chamadosUploadArquivo", "application/json", parametros);
            var retorno       = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }
    }
}
