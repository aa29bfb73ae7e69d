// Stand-in for the dental plan's server (mobile API, API v2 and web pages), which can't be had here:
// it answers the app's routes from dados.json and keeps sessions and what the app sends in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using IxvoZa.Core.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace IxvoZa.Portal
{
    public class Servidor
    {
        public static void Main() =>
            Criar(Environment.GetEnvironmentVariable("IXVOZA_PORTAL") ?? "http://127.0.0.1:5080", Path.Combine(AppContext.BaseDirectory, "dados.json")).Run();

        // Listens on 127.0.0.1 at the port of url; the data file is read once, here.
        public static WebApplication Criar(string url, string arquivoDados) => new Servidor(arquivoDados).Montar(url);

        class Sessao { public string token; public JsonObject u; public int filial, dentista; }

        class Pedido
        {
            public HttpContext c; public JsonObject corpo; public Sessao s;
            public string Q(string k) => c.Request.Query.TryGetValue(k, out var v) ? v.ToString() : null;
            public string Rv(string k) => c.Request.RouteValues[k]?.ToString();
            public int I(string k) => int.TryParse(Q(k) ?? Rv(k), out var i) ? i : 0;
            public string B(string k) => Txt(corpo?[k]);
            public int BI(string k) => int.TryParse(B(k), out var i) ? i : 0;
        }

        static readonly JsonSerializerOptions json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonNodeOptions nos = new() { PropertyNameCaseInsensitive = true };
        readonly JsonObject dados;
        readonly Dictionary<string, Sessao> sessoes = new();
        readonly object trava = new();
        readonly DateTime hoje = DateTime.Today;
        int requisicoes;

        Servidor(string arquivo)
        {
            dados = JsonNode.Parse(File.ReadAllText(arquivo), nos).AsObject();
            // Passwords are kept as the app's EncriptarInterno of the text, the form /alterarSenha sends.
            foreach (var u in O("usuarios")) u["senha"] = Criptografia.EncriptarInterno(T(u, "senha"));
        }

        WebApplication Montar(string url)
        {
            var b = WebApplication.CreateSlimBuilder();
            b.Logging.SetMinimumLevel(LogLevel.Warning);
            b.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, new Uri(url).Port));
            var app = b.Build();
            var api = app.MapGroup("/mobile/Dentista.svc");
            var v2 = app.MapGroup("/v2/api");

            Rota(api, "/loginMobile", Login, false);
            Rota(api, "/loginMobileFilial", Login, false);
            Rota(api, "/desconectar", p => { sessoes.Remove(p.s.token); return R(null, "Usuário desconectado com sucesso."); });
            Rota(api, "/atualizaLoginClinica", p =>
            {
                var d = Dentista(p.I("idDentista"));
                if (!V(p.s.u, "isClinica") || d == null || !Ids(d, "filiais").Contains(p.s.filial)) return E("Dentista não encontrado nesta clínica.");
                p.s.dentista = p.I("idDentista");
                return R(Usuario(p.s), "Dentista alterado com sucesso.");
            });
            Rota(api, "/atualizaLoginDentista", p => TrocaDentista(p, true));
            Rota(api, "/verificaTrocaFilialDentista", p => TrocaDentista(p, false));
            Rota(api, "/filial", p =>
            {
                var fs = Filiais(p.s.u);
                return fs.Count == 0 ? E("Nenhuma Clínica encontrada.") : R(fs.Select(f => new { id = N(f, "id"), nome = T(f, "nome") }));
            });
            Rota(api, "/Biometria/Verifica/NecessarioCapturaPorFilial", p => Filial(p.I("codigoFilial")) is { } f ? R(V(f, "biometriaFacial")) : E("Clínica não encontrada."));
            Rota(api, "/buscaDentista", p => Dentista(p.s.dentista) is { } d
                ? R(new { cdFuncionario = N(d, "cdFuncionario"), nmEmpregado = T(d, "nmEmpregado"), cdFuncionarioCargo = N(d, "cdCargo") })
                : E("Dentista não encontrado."));
            Rota(api, "/buscaCadastrosDentista", p =>
            {
                int f = p.I("idFilial");
                if (!Ids(p.s.u, "filiais").Contains(f)) return E("Nenhuma Clínica encontrada.");
                return R(O("dentistas").Where(d => Ids(d, "filiais").Contains(f) && Proprio(p.s, d))
                    .Select(d => new { cdFuncionario = N(d, "cdFuncionario"), nmEmpregado = T(d, "nmEmpregado"), cdCargo = N(d, "cdCargo") }));
            });
            Rota(api, "/clinicaslista", p => R(O("filiais").Select(f => new { id = N(f, "id"), nome = T(f, "nome") })), false);
            Rota(api, "/buscaDataHoraServidor", p => R(new { DataHoraAtual = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) }), false);
            Rota(api, "/esqueciMinhaSenha", EsqueciSenha, false);
            Rota(api, "/alterarSenha", AlterarSenha, false);

            Rota(api, "/chamadoslistagemdentista", p => R(Chamados(p.s).OrderByDescending(c => N(c, "id")).Select(Chamado)));
            Rota(api, "/chamadosassuntos", p => R(L("assuntos").DeepClone()));
            Rota(api, "/CRMListagemLogMensagem", p => Chamados(p.s).FirstOrDefault(c => N(c, "id") == p.I("idChamado")) is { } c ? R(c["mensagens"].DeepClone()) : E("Chamado não encontrado."));
            Rota(api, "/chamadosinclusao", NovoChamado);
            Rota(api, "/chamadosmensagem", p =>
            {
                var c = Chamados(p.s).FirstOrDefault(x => N(x, "id") == p.I("crmId"));
                if (c == null || !string.IsNullOrEmpty(p.Q("protocolo")) && p.Q("protocolo") != T(c, "protocolo")) return E("Chamado não encontrado.");
                if (string.IsNullOrWhiteSpace(p.Q("descricao"))) return E("Informe a mensagem.");
                c["mensagens"].AsArray().Add(Mensagem(p.s, p.Q("descricao")));
                return R(null, "Mensagem cadastrada com sucesso.");
            });
            Rota(api, "/chamadosUploadArquivo", p =>
            {
                var c = Chamados(p.s).FirstOrDefault(x => N(x, "id") == p.BI("chamadoId"));
                if (c == null) return E("Chamado não encontrado.");
                if (Bytes(p.B("arquivoConteudo")) == null) return E("Arquivo inválido.");
                var nome = Path.GetFileName(p.B("arquivoNome") ?? "");
                c["arquivos"] ??= new JsonArray();
                c["arquivos"].AsArray().Add(new JsonObject { ["nome"] = nome, ["conteudo"] = p.B("arquivoConteudo") });
                c["mensagens"].AsArray().Add(Mensagem(p.s, "Arquivo anexado: " + nome));
                return R(null, "Arquivo anexado com sucesso.");
            });
            Rota(api, "/buscaArquivosUtilitarios", p => R(O("utilitarios").Select(a => new
            {
                nome = T(a, "nome"), extensao = T(a, "extensao"),
                caminhoCompletoArquivo = $"{p.c.Request.Scheme}://{p.c.Request.Host}/arquivos/utilitarios/{N(a, "id")}"
            })));
            Rota(api, "/agenda", p =>
            {
                int f = p.I("filial");
                if (!Ids(p.s.u, "filiais").Contains(f)) return E("Clínica não encontrada.");
                if (!DateTime.TryParseExact(p.Q("data"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dia)) return E("Data inválida.");
                return R(O("agenda").Where(a => N(a, "filial") == f && Dia(a, "dia") == dia).OrderBy(a => T(a, "Hora"))
                    .Select(a => new { Hora = T(a, "Hora"), Especialidade = a["Especialidade"]?.DeepClone(), Situacao = T(a, "Situacao"), Cor = T(a, "Cor"), Nome = T(a, "Nome") }));
            });

            Rota(api, "/dependente", p => Busca(p.Q("tipo"), p.Q("valor")) is { } l
                ? R(l.Select(b => new { id = N(b, "id"), nome = T(b, "nome"), cpf = T(b, "cpf"), carteira = T(b, "carteira") }))
                : E("Tipo de pesquisa inválido."));
            Rota(api, "/elegibilidadeBenef", p => Elegibilidade(p, true));
            Rota(api, "/elegibilidadedependente", p => Elegibilidade(p, false));
            Rota(api, "/consultaBiometriaFacial", Biometria);

            Rota(api, "/documentacao", p => R(Docs(p.s).Where(d => string.IsNullOrEmpty(p.Q("dependenteId")) ? T(d, "gto") == p.Q("gto")?.Trim() : N(d, "dependenteId") == p.I("dependenteId")).Select(Doc)));
            Rota(api, "/buscarCadastrosDocCadastral", p => R(Docs(p.s).Where(d => T(d, "gto") == p.Q("tipoCadastro")?.Trim()).Select(Doc)));
            Rota(api, "/documentacaoArquivo", p => Docs(p.s).FirstOrDefault(d => N(d, "sequencial") == p.I("sequencial")) is { } d
                ? R(O("arquivos").Where(a => N(a, "sequencial") == N(d, "sequencial")).Select(Arquivo))
                : E("Procedimento não encontrado."));
            Rota(api, "/documentacaoUploadArquivo", p => Docs(p.s).FirstOrDefault(d => N(d, "sequencial") == p.BI("sequencial")) is { } d
                ? Anexar("arquivos", p, "sequencial", N(d, "sequencial"), true, "Arquivo enviado com sucesso.")
                : E("Procedimento não encontrado."));
            Rota(api, "/documentacaoExclusaoArquivo", p =>
            {
                var a = O("arquivos").FirstOrDefault(x => N(x, "id") == p.I("id") && Docs(p.s).Any(d => N(d, "sequencial") == N(x, "sequencial")));
                if (a == null) return E("Arquivo não encontrado.");
                L("arquivos").Remove(a);
                return R(null, "Arquivo excluído com sucesso.");
            });
            Rota(api, "/documentacaoGTODentista", p => R(Gto(p.s, p.Q("gto"))));
            Rota(api, "/documentacaoGTOArquivo", p => Gto(p.s, p.Q("gto"))
                ? R(O("arquivosGTO").Where(a => T(a, "gto") == p.Q("gto").Trim()).Select(Arquivo))
                : E("GTO não encontrada."));
            Rota(api, "/documentacaoGTOUploadArquivo", p => Gto(p.s, p.B("gto"))
                ? Anexar("arquivosGTO", p, "gto", p.B("gto").Trim(), false, "Arquivo enviado com sucesso.")
                : E("GTO não encontrada."));
            Rota(api, "/GTOUploadArquivo", p => Docs(p.s).Any(d => T(d, "gto") == p.B("gto")?.Trim() && V(d, "upload"))
                ? Anexar("arquivosGTO", p, "gto", p.B("gto").Trim(), false, "GTO enviada com sucesso.")
                : E("Upload não permitido para esta GTO."));
            Rota(api, "/documentacaoGTODownloadArquivo", p => O("arquivosGTO").FirstOrDefault(a => N(a, "id") == p.I("id")) is { } a && Gto(p.s, T(a, "gto"))
                ? R(T(a, "conteudo"))
                : E("Arquivo não encontrado."));
            Rota(api, "/uploadNotaFiscal", NotaFiscal);

            Produtividade(api, "/produtividade/emaberto/{t}/{u}/{ini}/{fim}/{clinica:int}", (s, p) =>
            {
                bool ok = DateTime.TryParseExact(p.Rv("ini"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var ini)
                        & DateTime.TryParseExact(p.Rv("fim"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fim);
                return Procedimentos(s, p.I("clinica")).Where(d => ok && N(d, "lote") == 0 && Dia(d, "dia") >= ini && Dia(d, "dia") <= fim).OrderBy(d => N(d, "dia")).Select(Item);
            });
            Produtividade(api, "/produtividade/fechada/{t}/{u}/{clinica:int}", (s, p) => Lotes(s, "lotes", p.I("clinica")).Select(l =>
            {
                var ps = DoLote(N(l, "lote"));
                var f = Financeiro(N(l, "loteFinanceiro"));
                return new
                {
                    lote = N(l, "lote"), loteFinanceiro = N(l, "loteFinanceiro"), procedimentos = ps.Count, dataFechamento = Data(l, "diaFechamento"),
                    dataPagamento = f == null ? "" : Data(f, "diaPagamento"), valorBrutoFormatado = Moeda(ps.Sum(d => M(d, "valor"))), notaFiscal = T(l, "notaFiscal")
                };
            }));
            Produtividade(api, "/produtividade/financeiro/{t}/{u}/{clinica:int}", (s, p) => Lotes(s, "financeiros", p.I("clinica")).Select(f =>
            {
                var pago = O("lotes").Where(l => N(l, "loteFinanceiro") == N(f, "loteFinanceiro")).SelectMany(l => DoLote(N(l, "lote"))).Sum(d => M(d, "valor"))
                         + M(f, "acerto") - M(f, "glosa") - M(f, "analise");
                return new
                {
                    loteFinanceiro = N(f, "loteFinanceiro"), prestador = T(Dentista(N(f, "dentista")), "nmEmpregado"), dataPagamento = Data(f, "diaPagamento"),
                    acerto = M(f, "acerto"), glosa = M(f, "glosa"), analise = M(f, "analise"), valorPago = pago,
                    valorLiquido = pago - f["aliquotas"].AsArray().Sum(a => decimal.Parse(T(a, "valorRetido").Replace(".", "").Replace(',', '.'), CultureInfo.InvariantCulture)),
                    notaFiscal = T(f, "notaFiscal")
                };
            }));
            Produtividade(api, "/produtividadeLote/Fechada/{t}/{u}/{lote:int}/{clinica:int}/{loteFinanceiro:int}", (s, p) =>
            {
                int lote = p.I("lote"), lf = p.I("loteFinanceiro");
                return Procedimentos(s, p.I("clinica")).Where(d => lote > 0 ? N(d, "lote") == lote
                    : lf > 0 && O("lotes").Any(l => N(l, "lote") == N(d, "lote") && N(l, "loteFinanceiro") == lf)).OrderBy(d => N(d, "dia")).Select(Item);
            });
            Produtividade(api, "/produtividadeLote/aliquotas/{t}/{u}/{loteFinanceiro:int}", (s, p) =>
                Financeiro(p.I("loteFinanceiro")) is { } f && N(f, "dentista") == s.dentista ? f["aliquotas"].DeepClone() : new JsonArray());

            Rota(v2, "/appconfiguracao", p => string.IsNullOrEmpty(p.B("chave")) ? E("Chave de acesso não informada.") : R(dados["configuracoes"].DeepClone()), false);
            Rota(v2, "/banner", p => R(L("banners").DeepClone()));

            Rota(app, "/SYS/Clinico/Consultas/Gera_GTO.aspx", GeraGto, false, "GET");
            Rota(app, "/SYS/Clinico/FotosDigitalizadas/{nome}", p =>
                (O("arquivos").FirstOrDefault(a => T(a, "nome") == p.Rv("nome")) ?? O("arquivosGTO").FirstOrDefault(a => T(a, "nome") + T(a, "extensao") == p.Rv("nome"))) is { } a
                    ? Results.File(Convert.FromBase64String(T(a, "conteudo")), Tipo(T(a, "extensao")))
                    : Results.NotFound(), false, "GET");
            Rota(app, "/arquivos/utilitarios/{id:int}", p => O("utilitarios").FirstOrDefault(a => N(a, "id") == p.I("id")) is { } a
                ? Results.File(Convert.FromBase64String(T(a, "conteudo")), Tipo(T(a, "extensao")), $"{T(a, "nome")}.{T(a, "extensao").TrimStart('.')}")
                : Results.NotFound(), false, "GET");
            return app;
        }

        // Reads the body (JSON or nothing), then runs the handler under one lock with the session found by the
        // token of the query or of the body (token, tokenSessao, usuarioLogado).
        void Rota(IEndpointRouteBuilder g, string rota, Func<Pedido, IResult> f, bool sessao = true, string metodo = "POST") =>
            g.MapMethods(rota, new[] { metodo }, async (HttpContext c) =>
            {
                JsonObject corpo = null;
                try { corpo = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync(), nos) as JsonObject; } catch (JsonException) { }
                lock (trava)
                {
                    var p = new Pedido { c = c, corpo = corpo };
                    if (!sessao) return f(p);
                    var t = p.Q("token") ?? p.B("token") ?? p.B("tokenSessao") ?? p.B("usuarioLogado");
                    return (p.s = t == null ? null : sessoes.GetValueOrDefault(t)) == null ? E("Usuário não reconhecido.") : f(p);
                }
            });

        // Productivity lists: GET with {t} (session token) and {u} (the user's usuario) in the path, a bare JSON array back.
        void Produtividade(IEndpointRouteBuilder g, string rota, Func<Sessao, Pedido, object> f) => Rota(g, rota, p =>
            sessoes.GetValueOrDefault(p.Rv("t")) is { } s && p.Rv("u") == T(s.u, "usuario") ? Json(f(s, p)) : E("Usuário não reconhecido.", 401), false, "GET");

        IResult Login(Pedido p)
        {
            string login, senha;
            try
            {
                var t = Encoding.UTF8.GetString(Convert.FromBase64String((p.Q("token") ?? "").Replace(' ', '+')));
                login = Dig(t[..t.IndexOf(':')]);
                senha = t[(t.IndexOf(':') + 1)..];
            }
            catch (Exception) { return E("Token de autenticação inválido."); }
            var u = O("usuarios").FirstOrDefault(x => login != "" && (Dig(T(x, "cpf")) == login || Dig(T(x, "cnpj")) == login));
            if (u == null || T(u, "senha") != Criptografia.EncriptarInterno(senha)) return E("Login ou senha inválidos.");
            var fs = Filiais(u);
            if (fs.Count == 0) return E("Nenhuma Clínica encontrada.");
            var s = new Sessao { token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), u = u, filial = N(fs[0], "id"), dentista = N(u, "codigoUsuario") };
            sessoes[s.token] = s;
            return R(Usuario(s), "Login efetuado com sucesso.");
        }

        // A clinic's user carries the dentist it works as (name and code); a dentist's carries his own.
        object Usuario(Sessao s)
        {
            var f = Filial(s.filial);
            var d = Dentista(s.dentista);
            bool clinica = V(s.u, "isClinica");
            return new
            {
                nome = clinica ? T(d, "nmEmpregado") : T(s.u, "nome"), cpf = T(s.u, "cpf") ?? T(s.u, "cnpj"), email = T(s.u, "email"), telefone = T(s.u, "telefone"),
                usuario = T(s.u, "usuario"), tokenSessao = s.token, tokenAutenticacao = s.token, codigoUsuario = s.dentista, codigoFilial = s.filial,
                nomeFilial = T(f, "nome"), isClinica = clinica, trocaFilial = Filiais(s.u).Count > 1, biometriaFacialFilial = V(f, "biometriaFacial"), cdCargo = N(d, "cdCargo")
            };
        }

        IResult TrocaDentista(Pedido p, bool trocar)
        {
            int f = p.I("idFilial");
            var d = Dentista(p.I("idDentista"));
            if (d == null || !Ids(p.s.u, "filiais").Contains(f) || !Ids(d, "filiais").Contains(f) || !Proprio(p.s, d)) return E("Dentista não encontrado nesta clínica.");
            if (trocar) (p.s.filial, p.s.dentista) = (f, p.I("idDentista"));
            return R(Usuario(p.s), trocar ? "Dentista alterado com sucesso." : "");
        }

        IResult EsqueciSenha(Pedido p)
        {
            var cpf = Dig(p.Q("id"));
            var u = O("usuarios").FirstOrDefault(x => cpf != "" && (Dig(T(x, "cpf")) == cpf || Dig(T(x, "cnpj")) == cpf));
            if (u == null) return E("CPF não encontrado.");
            var nova = $"Ix{RandomNumberGenerator.GetInt32(100000, 1000000)}@a";
            u["senha"] = Criptografia.EncriptarInterno(nova);
            var email = T(u, "email") ?? "";
            // The e-mail a real server would send goes to the console.
            Console.WriteLine($"E-mail para {email}: sua nova senha de acesso é {nova}");
            int i = email.IndexOf('@');
            return R(null, $"Uma nova senha foi enviada para o e-mail {(i > 1 ? email[0] + new string('*', i - 1) + email[i..] : email)}.", "Nova senha enviada");
        }

        // With a session the user is the session's; without one (a change before logging in) the cpf names him.
        IResult AlterarSenha(Pedido p)
        {
            var cpf = Dig(p.Q("cpf"));
            var u = string.IsNullOrEmpty(p.Q("token")) ? O("usuarios").FirstOrDefault(x => cpf != "" && Dig(T(x, "cpf")) == cpf) : sessoes.GetValueOrDefault(p.Q("token"))?.u;
            if (u == null || cpf != "" && cpf != Dig(T(u, "cpf")) && cpf != Dig(T(u, "cnpj"))) return E("Usuário não reconhecido.");
            if (p.Q("senhaAtual")?.Replace(' ', '+') != T(u, "senha")) return E("Senha atual inválida.");
            if (string.IsNullOrEmpty(p.Q("senhaNova"))) return E("Informe a nova senha.");
            u["senha"] = p.Q("senhaNova").Replace(' ', '+');
            return R(true, "Senha alterada com sucesso.");
        }

        IResult NovoChamado(Pedido p)
        {
            var a = O("assuntos").FirstOrDefault(x => N(x, "id") == p.I("assuntoid"));
            var d = a?["assuntosDetalhados"]?.AsArray().FirstOrDefault(x => N(x, "id") == p.I("assuntodetalhadoid"));
            if (d == null) return E("Assunto inválido.");
            if (string.IsNullOrWhiteSpace(p.Q("mensagem"))) return E("Informe a mensagem.");
            int id = O("chamados").Select(x => N(x, "id")).DefaultIfEmpty().Max() + 1;
            var c = new JsonObject
            {
                ["id"] = id, ["protocolo"] = $"{DateTime.Now:yyyy}{id:D6}", ["usuario"] = T(p.s.u, "usuario"), ["data"] = Agora(), ["situacao"] = "ABERTO", ["cor"] = "#1565c0",
                ["assunto"] = T(a, "descricao"), ["assuntoDetalhado"] = T(d, "descricao"), ["mensagens"] = new JsonArray(Mensagem(p.s, p.Q("mensagem")))
            };
            L("chamados").Add(c);
            return R(Chamado(c), $"Chamado {T(c, "protocolo")} aberto com sucesso.");
        }

        IResult Elegibilidade(Pedido p, bool titulares)
        {
            var l = Busca(p.Q("tipo"), p.Q("valor"));
            if (l == null) return E("Tipo de pesquisa inválido.");
            return R(l.Where(b => Titular(b) == titulares).Select(b =>
            {
                var t = O("beneficiarios").FirstOrDefault(x => Titular(x) && N(x, "cd_associado") == N(b, "cd_associado"));
                bool bio = V(b, "eleBiometria");
                return new
                {
                    cd_sequencial = N(b, "id"), cd_associado = N(b, "cd_associado"), cd_sequencial_depTitular = N(t, "id"), eleId = N(b, "eleId"),
                    nm_dependente = T(b, "nome"), parentescoNome = T(b, "parentesco"), nm_plano = T(b, "plano"), eleBiometria = bio,
                    eleBiometriaDescricao = bio ? "BIOMETRIA CADASTRADA" : "BIOMETRIA NÃO CADASTRADA", eleBiometriaCor = bio ? "#2e7d32" : "#c62828"
                };
            }));
        }

        // Registers the face of the beneficiary CodigoDependente when base64Image holds a JPEG or PNG picture.
        IResult Biometria(Pedido p)
        {
            var b = Benef(p.BI("CodigoDependente"));
            var img = Bytes(p.B("base64Image"));
            var req = (++requisicoes).ToString();
            if (b == null) return R(new { CodigoRetorno = 0, Mensagem = "Beneficiário não encontrado.", IDRequisicao = req, PessoaID = (string)null });
            if (V(b, "eleBiometria")) return R(new { CodigoRetorno = 2, Mensagem = "Registro biométrico já realizado.", IDRequisicao = req, PessoaID = "P" + N(b, "id") });
            if (img is not ([0xFF, 0xD8, ..] or [0x89, 0x50, 0x4E, 0x47, ..])) return R(new { CodigoRetorno = 0, Mensagem = "Face não detectada na imagem enviada.", IDRequisicao = req, PessoaID = (string)null });
            b["eleBiometria"] = true;
            return R(new { CodigoRetorno = 1, Mensagem = "Biometria facial cadastrada com sucesso.", IDRequisicao = req, PessoaID = "P" + N(b, "id") });
        }

        // nomeCompleto: documentation files are named with their extension (served by that name); GTO files without it.
        IResult Anexar(string lista, Pedido p, string chave, JsonNode valor, bool nomeCompleto, string mensagem)
        {
            if (Bytes(p.B("arquivoConteudo")) == null) return E("Arquivo inválido.");
            int id = O("arquivos").Concat(O("arquivosGTO")).Select(a => N(a, "id")).DefaultIfEmpty().Max() + 1;
            var ext = "." + (p.B("arquivoExtensao") ?? "").TrimStart('.').ToLowerInvariant();
            var a = new JsonObject
            {
                ["id"] = id, [chave] = valor, ["nome"] = $"{id}_{Path.GetFileName(p.B("arquivoNome") ?? "")}" + (nomeCompleto ? ext : ""),
                ["extensao"] = ext, ["conteudo"] = p.B("arquivoConteudo")
            };
            L(lista).Add(a);
            return R(Arquivo(a), mensagem);
        }

        IResult NotaFiscal(Pedido p)
        {
            int lote = p.BI("lote"), lf = p.BI("loteFinanceiro");
            var alvo = lote > 0 ? O("lotes").FirstOrDefault(l => N(l, "lote") == lote) : Financeiro(lf);
            if (alvo == null || N(alvo, "dentista") != p.s.dentista || N(alvo, "filial") != p.BI("filial")) return E("Lote não encontrado.");
            var ext = "." + (p.B("arquivoExtensao") ?? "").TrimStart('.').ToLowerInvariant();
            if (Bytes(p.B("arquivoConteudo")) == null || !new[] { ".pdf", ".jpg", ".jpeg", ".png" }.Contains(ext)) return E("Arquivo inválido: envie um PDF ou uma imagem.");
            alvo["notaFiscal"] = Path.GetFileName(p.B("arquivoNome") ?? "") + ext;
            return R(null, "Nota fiscal enviada com sucesso.");
        }

        // Needs only that a token is sent; the GTO must be printable (impressao).
        IResult GeraGto(Pedido p)
        {
            if (string.IsNullOrEmpty(p.Q("token"))) return Results.Unauthorized();
            var ds = O("documentacao").Where(d => T(d, "gto") == p.Q("gto") && V(d, "impressao")
                && (string.IsNullOrEmpty(p.Q("dependente")) || N(d, "dependenteId").ToString() == p.Q("dependente"))
                && (string.IsNullOrEmpty(p.Q("dentista")) || N(d, "dentistaId").ToString() == p.Q("dentista"))).ToList();
            if (ds.Count == 0) return Results.NotFound();
            var b = Benef(N(ds[0], "dependenteId"));
            var linhas = new List<string>
            {
                "GUIA DE TRATAMENTO ODONTOLÓGICO - GTO " + p.Q("gto"), "",
                $"Paciente: {T(b, "nome")}   Carteira: {T(b, "carteira")}", $"Dentista: {T(Dentista(N(ds[0], "dentistaId")), "nmEmpregado")}",
                $"Clínica: {T(Filial(N(ds[0], "filial")), "nome")}", "", "Procedimentos:"
            };
            linhas.AddRange(ds.Select(d => $"{Data(d, "dia")}   {T(d, "nome")}   {Moeda(M(d, "valor"))}"));
            return Results.File(Pdf(linhas), "application/pdf");
        }

        // One A4 page of Helvetica text lines; Latin-1 keeps one byte per character, so string offsets are byte offsets.
        static byte[] Pdf(IEnumerable<string> linhas)
        {
            var texto = new StringBuilder("BT /F1 11 Tf 50 800 Td 16 TL\n");
            foreach (var l in linhas) texto.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {texto.Length} >>\nstream\n{texto}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            foreach (var x in posicoes) pdf.Append($"{x:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        // Tipos: CPF ASSOCIADO (the holder's family), CPF DEPENDENTE, CARTEIRA, NOME (part of it), ID DEPENDENTE.
        List<JsonObject> Busca(string tipo, string valor)
        {
            var v = (valor ?? "").Trim();
            var dv = Dig(v);
            var bs = O("beneficiarios").ToList();
            Func<JsonObject, bool> f = (tipo ?? "").Trim().ToUpperInvariant() switch
            {
                "CPF ASSOCIADO" => b => bs.Any(t => Titular(t) && dv != "" && Dig(T(t, "cpf")) == dv && N(t, "cd_associado") == N(b, "cd_associado")),
                "CPF DEPENDENTE" => b => dv != "" && Dig(T(b, "cpf")) == dv,
                "CARTEIRA" => b => dv != "" && Dig(T(b, "carteira")) == dv,
                "NOME" => b => v != "" && T(b, "nome").Contains(v, StringComparison.OrdinalIgnoreCase),
                "ID DEPENDENTE" => b => N(b, "id").ToString() == v,
                _ => null
            };
            return f == null ? null : bs.Where(f).ToList();
        }

        // A clinic sees its clinics' procedures; a dentist those of his own registrations there.
        IEnumerable<JsonObject> Docs(Sessao s) => O("documentacao").Where(d => Ids(s.u, "filiais").Contains(N(d, "filial")) && (V(s.u, "isClinica") || Proprio(s, Dentista(N(d, "dentistaId")))));
        bool Gto(Sessao s, string gto) => !string.IsNullOrWhiteSpace(gto) && Docs(s).Any(d => T(d, "gto") == gto.Trim());
        object Doc(JsonObject d) => new
        {
            sequencial = N(d, "sequencial"), gto = T(d, "gto"), nome = T(d, "nome"), dependenteId = N(d, "dependenteId"), dependenteNome = T(Benef(N(d, "dependenteId")), "nome"),
            dentistaId = N(d, "dentistaId"), dentistaNome = T(Dentista(N(d, "dentistaId")), "nmEmpregado"), data = Data(d, "dia"), impressao = V(d, "impressao"), upload = V(d, "upload")
        };
        static object Arquivo(JsonObject a) => new { id = N(a, "id"), nome = T(a, "nome"), extensao = T(a, "extensao") };

        // Productivity belongs to the session's dentist at a clinic of the user.
        IEnumerable<JsonObject> Procedimentos(Sessao s, int clinica) => O("documentacao").Where(d => N(d, "filial") == clinica && N(d, "dentistaId") == s.dentista && Ids(s.u, "filiais").Contains(clinica));
        IEnumerable<JsonObject> Lotes(Sessao s, string lista, int clinica) => O(lista).Where(l => N(l, "filial") == clinica && N(l, "dentista") == s.dentista && Ids(s.u, "filiais").Contains(clinica));
        List<JsonObject> DoLote(int lote) => O("documentacao").Where(d => N(d, "lote") == lote).ToList();
        JsonObject Financeiro(int lf) => O("financeiros").FirstOrDefault(f => N(f, "loteFinanceiro") == lf);
        // A procedure without a date ("dia") in the data is sent with an empty date.
        object Item(JsonObject d) => new { id = N(d, "sequencial"), data = d["dia"] == null ? "" : Data(d, "dia"), valorFormatado = Moeda(M(d, "valor")), servico = T(d, "nome"), associado = T(Benef(N(d, "dependenteId")), "nome") };

        IEnumerable<JsonObject> Chamados(Sessao s) => O("chamados").Where(c => T(c, "usuario") == T(s.u, "usuario"));
        static object Chamado(JsonObject c) => new
        {
            id = N(c, "id"), protocolo = T(c, "protocolo"), data = T(c, "data"), situacao = T(c, "situacao"), cor = T(c, "cor"), assunto = T(c, "assunto"), assuntoDetalhado = T(c, "assuntoDetalhado")
        };
        static JsonObject Mensagem(Sessao s, string texto) => new() { ["data"] = Agora(), ["responsavel"] = T(s.u, "nome"), ["mensagem"] = texto };

        List<JsonObject> Filiais(JsonObject u) => Ids(u, "filiais").Select(Filial).Where(f => f != null).ToList();
        JsonObject Filial(int id) => O("filiais").FirstOrDefault(f => N(f, "id") == id);
        JsonObject Dentista(int id) => O("dentistas").FirstOrDefault(d => N(d, "cdFuncionario") == id);
        JsonObject Benef(int id) => O("beneficiarios").FirstOrDefault(b => N(b, "id") == id);
        static bool Titular(JsonObject b) => T(b, "parentesco") == "TITULAR";
        static bool Proprio(Sessao s, JsonObject d) => V(s.u, "isClinica") || d != null && Dig(T(d, "cpf")) == Dig(T(s.u, "cpf"));

        JsonArray L(string k) => dados[k].AsArray();
        IEnumerable<JsonObject> O(string k) => L(k).Select(n => n.AsObject());
        static IEnumerable<int> Ids(JsonNode o, string k) => o?[k]?.AsArray().Select(n => int.Parse(n.ToJsonString())) ?? Enumerable.Empty<int>();
        static string Txt(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        static string T(JsonNode o, string k) => Txt(o?[k]);
        static int N(JsonNode o, string k) => int.TryParse(T(o, k), out var i) ? i : 0;
        static decimal M(JsonNode o, string k) => decimal.TryParse(T(o, k), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
        static bool V(JsonNode o, string k) => T(o, k) == "true";
        static string Dig(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
        // Dates in the data file are days counted from the day the server starts.
        DateTime Dia(JsonNode o, string k) => hoje.AddDays(N(o, k));
        string Data(JsonNode o, string k) => Dia(o, k).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        static string Agora() => DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        static string Moeda(decimal v) => "R$ " + v.ToString("#,0.00", new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." });
        static byte[] Bytes(string b64) { try { var b = Convert.FromBase64String(b64 ?? ""); return b.Length > 0 ? b : null; } catch (FormatException) { return null; } }
        static string Tipo(string ext) => ext?.TrimStart('.').ToLowerInvariant() switch
        {
            "pdf" => "application/pdf", "png" => "image/png", "jpg" or "jpeg" => "image/jpeg", "txt" => "text/plain; charset=utf-8", _ => "application/octet-stream"
        };

        static IResult Json(object o, int status = 200) => Results.Text(JsonSerializer.Serialize(o, json), "application/json; charset=utf-8", null, status);
        static IResult R(object conteudo, string mensagem = "", string titulo = null) => Json(new { verdadeiro = true, mensagem, titulo, retornoTipo = "Data", conteudo });
        static IResult E(string mensagem, int status = 200) => Json(new { verdadeiro = false, mensagem, titulo = (string)null, retornoTipo = "Data", conteudo = (object)null }, status);
    }
}
