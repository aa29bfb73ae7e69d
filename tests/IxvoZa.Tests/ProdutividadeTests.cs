/*
 * Walks through the productivity screens: the hub reached from the menu or the home icon,
 * in-progress items over a date range, closed batches, financial batches with their withholdings
 * and total, invoice upload, list ordering, and the entries that settings and the chosen dentist's
 * role reveal. Each test reads the page as a flat list of element texts. In that list a card's
 * value follows its field label, so Apos gathers one field's values in page order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using Aparelho = IxvoZa.Host.Aparelho;

namespace IxvoZa.Tests
{
    public class ProdutividadeTests
    {
        /// <summary>
        /// Read once. Dia renders offsets from it in the dd/MM/yyyy form the pickers show, e.g.
        /// Dia(-1) is yesterday.
        /// </summary>
        static readonly DateTime hoje = DateTime.Today;
        static string Dia(int dias) => hoje.AddDays(dias).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        // The clinic logs in, the app restarts on its kept session (so every route below runs with the
        // rebuilt user's usuario) and the side menu's PRODUTIVIDADE opens the hub.
        static async Task<Ambiente> Hub(Action<JsonNode> dados = null)
        {
            var a = await Ambiente.Clinica(dados);
            await a.Abrir();
            AbrirMenu(a);
            a.app.Tocar("PRODUTIVIDADE");
            Assert.Equal("PagProdutividade", a.app.Pagina.GetType().Name);
            return a;
        }

        static void AbrirMenu(Ambiente a)
        {
            // Lets callers reach the menu whether they are on the home page or already on the
            // menu.
            if (a.app.Pagina.GetType().Name != "PagMenu") a.app.Menu();
        }

        /// <summary>
        /// Non-breaking spaces become plain spaces so values like R$ 120,00 compare against
        /// ordinary strings. Elements without text give null.
        /// </summary>
        static List<string> Textos(Ambiente a) => a.app.Executar(() => a.app.Elementos().Select(e => Aparelho.Texto(e)?.Replace('\u00A0', ' ')).ToList());

        // The value shown after each label with this text (the cards' field names).
        static List<string> Apos(Ambiente a, string rotulo)
        {
            var t = Textos(a);
            // Each index whose text equals rotulo yields the text right after it. A matching label
            // that is the last element would make t[p.i + 1] throw ArgumentOutOfRangeException.
            return t.Select((x, i) => (x, i)).Where(p => p.x == rotulo).Select(p => t[p.i + 1]).ToList();
        }

        static void Pesquisar(Ambiente a, string inicio, string fim)
        {
            a.app.Tocar("Em andamento");
            var datas = a.app.Elementos().OfType<DatePicker>().ToList();
            // Both pickers must start at today before they are set.
            Assert.Equal(new[] { Dia(0), Dia(0) }, a.app.Executar(() => datas.Select(d => d.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)).ToArray()));
            a.app.Preencher(datas[0], inicio);
            a.app.Preencher(datas[1], fim);
            a.app.Tocar("Pesquisar");
        }

        [Fact]
        public async Task MenuProdutividadeAbreOHubPeloMenuEPeloIcone()
        {
            using var a = await Hub();
            Assert.Equal(new[] { "Em andamento", "Fechada", "Financeiro" }, Textos(a));
            a.app.Voltar();
            a.app.Tocar("ic_attach_money_black_24dp");
            Assert.Equal("PagProdutividade", a.app.Pagina.GetType().Name);
            Assert.Null(a.app.Alerta);
        }

        [Fact]
        public async Task EmAndamentoListaOsItensDaClinicaNoPeriodoEAbreOsArquivos()
        {
            using var a = await Hub();
            // The range runs from two days ago to yesterday. The results start with the patient's
            // name, then list each procedure with its value.
            Pesquisar(a, Dia(-2), Dia(-1));
            Assert.Equal("PagProdutividadeEmAndamento", a.app.Pagina.GetType().Name);
            Assert.Equal("JOÃO CARLOS DA SILVA", Textos(a)[0]);
            Assert.Equal(new[] { "RESTAURAÇÃO EM RESINA - 2 FACES", "PROFILAXIA" }, Apos(a, "PROCEDIMENTO"));
            Assert.Equal(new[] { "R$ 120,00", "R$ 45,00" }, Apos(a, "VALOR"));
            // Tapping a procedure opens the same file-list page that the documentation screens
            // use.
            a.app.Tocar("RESTAURAÇÃO EM RESINA - 2 FACES");
            Assert.Equal("PagDocumentacaoArquivos", a.app.Pagina.GetType().Name);
            Assert.Contains("1_raio_x.png", Textos(a));
        }

        [Fact]
        public async Task FechadaListaOsLotesEAbreOsItensDeUm()
        {
            using var a = await Hub();
            a.app.Tocar("Fechada");
            // Closed batches are listed from the highest number down.
            Assert.Equal(new[] { "501", "480" }, Apos(a, "LOTE"));
            Assert.Equal(new[] { "R$ 90,00", "R$ 50,00" }, Apos(a, "VALOR BRUTO"));
            a.app.Tocar("501");
            Assert.Equal("Lote 501", a.app.Pagina.Title);
            Assert.Equal(new[] { "RASPAGEM SUPRAGENGIVAL", "APLICAÇÃO DE FLÚOR" }, Apos(a, "PROCEDIMENTO"));
            // Closed-batch items have no Total line, unlike financial batches.
            Assert.DoesNotContain("Total", Textos(a));
        }

        [Fact]
        public async Task FinanceiroAbreOsItensAsAliquotasEOTotal()
        {
            using var a = await Hub();
            a.app.Tocar("Financeiro");
            Assert.Equal(new[] { "9001", "9002" }, Apos(a, "LOTE FINANCEIRO"));
            a.app.Tocar("9002");
            Assert.Equal("Lote financeiro 9002", a.app.Pagina.Title);
            var t = Textos(a);
            Assert.Equal(new[] { "IRRF", "INSS", "ISS" }, t.Where(x => x == "IRRF" || x == "INSS" || x == "ISS"));
            // Total is the sum of the batch's withheld amounts.
            Assert.Equal("R$ 28,00", Apos(a, "Total").Single());
            Assert.Equal(new[] { "RASPAGEM SUPRAGENGIVAL", "APLICAÇÃO DE FLÚOR" }, Apos(a, "PROCEDIMENTO"));
            Assert.Null(a.app.Alerta);
        }

        [Fact]
        public async Task UploadDaNotaFiscalPorCameraGaleriaOuPdfMostraAMensagemDoServidor()
        {
            using var a = await Hub();
            a.app.Tocar("Fechada");
            a.app.Tocar("501");
            // IXVOZA_ARQUIVO names the file that the document source returns. a.Foto() stages the
            // picture used by the two photo sources.
            var pdf = Path.Combine(a.pasta, "nota.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
            Environment.SetEnvironmentVariable("IXVOZA_ARQUIVO", pdf);
            a.Foto();
            // Each of the three sources must reach the same success message.
            foreach (var origem in new[] { "📷 Camera", "🖼 Galeria de fotos", "📄 Documento" })
            {
                a.app.Tocar("Upload");
                Assert.Equal("Selecionar a imagem ou o PDF a partir de:", a.app.Alerta);
                a.app.Responder(origem);
                Assert.Equal("Sucesso\nNota fiscal enviada com sucesso.", a.app.Alerta);
                a.app.Responder("OK");
            }
            // A file the server refuses: its message shows as the error.
            a.Foto("nota.gif");
            a.app.Tocar("Upload");
            a.app.Responder("📷 Camera");
            Assert.Equal("Erro\nArquivo inválido: envie um PDF ou uma imagem.", a.app.Alerta);
        }

        [Fact]
        public async Task ListasOrdenamDatasComVaziasNoFimELotesDoMaiorParaOMenor()
        {
            // Across a month's turn the dates' text order is not their order; an item without a date comes first from the server.
            int fimDoMes = DateTime.DaysInMonth(hoje.Year, hoje.Month) - hoje.Day;
            // fimDoMes counts the days from today to the month's last day, so dia fimDoMes + 1
            // falls on the 1st of next month. On the 30th of a 31-day month these are 1 and 2 days
            // ahead.
            using var a = await Hub(d =>
            {
                var docs = d["documentacao"].AsArray();
                // Inserted at index 0 with no dia, so this item has no date at all.
                docs.Insert(0, JsonNode.Parse("{\"sequencial\":3101,\"gto\":\"1\",\"nome\":\"SEM DATA\",\"dependenteId\":7001,\"dentistaId\":101,\"filial\":1,\"valor\":1,\"lote\":0}"));
                docs.Add(JsonNode.Parse($"{{\"sequencial\":3102,\"gto\":\"1\",\"nome\":\"FIM DO MES\",\"dependenteId\":7001,\"dentistaId\":101,\"filial\":1,\"dia\":{fimDoMes},\"valor\":1,\"lote\":0}}"));
                docs.Add(JsonNode.Parse($"{{\"sequencial\":3103,\"gto\":\"1\",\"nome\":\"INICIO DO MES\",\"dependenteId\":7001,\"dentistaId\":101,\"filial\":1,\"dia\":{fimDoMes + 1},\"valor\":1,\"lote\":0}}"));
                // Batches 95 and 700 bracket the seeded 480 and 501, so a text sort would put "95"
                // first while a numeric sort puts it last.
                foreach (var l in new[] { 95, 700 })
                    d["lotes"].AsArray().Add(JsonNode.Parse($"{{\"lote\":{l},\"loteFinanceiro\":0,\"filial\":1,\"dentista\":101,\"diaFechamento\":-5}}"));
            });
            Pesquisar(a, Dia(0), Dia(fimDoMes + 1));
            Assert.Equal(new[] { "EXODONTIA SIMPLES", "FIM DO MES", "INICIO DO MES", "SEM DATA" }, Apos(a, "PROCEDIMENTO"));
            // Dates sort by their value, not by their dd/MM text, and the undated item ends the
            // list with an empty DATA.
            Assert.Equal(new[] { Dia(0), Dia(fimDoMes), Dia(fimDoMes + 1), "" }, Apos(a, "DATA"));
            // The two Voltar calls step back from the results page and the range page to the hub.
            a.app.Voltar();
            a.app.Voltar();
            a.app.Tocar("Fechada");
            Assert.Equal(new[] { "700", "501", "480", "95" }, Apos(a, "LOTE"));
        }

        [Fact]
        public async Task TotalDasAliquotasLeVirgulaOuPontoESemAliquotasNaoAparece()
        {
            using var a = await Hub(d =>
            {
                // 9001 loses its withholdings, while 9002 gets amounts written with a decimal
                // comma and with a decimal point.
                d["financeiros"][0]["aliquotas"] = new JsonArray();
                d["financeiros"][1]["aliquotas"] = JsonNode.Parse("[{\"descricao\":\"IRRF\",\"valorRetido\":\"1000,00\"},{\"descricao\":\"ISS\",\"valorRetido\":\"12,50\"},{\"descricao\":\"INSS\",\"valorRetido\":\"0.75\"}]");
            });
            a.app.Tocar("Financeiro");
            a.app.Tocar("9002");
            // 1000,00 + 12,50 + 0,75 = 1013,25, shown with a dot for thousands and a comma for
            // decimals.
            Assert.Equal("R$ 1.013,25", Apos(a, "Total").Single());
            a.app.Voltar();
            a.app.Tocar("9001");
            Assert.Equal(new[] { "CONSULTA INICIAL" }, Apos(a, "PROCEDIMENTO"));
            Assert.DoesNotContain("Total", Textos(a));
            Assert.Null(a.app.Alerta);
        }

        [Fact]
        public async Task FinanceiroEUploadSoQuandoAConfiguracaoPermite()
        {
            using var a = await Hub(d =>
            {
                // With both settings off, the Financeiro entry and the invoice Upload button are
                // hidden.
                d["configuracoes"]["ExibeProdutividadeFinanceiroAppDentista"] = false;
                d["configuracoes"]["UploadNotaFiscalProdutividade"] = false;
            });
            Assert.Equal(new[] { "Em andamento", "Fechada" }, Textos(a));
            a.app.Tocar("Fechada");
            a.app.Tocar("501");
            Assert.Equal(new[] { "RASPAGEM SUPRAGENGIVAL", "APLICAÇÃO DE FLÚOR" }, Apos(a, "PROCEDIMENTO"));
            Assert.DoesNotContain("Upload", Textos(a));
        }

        [Fact]
        public async Task MenuProdutividadeSegueAConfiguracaoENoMenuLateralOCargo32()
        {
            // With this setting off, neither the home menu item nor the home icon shows.
            using (var a = await Ambiente.Clinica(d => d["configuracoes"]["ExibeProdutividadeAppDentista"] = false))
            {
                AbrirMenu(a);
                Assert.DoesNotContain("PRODUTIVIDADE", Textos(a));
                a.app.Menu();
                Assert.DoesNotContain("ic_attach_money_black_24dp", Textos(a));
            }
            // Side-menu mode: the role of the dentist chosen decides, over the setting.
            using (var a = await Ambiente.Clinica(d =>
            {
                d["configuracoes"]["ExibeProdutividadeAppDentista"] = false;
                d["configuracoes"]["ExibeIconesPagInicialAppDentista"] = false;
            }))
            {
                AbrirMenu(a);
                Assert.Contains("PRODUTIVIDADE", Textos(a));
                // Each pair is a dentist to switch to and whether PRODUTIVIDADE must then appear
                // in the side menu. The first choice hides it and the second brings it back.
                foreach (var (dentista, mostra) in new[] { ("104 - BEATRIZ SANTOS", false), ("102 - ANA PAULA MOREIRA", true) })
                {
                    AbrirMenu(a);
                    a.app.Tocar("TROCAR DENTISTA");
                    a.app.Responder(dentista);
                    Assert.Equal("Sucesso\nDentista alterado com sucesso", a.app.Alerta);
                    a.app.Responder("OK");
                    AbrirMenu(a);
                    Assert.Equal(mostra, Textos(a).Contains("PRODUTIVIDADE"));
                }
            }
        }
    }
}
