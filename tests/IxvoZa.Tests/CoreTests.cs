/*
 * Checks two core behaviours: that HttpRequisicao turns both an error status and a failed
 * connection into HttpException, and that the masked-entry behaviour formats a CPF typed one
 * character at a time. PortaLivre, Ouvir and Atender build a one-shot loopback server. Atender is
 * started before the request so the listener is already waiting when it arrives, and awaited
 * afterwards so the exchange finishes before the listener is disposed.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxvoZa.Core.Behaviors;
using IxvoZa.Core.Http;
using Xamarin.Forms;
using Xunit;

namespace IxvoZa.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Binding port 0 lets the OS pick a free port, and the listener is stopped at once so the
        /// caller can take that number.
        /// </summary>
        static int PortaLivre()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int porta = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return porta;
        }

        // Answers one request with the given status and body; returns what was received.
        static async Task<(string url, string tipo, string corpo)> Atender(HttpListener ouvinte, int status, string resposta)
        {
            var ctx = await ouvinte.GetContextAsync();
            string corpo = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var recebido = (ctx.Request.RawUrl, ctx.Request.ContentType, corpo);
            ctx.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(resposta);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
            return recebido;
        }

        static HttpListener Ouvir(out string endereco)
        {
            endereco = $"http://127.0.0.1:{PortaLivre()}";
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(endereco + "/");
            ouvinte.Start();
            return ouvinte;
        }

        [Fact]
        public async Task HttpRequisicao_FalhaLancaHttpException()
        {
            using (var ouvinte = Ouvir(out string endereco))
            {
                var atendido = Atender(ouvinte, 500, "erro");
                await Assert.ThrowsAsync<HttpException>(() => new HttpRequisicao(endereco).post("/filial?token=x"));
                await atendido;
            }
            // Nothing listens on the port that was just freed, so the connection itself fails, and
            // that failure must also surface as HttpException.
            await Assert.ThrowsAsync<HttpException>(() => new HttpRequisicao($"http://127.0.0.1:{PortaLivre()}").get("/x"));
        }

        [Fact]
        public void MascaraPreencheCpfAoDigitar()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new OBROVANMaskedBehavior { Mask = "XXX.XXX.XXX-XX" });

            // The mask drops the 'a', so twelve keystrokes give eleven digits. The later '5'
            // leaves the text unchanged because the mask is already full.
            foreach (char c in "1234a5678901")
                entry.Text += c;
            Assert.Equal("123.456.789-01", entry.Text);

            entry.Text += "5";
            Assert.Equal("123.456.789-01", entry.Text);
        }
    }
}
