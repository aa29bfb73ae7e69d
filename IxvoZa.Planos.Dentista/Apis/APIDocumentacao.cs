/*
 * Manages documentation and GTO files for the logged-in user: listing documents, dependents and
 * attached files, uploading and deleting attachments, validating a GTO and downloading GTO files.
 * Most methods post through the inherited httpRequisicao with the session token from
 * BaseApp.usuarioLogado and convert the ApiRetorno reply, throwing the server's mensagem when
 * verdadeiro is false. Uploads send a JSON body, while lookups put their arguments in the query
 * string. baixarGTO works differently: it issues its own HttpWebRequest to the web application
 * with BaseApp.tokenGTO and returns raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxvoZa.Core;
using IxvoZa.Core.Models;

namespace IxvoZa.Planos.Dentista.Apis
{
    public class APIDocumentacao: APIBase
    {
        public APIDocumentacao( )
        {

        }

        /// <summary>
        /// The gto argument picks the endpoint. The value "D" lists documentation for a dependent
        /// and passes dependenteId, while any other value is sent as tipoCadastro to the
        /// cadastral-document search. A null dependenteId interpolates as an empty string, so gto
        /// "D" with no id sends "dependenteId=" with no value.
        /// </summary>
        public async Task<List<Documentacao>> recuperar(string gto, int? dependenteId = null)
        {
            string caminho = "";

            if (gto == "D")
                caminho = $"/documentacao?token={BaseApp.usuarioLogado.tokenSessao}&dependenteId={dependenteId}";
            else
                caminho = $"/buscarCadastrosDocCadastral?token={BaseApp.usuarioLogado.tokenSessao}&tipoCadastro={gto}";

            var httpRetorno = await this.httpRequisicao.post(caminho);
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // The content from either endpoint is read as a JSON array and mapped element by
            // element to Documentacao.
            if (retorno.verdadeiro)
            {
                var lista = new List<Documentacao>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<Documentacao>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<List<Dependente>> recuperarDependentes(string tipo, string valor)
        {
            // Dependents are searched by a tipo and valor pair, and carteiraCancelada=T is
            // appended to every call.
            var httpRetorno = await this.httpRequisicao.post(string.Format("/dependente?token={0}&tipo={1}&valor={2}&carteiraCancelada=T", BaseApp.usuarioLogado.tokenSessao, tipo, valor));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<Dependente>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<Dependente>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<List<DocumentacaoArquivo>> recuperarArquivos(int sequencial)
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/documentacaoArquivo?token={0}&sequencial={1}", BaseApp.usuarioLogado.tokenSessao, sequencial));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<DocumentacaoArquivo>();

                // The result type decides how the content is read. Data is iterated as an array of
                // files, DataArray is converted as a single file, and any other type returns an
                // empty list.
                if (retorno.retornoTipo == ApiTiposRetorno.Data)
                {
                    foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                        lista.Add(itemRetorno.ToObject<DocumentacaoArquivo>());
                }
                else if (retorno.retornoTipo == ApiTiposRetorno.DataArray)
                {
                    lista.Add(retorno.conteudo.ToObject<DocumentacaoArquivo>());
                }

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<ApiRetorno> anexarArquivo(int sequencial, string arquivoNome, string arquivoExtensao, string arquivoConteudo)
        {
            // The file data and metadata go in a JSON body, tied to the documentation sequencial,
            // and the whole server reply is returned on success.
            var parametros  = new { token = BaseApp.usuarioLogado.tokenSessao, sequencial = sequencial, arquivoNome = arquivoNome, arquivoExtensao = arquivoExtensao, arquivoConteudo = arquivoConteudo };
            var httpRetorno = await this.httpRequisicao.post("/documentacaoUploadArquivo", "application/json", parametros);
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                return retorno;
            else 
                throw new Exception(retorno.mensagem);
        }

        public async Task<List<DocumentacaoArquivo>> recuperarGTOArquivos(string gto)
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/documentacaoGTOArquivo?token={0}&gto={1}", BaseApp.usuarioLogado.tokenSessao, gto));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
            {
                var lista = new List<DocumentacaoArquivo>();

                foreach (var itemRetorno in retorno.conteudo as Newtonsoft.Json.Linq.JArray)
                    lista.Add(itemRetorno.ToObject<DocumentacaoArquivo>());

                return lista;
            }
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<bool> validarGTO(string gto)
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/documentacaoGTODentista?token={0}&gto={1}", BaseApp.usuarioLogado.tokenSessao, gto));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // Success needs the Data type, and the content is then cast to bool. A refused reply
            // throws with its mensagem.
            if (retorno.verdadeiro && retorno.retornoTipo == ApiTiposRetorno.Data)
                return ((bool)(object)retorno.conteudo);
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<string> baixarArquivoGTO(int id)
        {
            var httpRetorno = await this.httpRequisicao.post(string.Format("/documentacaoGTODownloadArquivo?token={0}&id={1}", BaseApp.usuarioLogado.tokenSessao, id));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            // Returns the Data content cast to string, in whatever form the server sends it.
            if (retorno.verdadeiro && retorno.retornoTipo == ApiTiposRetorno.Data)
                return ((string)(object)retorno.conteudo);
            else
                throw new Exception(retorno.mensagem);
        }

        public async Task<ApiRetorno> anexarArquivoGTO(string gto, string arquivoNome, string arquivoExtensao, string arquivoConteudo)
        {
            var parametros  = new { token = BaseApp.usuarioLogado.tokenSessao, gto = gto, arquivoNome = arquivoNome, arquivoExtensao = arquivoExtensao, arquivoConteudo = arquivoConteudo };
            var httpRetorno = await this.httpRequisicao.post("/documentacaoGTOUploadArquivo", "application/json", parametros);
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }

        /// <summary>
        /// Sends the same body as anexarArquivoGTO, but to the /GTOUploadArquivo endpoint.
        /// </summary>
        public async Task<ApiRetorno> anexarGTO(string gto, string arquivoNome, string arquivoExtensao, string arquivoConteudo)
        {
            var parametros  = new { token = BaseApp.usuarioLogado.tokenSessao, gto = gto, arquivoNome = arquivoNome, arquivoExtensao = arquivoExtensao, arquivoConteudo = arquivoConteudo };
            var httpRetorno = await this.httpRequisicao.post("/GTOUploadArquivo", "application/json", parametros);
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }

        /// <summary>
        /// Unlike the other methods, this one does not use ApiRetorno. It requests the GTO page
        /// from the web application address in BaseApp.configuracoes, passing BaseApp.tokenGTO, the
        /// three identifiers and imprimir=1, with HttpWebRequest's default GET.
        /// </summary>
        public async Task<byte[]> baixarGTO(string dependente, string dentista, string gto)
        {
            byte[] imgData = null;
            var webRequest = HttpWebRequest.CreateHttp(new Uri(BaseApp.configuracoes.webApp + "/SYS/Clinico/Consultas/Gera_GTO.aspx?token=" + BaseApp.tokenGTO + "&dependente=" + dependente + "&dentista=" + dentista + "&gto=" + gto + "&imprimir=1"));
            webRequest.ContentType = "application/pdf";
            // GetResponseAsync throws a WebException for error statuses, so only a successful
            // response reaches the copy. The whole body is buffered in memory and returned as one
            // array.
            using var webResponse = await webRequest.GetResponseAsync();
            using (var ms = new System.IO.MemoryStream())
            {
                using var resposta = webResponse.GetResponseStream();
                await resposta.CopyToAsync(ms);
                imgData = ms.ToArray();
            }
            return imgData;
        }

        public async Task<ApiRetorno> excluirArquivo(int id)
        {
            // Deletes one attachment by id, returning the reply on success and throwing on
            // refusal.
            var httpRetorno = await this.httpRequisicao.post(string.Format("/documentacaoExclusaoArquivo?token={0}&id={1}", BaseApp.usuarioLogado.tokenSessao, id));
            var retorno     = JsonConvert.DeserializeObject<ApiRetorno>(httpRetorno.conteudo);

            if (retorno.verdadeiro)
                return retorno;
            else
                throw new Exception(retorno.mensagem);
        }
    }
}
