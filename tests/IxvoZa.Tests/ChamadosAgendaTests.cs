/*
 * Drives the dentist plan app through whole flows on the chamados, caixa de entrada, utilitários,
 * agenda, elegibilidade and facial biometry pages, then checks the page type, texts and alerts
 * that result. Each test opens its own environment with Ambiente.Clinica, which using var disposes
 * when the test ends. Each test then taps visible texts, fills fields, picks options and answers
 * alerts through a.app, and reads the screen back with Tela. Portal stands for a change made
 * outside the app during a test. It is posted with the session token the app itself holds, so the
 * app's next call sees the change.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using IxvoZa.Host;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;
using Xunit;

namespace IxvoZa.Tests
{
    public class ChamadosAgendaTests
    {
        // The texts of the page shown, one a line.
        static string Tela(Ambiente a) => a.app.Executar(() => string.Join("\n", a.app.Elementos().Select(Aparelho.Texto)));

        // Eligibility search: type and value, then BUSCAR.
        static void Buscar(Ambiente a, string tipo, string valor)
        {
            // With a null tipo the type picker is left untouched, so the search keeps whatever
            // type was chosen before.
            if (tipo != null) a.app.Escolher("Escolha um tipo", tipo);
            // The value always goes into the first Entry of the page.
            a.app.Preencher(a.app.Elementos().OfType<Entry>().First(), valor);
            a.app.Tocar("BUSCAR");
        }

        // What another device (or the server itself) does meanwhile, with the session of the app.
        static Task Portal(string rota, object corpo = null) => new HttpClient().PostAsync(
            Environment.GetEnvironmentVariable("IXVOZA_PORTAL") + "/mobile/Dentista.svc" + rota + "?token=" + BaseApp.usuarioLogado.tokenSessao,
            new StringContent(corpo == null ? "" : System.Text.Json.JsonSerializer.Serialize(corpo), Encoding.UTF8, "application/json"));

        [Fact]
        public async Task ChamadosListaFiltraAbreAnexaEResponde()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("CHAMADOS");
            Assert.IsType<PagChamados>(a.app.Pagina);
            // The list first shows #2024000102 but not #2024000103, and choosing EM ANDAMENTO in
            // the filter hides #2024000102 as well.
            Assert.Contains("#2024000102", Tela(a));
            Assert.DoesNotContain("#2024000103", Tela(a));
            a.app.Tocar("Filtro");
            Assert.Equal(new[] { "Todos", "FECHADO", "EM ANDAMENTO", "Cancelar" }, a.app.Botoes);
            a.app.Responder("EM ANDAMENTO");
            Assert.DoesNotContain("#2024000102", Tela(a));

            a.app.Tocar("#2024000101");
            Assert.Equal("#2024000101", a.app.Pagina.Title);
            Assert.Contains("O pagamento do lote 480 ainda não foi creditado.", Tela(a));
            // a.Foto() comes before Adicionar, and the attachment later shows on the chamado as
            // foto.jpg.
            a.Foto();
            a.app.Tocar("Anexos");
            a.app.Tocar("Adicionar");
            a.Confirmar("Sucesso\nArquivo anexado com sucesso.");
            // Voltar leaves Anexos so that Interação can be tapped on the chamado page.
            a.app.Voltar();
            a.app.Tocar("Interação");
            // The message mixes &, #, +, $ and parentheses, and the last assertion requires it to
            // appear unchanged in the conversation.
            a.app.Preencher("Escreva uma mensagem", "Segue nota 55 & recibo #2 (R$ 1+1)");
            a.app.Tocar("Enviar");
            a.Confirmar("Sucesso\nMensagem cadastrada com sucesso.");
            Assert.IsType<PagChamado>(a.app.Pagina);
            Assert.Contains("Arquivo anexado: foto.jpg", Tela(a));
            Assert.Contains("Segue nota 55 & recibo #2 (R$ 1+1)", Tela(a));
        }

        [Fact]
        public async Task NovoChamadoApareceNaListaEOFiltroSeMantem()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("CHAMADOS");
            a.app.Tocar("Filtro");
            // FECHADO is chosen before creating the chamado, so the list after saving shows
            // whether the filter was kept.
            a.app.Responder("FECHADO");
            a.app.Tocar("Novo");
            a.app.Escolher("Selecione o assunto", "SISTEMA");
            a.app.Escolher("Selecione o assunto detalhado", "ACESSO AO APLICATIVO");
            a.app.Preencher("Escreva uma mensagem", "Não consigo entrar & o app fecha (erro #3+1).");
            a.app.Tocar("Enviar");
            // Only the prefix is checked because the new chamado's number is not fixed.
            Assert.StartsWith("Sucesso\nChamado ", a.app.Alerta);
            a.app.Responder("OK");
            Assert.IsType<PagChamados>(a.app.Pagina);
            Assert.DoesNotContain("SISTEMA - ACESSO AO APLICATIVO", Tela(a));
            a.app.Tocar("Filtro");
            a.app.Responder("Todos");
            Assert.Contains("SISTEMA - ACESSO AO APLICATIVO", Tela(a));
            a.app.Tocar("SISTEMA - ACESSO AO APLICATIVO");
            Assert.Contains("Não consigo entrar & o app fecha (erro #3+1).", Tela(a));
        }

        [Fact]
        public async Task CaixaDeEntradaAbre()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("CAIXA DE ENTRADA");
            Assert.IsType<PagCaixaEntrada>(a.app.Pagina);
            // The test passes only if a.app.Erros is empty after the page opens.
            Assert.Empty(a.app.Erros);
        }

        [Fact]
        public async Task UtilitariosListaEAbreOArquivo()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("UTILITÁRIOS");
            a.app.Tocar("Download de arquivos");
            Assert.Contains("Logotipo da rede", Tela(a));
            // Ambiente.Console captures the output of the tap, and the Browser stub prints each
            // opened Uri after [Browser]. The check therefore proves that the portal's
            // /arquivos/utilitarios/1 was opened.
            var saida = Ambiente.Console(() => a.app.Tocar("Tabela de procedimentos"));
            Assert.Contains($"[Browser] {Environment.GetEnvironmentVariable("IXVOZA_PORTAL")}/arquivos/utilitarios/1", saida);
        }

        [Fact]
        public async Task AgendaDaClinicaNoDiaEscolhido()
        {
            using var a = await Ambiente.Clinica();
            a.app.Menu();
            // The agenda filters page is pushed by hand inside a.app.Executar after opening the
            // menu, and a.app.Esperar() runs before its pickers are used.
            a.app.Executar(() => { _ = a.app.Pagina.Navigation.PushAsync(new PagAgendaFiltros()); });
            a.app.Esperar();
            a.app.Escolher("Selecione a clínica", "CLÍNICA ODONTO CENTRO");
            // Tomorrow in dd/MM/yyyy is both typed into the first DatePicker and expected as the
            // title of the results page.
            var amanha = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");
            a.app.Preencher(a.app.Elementos().OfType<DatePicker>().First(), amanha);
            a.app.Tocar("PESQUISAR");
            Assert.Equal(amanha, a.app.Pagina.Title);
            // The first screen line is skipped, and the rest must be exactly one appointment:
            // time, specialty, status and patient.
            Assert.Equal("10:00\nPERIODONTIA\nAGENDADO\nJULIANA PEREIRA", string.Join("\n", Tela(a).Split('\n').Skip(1)));
        }

        [Fact]
        public async Task ElegibilidadePorCpfOuCarteira()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("ELEGIBILIDADE");
            Buscar(a, "CPF DEPENDENTE", "789.123.456-64");
            Assert.Contains("JULIANA PEREIRA\nCÔNJUGE\nODONTO BÁSICO\nBIOMETRIA NÃO CADASTRADA", Tela(a));
            // CPF DEPENDENTE and CARTEIRA each give one row directly, while CPF ASSOCIADO first
            // offers a choice, answered here with 7003 - LUCAS SOUZA.
            Buscar(a, "CARTEIRA", "0050020001");
            Assert.Contains("CARLOS EDUARDO PEREIRA\nTITULAR\nODONTO BÁSICO\nBIOMETRIA CADASTRADA", Tela(a));
            Buscar(a, "CPF ASSOCIADO", "123.456.780-62");
            a.app.Responder("7003 - LUCAS SOUZA");
            Assert.Contains("Cód - 7003\nLUCAS SOUZA\nFILHO", Tela(a));
            // An empty value with the type left as before ends in the "Filtro inválido." alert.
            Buscar(a, null, "");
            a.Confirmar("Atenção\nFiltro inválido.");
        }

        [Fact]
        public async Task BiometriaFacialRegistraAFoto()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("ELEGIBILIDADE");
            Buscar(a, "CPF DEPENDENTE", "789.123.456-64");
            a.Foto();
            a.app.Tocar("JULIANA PEREIRA");
            Assert.IsType<PagConsultaBiometriaFacial>(a.app.Pagina);
            a.app.Tocar("Validar");
            a.Confirmar("Sucesso!\nBiometria facial cadastrada com sucesso.");
            Assert.IsType<PagElegibilidade>(a.app.Pagina);
            // After validation, JULIANA's row reads BIOMETRIA CADASTRADA, and tapping her again
            // refuses a second registration.
            Assert.Contains("BIOMETRIA CADASTRADA", Tela(a).Split('\n'));
            a.app.Tocar("JULIANA PEREIRA");
            a.Confirmar("Atenção\nRegistro biométrico já realizado!");
        }

        // Among several, the one chosen is searched by its id, or by its CPF when it has none (PEDRO and JULIANA here),
        // also when two share a name (the second PEDRO is 7003); a cancel or no match empties the list.
        [Fact]
        public async Task EscolhaEntreVariosBeneficiarios()
        {
            using var a = await Ambiente.Clinica(d => { d["beneficiarios"][1]["id"] = 0; d["beneficiarios"][4]["id"] = 0; d["beneficiarios"][2]["nome"] = "PEDRO HENRIQUE SOUZA"; });
            a.app.Tocar("ELEGIBILIDADE");
            Buscar(a, "CPF ASSOCIADO", "123.456.780-62");
            // Each option is id - name, so the two PEDROs differ only by 0 and 7003.
            Assert.Equal(new[] { "7001 - MARIA APARECIDA SOUZA", "0 - PEDRO HENRIQUE SOUZA", "7003 - PEDRO HENRIQUE SOUZA", "Cancelar" }, a.app.Botoes);
            a.app.Responder("0 - PEDRO HENRIQUE SOUZA");
            Assert.Contains("Cód - 0\nPEDRO HENRIQUE SOUZA\nFILHO", Tela(a));
            Assert.DoesNotContain("MARIA", Tela(a));
            Assert.DoesNotContain("JULIANA", Tela(a));
            // BUSCAR with the same CPF reopens the choice, and picking 7003 replaces the previous
            // row.
            a.app.Tocar("BUSCAR");
            a.app.Responder("7003 - PEDRO HENRIQUE SOUZA");
            Assert.Contains("Cód - 7003\nPEDRO HENRIQUE SOUZA", Tela(a));
            Assert.DoesNotContain("Cód - 0", Tela(a));
            a.app.Tocar("BUSCAR");
            // Cancelar leaves no alert and an empty list, and a CPF with no match does the same.
            a.app.Responder("Cancelar");
            Assert.Null(a.app.Alerta);
            Assert.DoesNotContain("PEDRO", Tela(a));
            Buscar(a, null, "000.000.000-00");
            Assert.Null(a.app.Alerta);
        }

        // Registered when the code is 1 or a PessoaID comes back: the page then closes and the row shows it.
        [Fact]
        public async Task BiometriaSoRegistraComCodigoUmOuPessoa()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("ELEGIBILIDADE");
            Buscar(a, "CPF DEPENDENTE", "789.123.456-64");
            a.app.Tocar("JULIANA PEREIRA");
            a.app.Tocar("Validar");
            // Without a.Foto() before Validar, the page stops at "Face não capturada!".
            a.Confirmar("Atenção\nFace não capturada!");

            // A .jpg holding only text is set as IXVOZA_FOTO, so Capturar takes an image with no
            // face. The server's refusal, with its request id, leaves the biometry page open.
            File.WriteAllText(Path.Combine(a.pasta, "x.jpg"), "sem rosto");
            Environment.SetEnvironmentVariable("IXVOZA_FOTO", Path.Combine(a.pasta, "x.jpg"));
            a.app.Tocar("Capturar");
            a.app.Tocar("Validar");
            Assert.StartsWith("Atenção!\nFace não detectada na imagem enviada. \nRequisição: ", a.app.Alerta);
            a.app.Responder("OK");
            Assert.IsType<PagConsultaBiometriaFacial>(a.app.Pagina);

            // Registered meanwhile elsewhere: code 2 with the person's id.
            await Portal("/consultaBiometriaFacial", new { CodigoDependente = 7005, base64Image = Convert.ToBase64String(File.ReadAllBytes(a.Foto())) });
            // Validar now answers "Registro biométrico já realizado", and the app treats that
            // answer as registered.
            a.app.Tocar("Validar");
            Assert.StartsWith("Atenção!\nRegistro biométrico já realizado. \nRequisição: ", a.app.Alerta);
            a.app.Responder("OK");
            Assert.IsType<PagElegibilidade>(a.app.Pagina);
            Assert.Contains("BIOMETRIA CADASTRADA", Tela(a).Split('\n'));
        }

        [Fact]
        public async Task BiometriaRecusadaPeloServidorMostraAMensagem()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("ELEGIBILIDADE");
            Buscar(a, "CPF DEPENDENTE", "789.123.456-64");
            a.Foto();
            a.app.Tocar("JULIANA PEREIRA");
            // After /desconectar with the app's token, Validar is refused with "Usuário não
            // reconhecido.".
            await Portal("/desconectar");
            a.app.Tocar("Validar");
            a.Confirmar("Erro\nUsuário não reconhecido.");
        }

        [Fact]
        public async Task RespostaDeChamadoRecusadaPeloServidorFalha()
        {
            using var a = await Ambiente.Clinica();
            a.app.Tocar("CHAMADOS");
            a.app.Tocar("#2024000102");
            a.app.Tocar("Interação");
            a.app.Preencher("Escreva uma mensagem", "Ainda aguardo.");
            await Portal("/desconectar");
            a.app.Tocar("Enviar");
            a.Confirmar("Erro\nUsuário não reconhecido.");
            // When the reply is refused, the app stays on PagNovaInteracao.
            Assert.IsType<PagNovaInteracao>(a.app.Pagina);
        }
    }
}
