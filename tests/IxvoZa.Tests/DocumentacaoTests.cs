/*
 * Drives the dentist app's documentation screens end to end: procedure searches by GTO, CPF, card
 * and name, GTO download and upload, a procedure's file list with add, open and delete, the
 * library GTO page, and the parsing of the file-list reply. Each test starts from a logged-in
 * clinic, optionally editing the seed data through a JsonNode callback. It then taps, fills and
 * answers alerts in the order a user would. The helpers read labels and toolbar items inside
 * Executar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using IxvoZa.Host;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;
using Xunit;

namespace IxvoZa.Tests
{
    public class DocumentacaoTests
    {
        /// <summary>
        /// The folder is created if absent, because downloads are asserted to land here as
        /// &lt;name&gt;.pdf or &lt;name&gt;.png.
        /// </summary>
        static readonly string documentos = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

        // Logs the clinic in and opens DOCUMENTAÇÃO from the side menu.
        static async Task<Ambiente> Documentacao(Action<JsonNode> dados = null)
        {
            var a = await Ambiente.Clinica(dados);
            a.app.Tocar("DOCUMENTAÇÃO");
            return a;
        }

        static void Buscar(Aparelho app, string tipo, string valor)
        {
            // Picks the search type, fills the first Entry on the page, then taps BUSCAR. Any
            // alert or picker that follows is left for the caller to answer.
            app.Escolher("Buscar por:", tipo);
            app.Preencher(app.Elementos().OfType<Entry>().First(), valor);
            app.Tocar("BUSCAR");
        }

        static List<string> Rotulos(Aparelho app)
        {
            var l = app.Elementos();
            // The elements are gathered first and their Text is read inside Executar, as every
            // view property read in these tests is.
            return app.Executar(() => l.OfType<Label>().Select(x => x.Text).ToList());
        }

        /// <summary>
        /// Procedure rows are the labels that start with '#' followed by their sequence number,
        /// e.g. #3001.
        /// </summary>
        static string[] Procedimentos(Aparelho app) => Rotulos(app).Where(t => t.StartsWith("#")).ToArray();

        static string[] Barra(Aparelho app) => app.Executar(() => app.Pagina.ToolbarItems.Select(t => t.Text).ToArray());

        // The context action of the file row named nome.
        static void Excluir(Aparelho app, string nome)
        {
            var l = app.Elementos();
            // Finds the row whose text is nome in the flattened element list and taps the first
            // MenuItem after it. If nome is absent, FindIndex gives -1, Skip(-1) skips nothing,
            // and the page's first MenuItem is taken.
            app.Tocar(l.Skip(app.Executar(() => l.FindIndex(e => Aparelho.Texto(e) == nome))).OfType<Xamarin.Forms.MenuItem>().First());
        }

        [Fact]
        public async Task ProcedimentosPorGtoCpfCarteiraENome()
        {
            // Two patients of one family share a name.
            using var a = await Documentacao(d => d["beneficiarios"][1]["nome"] = "MARIA APARECIDA SOUZA");
            var app = a.app;
            Assert.IsType<global::Dentista.LORVIREN.Pages.PagDocumentacaoProcedimentos>(app.Pagina);
            // A search with no filter filled in is refused with an error alert.
            app.Tocar("BUSCAR");
            Assert.Equal("Erro\nFiltro inválido.", app.Alerta);
            app.Responder("OK");

            Buscar(app, "GTO", "100234");
            Assert.Equal(new[] { "#3001", "#3002" }, Procedimentos(app));
            // The seed edit renamed the second beneficiary, so that name shows as USUÁRIO on GTO
            // 100234's results.
            Assert.Contains("USUÁRIO: MARIA APARECIDA SOUZA", Rotulos(app));
            Buscar(app, "CPF DEPENDENTE", "567.891.234-82");
            Assert.Equal(new[] { "#3003" }, Procedimentos(app));
            Buscar(app, "CARTEIRA", "0050020001");
            Assert.Equal(new[] { "#3004", "#3005" }, Procedimentos(app));

            // The holder's CPF finds the family; a name asks even when one patient matches.
            Buscar(app, "CPF ASSOCIADO", "123.456.780-62");
            // Each match is listed as id - name, followed by Cancelar. Patients with equal names
            // stay apart by their id.
            Assert.Equal("Selecione", app.Alerta);
            Assert.Equal(new[] { "7001 - MARIA APARECIDA SOUZA", "7002 - MARIA APARECIDA SOUZA", "7003 - LUCAS SOUZA", "Cancelar" }, app.Botoes);
            app.Responder("7002 - MARIA APARECIDA SOUZA");
            Assert.Equal(new[] { "#3003" }, Procedimentos(app));
            // The lowercase fragment still matches the uppercase names.
            Buscar(app, "NOME", "juliana");
            Assert.Equal(new[] { "7005 - JULIANA PEREIRA", "Cancelar" }, app.Botoes);
            app.Responder("7005 - JULIANA PEREIRA");
            Assert.Equal(new[] { "#3006", "#3007" }, Procedimentos(app));
        }

        [Fact]
        public async Task GtoDownloadEUpload()
        {
            using var a = await Documentacao();
            var app = a.app;
            Buscar(app, "GTO", "100240");
            // The toolbar is rebuilt on each search. GTO 100240 offers only Upload, while 100234
            // also offers Download.
            Assert.Equal(new[] { "Upload" }, Barra(app));
            Buscar(app, "GTO", "100234");
            Assert.Equal(new[] { "Download", "Upload" }, Barra(app));

            var pdf = Path.Combine(documentos, "100234.pdf");
            // The file is deleted first so the read below sees only what this Download writes. The
            // launch shows up as a [Launcher] line in the captured console output.
            File.Delete(pdf);
            Assert.Contains("[Launcher] " + pdf, Ambiente.Console(() => app.Tocar("Download")));
            // Read as Latin-1 so each PDF byte maps onto exactly one character.
            Assert.Contains("GTO 100234", File.ReadAllText(pdf, Encoding.Latin1));
            File.Delete(pdf);

            // Foto stages guia.jpg as the picture that the Camera choice then uploads.
            a.Foto("guia.jpg");
            app.Tocar("Upload");
            Assert.Equal("Selecionar a imagem a partir de:", app.Alerta);
            app.Responder("📷 Camera");
            Assert.Equal("Sucesso\nGTO enviada com sucesso.", app.Alerta);
            var enviado = (await new APIDocumentacao().recuperarGTOArquivos("100234")).Last();
            // The stored file gets a 4_ prefix on its name and keeps its extension as a separate
            // field.
            Assert.Equal(("4_guia", ".jpg"), (enviado.nome, enviado.extensao));
        }

        [Fact]
        public async Task ArquivosDoProcedimento()
        {
            using var a = await Documentacao();
            var app = a.app;
            Buscar(app, "GTO", "100234");
            app.Tocar("#3001");
            Assert.IsType<global::Dentista.LORVIREN.Pages.PagDocumentacaoArquivos>(app.Pagina);
            // Procedure 3001 starts with one seeded file.
            Assert.Equal(new[] { "1_raio_x.png" }, Rotulos(app));

            var foto = a.Foto("dente.jpg");
            app.Tocar("Adicionar");
            Assert.Equal("Sucesso\nArquivo enviado com sucesso.", app.Alerta);
            app.Responder("OK");
            Assert.Equal(new[] { "1_raio_x.png", "4_dente.jpg" }, Rotulos(app));

            // Opening a file logs a [Browser] line with its portal URL, and fetching that URL must
            // return exactly the bytes that were uploaded.
            var url = Environment.GetEnvironmentVariable("IXVOZA_PORTAL") + "/SYS/Clinico/FotosDigitalizadas/4_dente.jpg";
            Assert.Contains("[Browser] " + url, Ambiente.Console(() => app.Tocar("4_dente.jpg")));
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(foto), await http.GetByteArrayAsync(url));

            Excluir(app, "4_dente.jpg");
            Assert.Equal("Deseja realmente excluir o arquivo 4_dente.jpg?", app.Alerta);
            app.Responder("Sim");
            Assert.Equal("Arquivo excluído com sucesso.", app.Alerta);
            app.Responder("OK");
            Assert.Equal(new[] { "1_raio_x.png" }, Rotulos(app));
        }

        [Fact]
        public async Task PaginasDeGtoDaBiblioteca()
        {
            using var a = await Ambiente.Clinica();
            var app = a.app;
            app.Menu();
            // PagDocumentacao is pushed directly instead of being reached through the menu.
            // Esperar is called before the first tap on it.
            app.Executar(() => app.Pagina.Navigation.PushAsync(new PagDocumentacao()));
            app.Esperar();
            app.Tocar("GTO");
            Assert.IsType<PagDocumentacaoGTOs>(app.Pagina);

            app.Tocar("BUSCAR");
            // An empty GTO is refused as invalid, and another clinic's GTO as not found.
            Assert.Equal("Erro\nGTO inválido.", app.Alerta);
            app.Responder("OK");
            app.Preencher("DIGITE A GTO", "200010");    // another clinic's GTO
            app.Tocar("BUSCAR");
            Assert.Equal("Erro\nGTO não encontrada.", app.Alerta);
            app.Responder("OK");
            app.Preencher("DIGITE A GTO", "100234");
            app.Tocar("BUSCAR");
            Assert.Equal(new[] { "3_gto_100234" }, Rotulos(app));
            // Once a GTO is found, tapping BUSCAR throws until FECHAR clears it.
            Assert.Throws<InvalidOperationException>(() => app.Tocar("BUSCAR"));

            a.Foto("anexo.jpg");
            app.Tocar("UPLOAD");
            // This page's source sheet uses plain labels, without the emoji seen on the procedure
            // pages.
            Assert.Equal(new[] { "Camera", "Biblioteca", "Cancelar" }, app.Botoes);
            app.Responder("Camera");
            Assert.Equal("Sucesso\nArquivo enviado com sucesso.", app.Alerta);
            app.Responder("OK");
            Assert.Equal(new[] { "3_gto_100234", "4_anexo" }, Rotulos(app));

            var arquivo = Path.Combine(documentos, "3_gto_100234.png");
            Assert.Contains("[Launcher] " + arquivo, Ambiente.Console(() => app.Tocar("3_gto_100234")));
            // The downloaded file must begin with the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(arquivo).Take(4));
            File.Delete(arquivo);

            app.Tocar("FECHAR");
            Assert.Empty(Rotulos(app));
            // After FECHAR, UPLOAD is no longer on the page, so looking it up throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => app.Tocar("UPLOAD"));
            app.Tocar("BUSCAR");    // enabled again
        }

        [Fact]
        public async Task BuscasSemResultadoDizemGtoNaoEncontrada()
        {
            using var a = await Documentacao();
            var app = a.app;
            // Every empty outcome shows the same alert, which must be dismissed, and leaves no
            // procedure rows.
            void Vazia()
            {
                Assert.Equal("GTO não encontrada.", app.Alerta);
                app.Responder("OK");
                Assert.Empty(Procedimentos(app));
            }
            Buscar(app, "GTO", "200010");               // another clinic's GTO
            Vazia();
            Buscar(app, "CARTEIRA", "0050010003");      // a patient with no procedures
            Vazia();
            Buscar(app, "CPF DEPENDENTE", "000.000.000-00");    // nobody: no sheet
            Vazia();
            Buscar(app, "NOME", "souza");
            // Cancelling the patient choice also counts as an empty search.
            app.Responder("Cancelar");
            Vazia();
            // With no result, the toolbar offers neither Download nor Upload.
            Assert.Empty(Barra(app));
        }

        [Fact]
        public async Task RecuperarArquivosLeArrayEmDataEObjetoEmDataArray()
        {
            using var a = await Ambiente.Clinica();
            // Runs a private listener on a free port and points a fresh APIDocumentacao at it, so
            // each call's raw reply text can be chosen.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            var endereco = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}/";
            porta.Stop();
            using var ouvinte = new HttpListener { Prefixes = { endereco } };
            ouvinte.Start();
            var api = new APIDocumentacao { httpRequisicao = new HttpRequisicao(endereco.TrimEnd('/')) };

            async Task<List<DocumentacaoArquivo>> Ler(string resposta)
            {
                // The request starts before the listener accepts and is awaited only after the
                // reply is written. Awaiting it first would wait forever for an answer that is
                // never sent.
                var lido = api.recuperarArquivos(3001);
                var ctx = await ouvinte.GetContextAsync();
                // The request carries the session token and the sequence number as query
                // parameters.
                Assert.Equal($"/documentacaoArquivo?token={BaseApp.usuarioLogado.tokenSessao}&sequencial=3001", ctx.Request.RawUrl);
                var bytes = Encoding.UTF8.GetBytes(resposta);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return await lido;
            }

            // conteudo may be an array, or a single object when retornoTipo is DataArray. Both
            // come back as a list. A reply with verdadeiro false throws an Exception carrying
            // mensagem.
            var dados = await Ler("{\"verdadeiro\":true,\"retornoTipo\":\"Data\",\"conteudo\":[{\"id\":1,\"nome\":\"a.png\"},{\"id\":2,\"nome\":\"b.jpg\"}]}");
            Assert.Equal(new[] { "a.png", "b.jpg" }, dados.Select(x => x.nome));
            var objeto = Assert.Single(await Ler("{\"verdadeiro\":true,\"retornoTipo\":\"DataArray\",\"conteudo\":{\"id\":7,\"nome\":\"c.png\"}}"));
            Assert.Equal((7, "c.png"), (objeto.id, objeto.nome));
            Assert.Equal("Sem acesso.", (await Assert.ThrowsAsync<Exception>(() => Ler("{\"verdadeiro\":false,\"mensagem\":\"Sem acesso.\"}"))).Message);
        }

        [Fact]
        public async Task ExcluirArquivoSemIdRecusadoOuJaExcluido()
        {
            // Adds a file with id 0 to procedure 3001, so a delete can be tried on a row without
            // an id.
            using var a = await Documentacao(d => d["arquivos"].AsArray().Add(JsonNode.Parse(
                "{\"id\":0,\"sequencial\":3001,\"nome\":\"0_sem_id.png\",\"extensao\":\".png\",\"conteudo\":\"iVBORw0K\"}")));
            var app = a.app;
            Buscar(app, "GTO", "100234");
            app.Tocar("#3001");
            Assert.Equal(new[] { "1_raio_x.png", "0_sem_id.png" }, Rotulos(app));

            Excluir(app, "0_sem_id.png");
            // The id-0 row is refused with an error, and no confirmation is asked first.
            Assert.Equal("Erro\nArquivo inválido", app.Alerta);
            app.Responder("OK");
            Excluir(app, "1_raio_x.png");
            app.Responder("Não");
            Assert.Null(app.Alerta);
            Assert.Equal(new[] { "1_raio_x.png", "0_sem_id.png" }, Rotulos(app));

            // Deleted elsewhere while the row is still on screen.
            await new APIDocumentacao().excluirArquivo(1);
            Excluir(app, "1_raio_x.png");
            app.Responder("Sim");
            // The stale row's delete still reaches the portal, which reports not found instead of
            // success.
            Assert.Equal("Erro\nArquivo não encontrado.", app.Alerta);
        }
    }
}
