using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dentista.LORVIREN.Forms;
using IxvoZa.Host;
using IxvoZa.Portal;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvoZa.Tests
{
    /// <summary>
    /// One test's world: the portal stand-in on a free port of 127.0.0.1 with its data file (changed
    /// by the test when it asks), fresh preferences, and the app started as the phone's host starts it.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        public WebApplication portal;
        public Aparelho app;
        public string pasta = Path.Combine(Path.GetTempPath(), "ixvoza-teste-" + Guid.NewGuid().ToString("N"));

        public static async Task<Ambiente> Iniciar(Action<JsonNode> dados = null, bool iniciarApp = true)
        {
            var a = new Ambiente();
            Directory.CreateDirectory(a.pasta);
            var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            dados?.Invoke(json);
            var arquivo = Path.Combine(a.pasta, "dados.json");
            File.WriteAllText(arquivo, json.ToJsonString());

            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port;
            porta.Stop();
            Environment.SetEnvironmentVariable("IXVOZA_PORTAL", url);
            Environment.SetEnvironmentVariable("IXVOZA_PREFERENCIAS", a.pasta);
            Environment.SetEnvironmentVariable("IXVOZA_FOTO", null);
            Environment.SetEnvironmentVariable("IXVOZA_ARQUIVO", null);
            a.portal = Servidor.Criar(url, arquivo);
            await a.portal.StartAsync();
            if (iniciarApp)
                await a.Abrir();
            return a;
        }

        /// <summary>Starts the app (again), keeping the preferences, as a phone does.</summary>
        public async Task<Aparelho> Abrir()
        {
            app?.Dispose();
            return app = await Aparelho.Iniciar(() => new App());
        }

        /// <summary>Logs in on the login page with a CPF (or CNPJ) and password.</summary>
        public void Entrar(string login, string senha)
        {
            if (login.Length > 11)
                app.Tocar("CNPJ");
            app.Preencher(login.Length > 11 ? "CNPJ" : "CPF", login);
            app.Preencher("Senha", senha);
            app.Tocar("Autenticar");
        }

        /// <summary>Starts the app and logs the clinic clinica.centro in.</summary>
        public static async Task<Ambiente> Clinica(Action<JsonNode> dados = null)
        {
            var a = await Iniciar(dados);
            a.Entrar("52998224725", "Centro@2024");
            return a;
        }

        /// <summary>Checks the pending alert's text, then answers it.</summary>
        public void Confirmar(string alerta, string botao = "OK")
        {
            Assert.Equal(alerta, app.Alerta);
            app.Responder(botao);
        }

        /// <summary>What the app (Browser and Launcher stand-ins) and the portal write to the console while acao runs.</summary>
        public static string Console(Action acao)
        {
            var antes = System.Console.Out;
            var saida = new StringWriter();
            System.Console.SetOut(saida);
            try { acao(); } finally { System.Console.SetOut(antes); }
            return saida.ToString();
        }

        /// <summary>A photo file for the camera and gallery stand-ins.</summary>
        public string Foto(string nome = "foto.jpg")
        {
            var caminho = Path.Combine(pasta, nome);
            File.WriteAllBytes(caminho, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 });
            Environment.SetEnvironmentVariable("IXVOZA_FOTO", caminho);
            return caminho;
        }

        public void Dispose()
        {
            app?.Dispose();
            portal.StopAsync().GetAwaiter().GetResult();
            portal.DisposeAsync().AsTask().GetAwaiter().GetResult();
            try { Directory.Delete(pasta, true); } catch (IOException) { }
        }
    }
}
