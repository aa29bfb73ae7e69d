/*
 * Sends GET and POST requests to a fixed base address through one shared HttpClient and returns
 * the response body as text. Every public method funnels into enviar, which builds the URL, checks
 * the status and turns any failure into an HttpException, so callers need to catch only that one
 * type.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxvoZa.Core.Http
{
    public class HttpRequisicao
    {
        /// <summary>
        /// Static, so all instances share one client and its connections; a request that runs past
        /// 15 seconds is cancelled and reported as an HttpException.
        /// </summary>
        static readonly HttpClient cliente = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        readonly string baseUrl;

        public HttpRequisicao(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public Task<HttpRetorno> post(string caminho) => enviar(HttpMethod.Post, caminho, null);

        /// <summary>
        /// The body is serialized to JSON with Json.NET and sent as UTF-8 under the caller's
        /// content type.
        /// </summary>
        public Task<HttpRetorno> post(string caminho, string contentType, object corpo) =>
            enviar(HttpMethod.Post, caminho, new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, contentType));

        public Task<HttpRetorno> get(string caminho) => enviar(HttpMethod.Get, caminho, null);

        // Synchronous, called on the UI thread: the request runs on the pool so no context is captured.
        public HttpRetorno postV2(string caminho, string contentType, object corpo) =>
            Task.Run(() => post(caminho, contentType, corpo)).GetAwaiter().GetResult();

        async Task<HttpRetorno> enviar(HttpMethod metodo, string caminho, HttpContent corpo)
        {
            // A null baseUrl concatenates as an empty string, which leaves the path alone as the
            // URL.
            string url = baseUrl + caminho;
            try
            {
                using (var requisicao = new HttpRequestMessage(metodo, url) { Content = corpo })
                using (var resposta = await cliente.SendAsync(requisicao).ConfigureAwait(false))
                {
                    // The body is read before the status is checked; an error status such as 404
                    // throws with its code and reason, and the body is not returned.
                    string conteudo = await resposta.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resposta.IsSuccessStatusCode)
                        throw new HttpException($"{metodo} {url} falhou: HTTP {(int)resposta.StatusCode} {resposta.ReasonPhrase}");
                    return new HttpRetorno { conteudo = conteudo };
                }
            }
            catch (HttpException)
            {
                // Rethrown untouched so the general catch below does not wrap an HttpException
                // inside another.
                throw;
            }
            catch (Exception ex)
            {
                throw new HttpException($"{metodo} {url} falhou: {ex.Message}", ex);
            }
        }
    }

    public class HttpRetorno
    {
        public string conteudo { get; set; }
    }

    public class HttpException : Exception
    {
        public HttpException(string mensagem, Exception interna = null) : base(mensagem, interna) { }
    }
}
