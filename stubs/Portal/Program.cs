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

        class Sessao { public string token; public JsonObject usuario; public int filial, dentista; }

        class Pedido
        {
            public HttpContext contexto; public JsonObject corpo; public Sessao sessao;
            public string Consulta(string chave) => contexto.Request.Query.TryGetValue(chave, out var valor) ? valor.ToString() : null;
            public string ValorRota(string chave) => contexto.Request.RouteValues[chave]?.ToString();
            public int Inteiro(string chave) => int.TryParse(Consulta(chave) ?? ValorRota(chave), out var i) ? i : 0;
            public string Campo(string chave) => Texto(corpo?[chave]);
            public int CampoInteiro(string chave) => int.TryParse(Campo(chave), out var i) ? i : 0;
        }

        static readonly JsonSerializerOptions opcoesJson = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonNodeOptions opcoesNos = new() { PropertyNameCaseInsensitive = true };
        readonly JsonObject dados;
        readonly Dictionary<string, Sessao> sessoes = new();
        readonly object trava = new();
        readonly DateTime hoje = DateTime.Today;
        int requisicoes;

        Servidor(string arquivo)
        {
            dados = JsonNode.Parse(File.ReadAllText(arquivo), opcoesNos).AsObject();
            // Passwords are kept as the app's EncriptarInterno of the text, the form /alterarSenha sends.
            foreach (var u in Objetos("usuarios")) u["senha"] = Criptografia.EncriptarInterno(Texto(u, "senha"));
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
            Rota(api, "/desconectar", p => { sessoes.Remove(p.sessao.token); return Resposta(null, "Usuário desconectado com sucesso."); });
            Rota(api, "/atualizaLoginClinica", p =>
            {
                var d = Dentista(p.Inteiro("idDentista"));
                if (!Verdadeiro(p.sessao.usuario, "isClinica") || d == null || !Ids(d, "filiais").Contains(p.sessao.filial)) return Erro("Dentista não encontrado nesta clínica.");
                p.sessao.dentista = p.Inteiro("idDentista");
                return Resposta(Usuario(p.sessao), "Dentista alterado com sucesso.");
            });
            Rota(api, "/atualizaLoginDentista", p => TrocaDentista(p, true));
            Rota(api, "/verificaTrocaFilialDentista", p => TrocaDentista(p, false));
            Rota(api, "/filial", p =>
            {
                var fs = Filiais(p.sessao.usuario);
                return fs.Count == 0 ? Erro("Nenhuma Clínica encontrada.") : Resposta(fs.Select(f => new { id = Numero(f, "id"), nome = Texto(f, "nome") }));
            });
            Rota(api, "/Biometria/Verifica/NecessarioCapturaPorFilial", p => Filial(p.Inteiro("codigoFilial")) is { } f ? Resposta(Verdadeiro(f, "biometriaFacial")) : Erro("Clínica não encontrada."));
            Rota(api, "/buscaDentista", p => Dentista(p.sessao.dentista) is { } d
                ? Resposta(new { cdFuncionario = Numero(d, "cdFuncionario"), nmEmpregado = Texto(d, "nmEmpregado"), cdFuncionarioCargo = Numero(d, "cdCargo") })
                : Erro("Dentista não encontrado."));
            Rota(api, "/buscaCadastrosDentista", p =>
            {
                int f = p.Inteiro("idFilial");
                if (!Ids(p.sessao.usuario, "filiais").Contains(f)) return Erro("Nenhuma Clínica encontrada.");
                return Resposta(Objetos("dentistas").Where(d => Ids(d, "filiais").Contains(f) && Proprio(p.sessao, d))
                    .Select(d => new { cdFuncionario = Numero(d, "cdFuncionario"), nmEmpregado = Texto(d, "nmEmpregado"), cdCargo = Numero(d, "cdCargo") }));
            });
            Rota(api, "/clinicaslista", p => Resposta(Objetos("filiais").Select(f => new { id = Numero(f, "id"), nome = Texto(f, "nome") })), false);
            Rota(api, "/buscaDataHoraServidor", p => Resposta(new { DataHoraAtual = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) }), false);
            Rota(api, "/esqueciMinhaSenha", EsqueciSenha, false);
            Rota(api, "/alterarSenha", AlterarSenha, false);

            Rota(api, "/chamadoslistagemdentista", p => Resposta(Chamados(p.sessao).OrderByDescending(c => Numero(c, "id")).Select(Chamado)));
            Rota(api, "/chamadosassuntos", p => Resposta(Lista("assuntos").DeepClone()));
            Rota(api, "/CRMListagemLogMensagem", p => Chamados(p.sessao).FirstOrDefault(c => Numero(c, "id") == p.Inteiro("idChamado")) is { } c ? Resposta(c["mensagens"].DeepClone()) : Erro("Chamado não encontrado."));
            Rota(api, "/chamadosinclusao", NovoChamado);
            Rota(api, "/chamadosmensagem", p =>
            {
                var c = Chamados(p.sessao).FirstOrDefault(x => Numero(x, "id") == p.Inteiro("crmId"));
                if (c == null || !string.IsNullOrEmpty(p.Consulta("protocolo")) && p.Consulta("protocolo") != Texto(c, "protocolo")) return Erro("Chamado não encontrado.");
                if (string.IsNullOrWhiteSpace(p.Consulta("descricao"))) return Erro("Informe a mensagem.");
                c["mensagens"].AsArray().Add(Mensagem(p.sessao, p.Consulta("descricao")));
                return Resposta(null, "Mensagem cadastrada com sucesso.");
            });
            Rota(api, "/chamadosUploadArquivo", p =>
            {
                var c = Chamados(p.sessao).FirstOrDefault(x => Numero(x, "id") == p.CampoInteiro("chamadoId"));
                if (c == null) return Erro("Chamado não encontrado.");
                if (Bytes(p.Campo("arquivoConteudo")) == null) return Erro("Arquivo inválido.");
                var nome = Path.GetFileName(p.Campo("arquivoNome") ?? "");
                c["arquivos"] ??= new JsonArray();
                c["arquivos"].AsArray().Add(new JsonObject { ["nome"] = nome, ["conteudo"] = p.Campo("arquivoConteudo") });
                c["mensagens"].AsArray().Add(Mensagem(p.sessao, "Arquivo anexado: " + nome));
                return Resposta(null, "Arquivo anexado com sucesso.");
            });
            Rota(api, "/buscaArquivosUtilitarios", p => Resposta(Objetos("utilitarios").Select(a => new
            {
                nome = Texto(a, "nome"), extensao = Texto(a, "extensao"),
                caminhoCompletoArquivo = $"{p.contexto.Request.Scheme}://{p.contexto.Request.Host}/arquivos/utilitarios/{Numero(a, "id")}"
            })));
            Rota(api, "/agenda", p =>
            {
                int f = p.Inteiro("filial");
                if (!Ids(p.sessao.usuario, "filiais").Contains(f)) return Erro("Clínica não encontrada.");
                if (!DateTime.TryParseExact(p.Consulta("data"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dia)) return Erro("Data inválida.");
                return Resposta(Objetos("agenda").Where(a => Numero(a, "filial") == f && Dia(a, "dia") == dia).OrderBy(a => Texto(a, "Hora"))
                    .Select(a => new { Hora = Texto(a, "Hora"), Especialidade = a["Especialidade"]?.DeepClone(), Situacao = Texto(a, "Situacao"), Cor = Texto(a, "Cor"), Nome = Texto(a, "Nome") }));
            });

            Rota(api, "/dependente", p => Busca(p.Consulta("tipo"), p.Consulta("valor")) is { } l
                ? Resposta(l.Select(b => new { id = Numero(b, "id"), nome = Texto(b, "nome"), cpf = Texto(b, "cpf"), carteira = Texto(b, "carteira") }))
                : Erro("Tipo de pesquisa inválido."));
            Rota(api, "/elegibilidadeBenef", p => Elegibilidade(p, true));
            Rota(api, "/elegibilidadedependente", p => Elegibilidade(p, false));
            Rota(api, "/consultaBiometriaFacial", Biometria);

            Rota(api, "/documentacao", p => Resposta(Documentos(p.sessao).Where(d => string.IsNullOrEmpty(p.Consulta("dependenteId")) ? Texto(d, "gto") == p.Consulta("gto")?.Trim() : Numero(d, "dependenteId") == p.Inteiro("dependenteId")).Select(Documento)));
            Rota(api, "/buscarCadastrosDocCadastral", p => Resposta(Documentos(p.sessao).Where(d => Texto(d, "gto") == p.Consulta("tipoCadastro")?.Trim()).Select(Documento)));
            Rota(api, "/documentacaoArquivo", p => Documentos(p.sessao).FirstOrDefault(d => Numero(d, "sequencial") == p.Inteiro("sequencial")) is { } d
                ? Resposta(Objetos("arquivos").Where(a => Numero(a, "sequencial") == Numero(d, "sequencial")).Select(Arquivo))
                : Erro("Procedimento não encontrado."));
            Rota(api, "/documentacaoUploadArquivo", p => Documentos(p.sessao).FirstOrDefault(d => Numero(d, "sequencial") == p.CampoInteiro("sequencial")) is { } d
                ? Anexar("arquivos", p, "sequencial", Numero(d, "sequencial"), true, "Arquivo enviado com sucesso.")
                : Erro("Procedimento não encontrado."));
            Rota(api, "/documentacaoExclusaoArquivo", p =>
            {
                var a = Objetos("arquivos").FirstOrDefault(x => Numero(x, "id") == p.Inteiro("id") && Documentos(p.sessao).Any(d => Numero(d, "sequencial") == Numero(x, "sequencial")));
                if (a == null) return Erro("Arquivo não encontrado.");
                Lista("arquivos").Remove(a);
                return Resposta(null, "Arquivo excluído com sucesso.");
            });
            Rota(api, "/documentacaoGTODentista", p => Resposta(Gto(p.sessao, p.Consulta("gto"))));
            Rota(api, "/documentacaoGTOArquivo", p => Gto(p.sessao, p.Consulta("gto"))
                ? Resposta(Objetos("arquivosGTO").Where(a => Texto(a, "gto") == p.Consulta("gto").Trim()).Select(Arquivo))
                : Erro("GTO não encontrada."));
            Rota(api, "/documentacaoGTOUploadArquivo", p => Gto(p.sessao, p.Campo("gto"))
                ? Anexar("arquivosGTO", p, "gto", p.Campo("gto").Trim(), false, "Arquivo enviado com sucesso.")
                : Erro("GTO não encontrada."));
            Rota(api, "/GTOUploadArquivo", p => Documentos(p.sessao).Any(d => Texto(d, "gto") == p.Campo("gto")?.Trim() && Verdadeiro(d, "upload"))
                ? Anexar("arquivosGTO", p, "gto", p.Campo("gto").Trim(), false, "GTO enviada com sucesso.")
                : Erro("Upload não permitido para esta GTO."));
            Rota(api, "/documentacaoGTODownloadArquivo", p => Objetos("arquivosGTO").FirstOrDefault(a => Numero(a, "id") == p.Inteiro("id")) is { } a && Gto(p.sessao, Texto(a, "gto"))
                ? Resposta(Texto(a, "conteudo"))
                : Erro("Arquivo não encontrado."));
            Rota(api, "/uploadNotaFiscal", NotaFiscal);

            Produtividade(api, "/produtividade/emaberto/{t}/{u}/{ini}/{fim}/{clinica:int}", (s, p) =>
            {
                bool ok = DateTime.TryParseExact(p.ValorRota("ini"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var ini)
                        & DateTime.TryParseExact(p.ValorRota("fim"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fim);
                return Procedimentos(s, p.Inteiro("clinica")).Where(d => ok && Numero(d, "lote") == 0 && Dia(d, "dia") >= ini && Dia(d, "dia") <= fim).OrderBy(d => Numero(d, "dia")).Select(Item);
            });
            Produtividade(api, "/produtividade/fechada/{t}/{u}/{clinica:int}", (s, p) => Lotes(s, "lotes", p.Inteiro("clinica")).Select(l =>
            {
                var ps = DoLote(Numero(l, "lote"));
                var f = Financeiro(Numero(l, "loteFinanceiro"));
                return new
                {
                    lote = Numero(l, "lote"), loteFinanceiro = Numero(l, "loteFinanceiro"), procedimentos = ps.Count, dataFechamento = Data(l, "diaFechamento"),
                    dataPagamento = f == null ? "" : Data(f, "diaPagamento"), valorBrutoFormatado = Moeda(ps.Sum(d => Valor(d, "valor"))), notaFiscal = Texto(l, "notaFiscal")
                };
            }));
            Produtividade(api, "/produtividade/financeiro/{t}/{u}/{clinica:int}", (s, p) => Lotes(s, "financeiros", p.Inteiro("clinica")).Select(f =>
            {
                var pago = Objetos("lotes").Where(l => Numero(l, "loteFinanceiro") == Numero(f, "loteFinanceiro")).SelectMany(l => DoLote(Numero(l, "lote"))).Sum(d => Valor(d, "valor"))
                         + Valor(f, "acerto") - Valor(f, "glosa") - Valor(f, "analise");
                return new
                {
                    loteFinanceiro = Numero(f, "loteFinanceiro"), prestador = Texto(Dentista(Numero(f, "dentista")), "nmEmpregado"), dataPagamento = Data(f, "diaPagamento"),
                    acerto = Valor(f, "acerto"), glosa = Valor(f, "glosa"), analise = Valor(f, "analise"), valorPago = pago,
                    valorLiquido = pago - f["aliquotas"].AsArray().Sum(a => decimal.Parse(Texto(a, "valorRetido").Replace(".", "").Replace(',', '.'), CultureInfo.InvariantCulture)),
                    notaFiscal = Texto(f, "notaFiscal")
                };
            }));
            Produtividade(api, "/produtividadeLote/Fechada/{t}/{u}/{lote:int}/{clinica:int}/{loteFinanceiro:int}", (s, p) =>
            {
                int lote = p.Inteiro("lote"), lf = p.Inteiro("loteFinanceiro");
                return Procedimentos(s, p.Inteiro("clinica")).Where(d => lote > 0 ? Numero(d, "lote") == lote
                    : lf > 0 && Objetos("lotes").Any(l => Numero(l, "lote") == Numero(d, "lote") && Numero(l, "loteFinanceiro") == lf)).OrderBy(d => Numero(d, "dia")).Select(Item);
            });
            Produtividade(api, "/produtividadeLote/aliquotas/{t}/{u}/{loteFinanceiro:int}", (s, p) =>
                Financeiro(p.Inteiro("loteFinanceiro")) is { } f && Numero(f, "dentista") == s.dentista ? f["aliquotas"].DeepClone() : new JsonArray());

            Rota(v2, "/appconfiguracao", p => string.IsNullOrEmpty(p.Campo("chave")) ? Erro("Chave de acesso não informada.") : Resposta(dados["configuracoes"].DeepClone()), false);
            Rota(v2, "/banner", p => Resposta(Lista("banners").DeepClone()));

            Rota(app, "/SYS/Clinico/Consultas/Gera_GTO.aspx", GeraGto, false, "GET");
            Rota(app, "/SYS/Clinico/FotosDigitalizadas/{nome}", p =>
                (Objetos("arquivos").FirstOrDefault(a => Texto(a, "nome") == p.ValorRota("nome")) ?? Objetos("arquivosGTO").FirstOrDefault(a => Texto(a, "nome") + Texto(a, "extensao") == p.ValorRota("nome"))) is { } a
                    ? Results.File(Convert.FromBase64String(Texto(a, "conteudo")), Tipo(Texto(a, "extensao")))
                    : Results.NotFound(), false, "GET");
            Rota(app, "/arquivos/utilitarios/{id:int}", p => Objetos("utilitarios").FirstOrDefault(a => Numero(a, "id") == p.Inteiro("id")) is { } a
                ? Results.File(Convert.FromBase64String(Texto(a, "conteudo")), Tipo(Texto(a, "extensao")), $"{Texto(a, "nome")}.{Texto(a, "extensao").TrimStart('.')}")
                : Results.NotFound(), false, "GET");
            return app;
        }

        // Reads the body (JSON or nothing), then runs the handler under one lock with the session found by the
        // token of the query or of the body (token, tokenSessao, usuarioLogado).
        void Rota(IEndpointRouteBuilder grupo, string rota, Func<Pedido, IResult> tratar, bool sessao = true, string metodo = "POST") =>
            grupo.MapMethods(rota, new[] { metodo }, async (HttpContext contexto) =>
            {
                JsonObject corpo = null;
                try { corpo = JsonNode.Parse(await new StreamReader(contexto.Request.Body).ReadToEndAsync(), opcoesNos) as JsonObject; } catch (JsonException) { }
                lock (trava)
                {
                    var p = new Pedido { contexto = contexto, corpo = corpo };
                    if (!sessao) return tratar(p);
                    var token = p.Consulta("token") ?? p.Campo("token") ?? p.Campo("tokenSessao") ?? p.Campo("usuarioLogado");
                    return (p.sessao = token == null ? null : sessoes.GetValueOrDefault(token)) == null ? Erro("Usuário não reconhecido.") : tratar(p);
                }
            });

        // Productivity lists: GET with {t} (session token) and {u} (the user's usuario) in the path, a bare JSON array back.
        void Produtividade(IEndpointRouteBuilder grupo, string rota, Func<Sessao, Pedido, object> tratar) => Rota(grupo, rota, p =>
            sessoes.GetValueOrDefault(p.ValorRota("t")) is { } s && p.ValorRota("u") == Texto(s.usuario, "usuario") ? Json(tratar(s, p)) : Erro("Usuário não reconhecido.", 401), false, "GET");

        IResult Login(Pedido p)
        {
            string login, senha;
            try
            {
                var t = Encoding.UTF8.GetString(Convert.FromBase64String(p.Consulta("token") ?? ""));
                login = Digitos(t[..t.IndexOf(':')]);
                senha = t[(t.IndexOf(':') + 1)..];
            }
            catch (Exception) { return Erro("Token de autenticação inválido."); }
            var u = Objetos("usuarios").FirstOrDefault(x => login != "" && (Digitos(Texto(x, "cpf")) == login || Digitos(Texto(x, "cnpj")) == login));
            if (u == null || Texto(u, "senha") != Criptografia.EncriptarInterno(senha)) return Erro("Login ou senha inválidos.");
            var fs = Filiais(u);
            if (fs.Count == 0) return Erro("Nenhuma Clínica encontrada.");
            var s = new Sessao { token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), usuario = u, filial = Numero(fs[0], "id"), dentista = Numero(u, "codigoUsuario") };
            sessoes[s.token] = s;
            return Resposta(Usuario(s), "Login efetuado com sucesso.");
        }

        // A clinic's user carries the dentist it works as (name and code); a dentist's carries his own.
        object Usuario(Sessao sessao)
        {
            var f = Filial(sessao.filial);
            var d = Dentista(sessao.dentista);
            bool clinica = Verdadeiro(sessao.usuario, "isClinica");
            return new
            {
                nome = clinica ? Texto(d, "nmEmpregado") : Texto(sessao.usuario, "nome"), cpf = Texto(sessao.usuario, "cpf") ?? Texto(sessao.usuario, "cnpj"), email = Texto(sessao.usuario, "email"), telefone = Texto(sessao.usuario, "telefone"),
                usuario = Texto(sessao.usuario, "usuario"), tokenSessao = sessao.token, tokenAutenticacao = sessao.token, codigoUsuario = sessao.dentista, codigoFilial = sessao.filial,
                nomeFilial = Texto(f, "nome"), isClinica = clinica, trocaFilial = Filiais(sessao.usuario).Count > 1, biometriaFacialFilial = Verdadeiro(f, "biometriaFacial"), cdCargo = Numero(d, "cdCargo")
            };
        }

        IResult TrocaDentista(Pedido p, bool trocar)
        {
            int f = p.Inteiro("idFilial");
            var d = Dentista(p.Inteiro("idDentista"));
            if (d == null || !Ids(p.sessao.usuario, "filiais").Contains(f) || !Ids(d, "filiais").Contains(f) || !Proprio(p.sessao, d)) return Erro("Dentista não encontrado nesta clínica.");
            if (trocar) (p.sessao.filial, p.sessao.dentista) = (f, p.Inteiro("idDentista"));
            return Resposta(Usuario(p.sessao), trocar ? "Dentista alterado com sucesso." : "");
        }

        IResult EsqueciSenha(Pedido p)
        {
            var cpf = Digitos(p.Consulta("id"));
            var u = Objetos("usuarios").FirstOrDefault(x => cpf != "" && (Digitos(Texto(x, "cpf")) == cpf || Digitos(Texto(x, "cnpj")) == cpf));
            if (u == null) return Erro("CPF não encontrado.");
            var nova = $"Ix{RandomNumberGenerator.GetInt32(100000, 1000000)}@a";
            u["senha"] = Criptografia.EncriptarInterno(nova);
            var email = Texto(u, "email") ?? "";
            // The e-mail a real server would send goes to the console.
            Console.WriteLine($"E-mail para {email}: sua nova senha de acesso é {nova}");
            int i = email.IndexOf('@');
            return Resposta(null, $"Uma nova senha foi enviada para o e-mail {(i > 1 ? email[0] + new string('*', i - 1) + email[i..] : email)}.", "Nova senha enviada");
        }

        // With a session the user is the session's; without one (a change before logging in) the cpf names him.
        IResult AlterarSenha(Pedido p)
        {
            var cpf = Digitos(p.Consulta("cpf"));
            var u = string.IsNullOrEmpty(p.Consulta("token")) ? Objetos("usuarios").FirstOrDefault(x => cpf != "" && Digitos(Texto(x, "cpf")) == cpf) : sessoes.GetValueOrDefault(p.Consulta("token"))?.usuario;
            if (u == null || cpf != "" && cpf != Digitos(Texto(u, "cpf")) && cpf != Digitos(Texto(u, "cnpj"))) return Erro("Usuário não reconhecido.");
            if (p.Campo("senhaAtual") != Texto(u, "senha")) return Erro("Senha atual inválida.");
            if (string.IsNullOrEmpty(p.Campo("senhaNova"))) return Erro("Informe a nova senha.");
            u["senha"] = p.Campo("senhaNova");
            return Resposta(true, "Senha alterada com sucesso.");
        }

        IResult NovoChamado(Pedido p)
        {
            var a = Objetos("assuntos").FirstOrDefault(x => Numero(x, "id") == p.Inteiro("assuntoid"));
            var d = a?["assuntosDetalhados"]?.AsArray().FirstOrDefault(x => Numero(x, "id") == p.Inteiro("assuntodetalhadoid"));
            if (d == null) return Erro("Assunto inválido.");
            if (string.IsNullOrWhiteSpace(p.Consulta("mensagem"))) return Erro("Informe a mensagem.");
            int id = Objetos("chamados").Select(x => Numero(x, "id")).DefaultIfEmpty().Max() + 1;
            var c = new JsonObject
            {
                ["id"] = id, ["protocolo"] = $"{DateTime.Now:yyyy}{id:D6}", ["usuario"] = Texto(p.sessao.usuario, "usuario"), ["data"] = Agora(), ["situacao"] = "ABERTO", ["cor"] = "#1565c0",
                ["assunto"] = Texto(a, "descricao"), ["assuntoDetalhado"] = Texto(d, "descricao"), ["mensagens"] = new JsonArray(Mensagem(p.sessao, p.Consulta("mensagem")))
            };
            Lista("chamados").Add(c);
            return Resposta(Chamado(c), $"Chamado {Texto(c, "protocolo")} aberto com sucesso.");
        }

        IResult Elegibilidade(Pedido p, bool titulares)
        {
            var l = Busca(p.Consulta("tipo"), p.Consulta("valor"));
            if (l == null) return Erro("Tipo de pesquisa inválido.");
            return Resposta(l.Where(b => Titular(b) == titulares).Select(b =>
            {
                var t = Objetos("beneficiarios").FirstOrDefault(x => Titular(x) && Numero(x, "cd_associado") == Numero(b, "cd_associado"));
                bool bio = Verdadeiro(b, "eleBiometria");
                return new
                {
                    cd_sequencial = Numero(b, "id"), cd_associado = Numero(b, "cd_associado"), cd_sequencial_depTitular = Numero(t, "id"), eleId = Numero(b, "eleId"),
                    nm_dependente = Texto(b, "nome"), parentescoNome = Texto(b, "parentesco"), nm_plano = Texto(b, "plano"), eleBiometria = bio,
                    eleBiometriaDescricao = bio ? "BIOMETRIA CADASTRADA" : "BIOMETRIA NÃO CADASTRADA", eleBiometriaCor = bio ? "#2e7d32" : "#c62828"
                };
            }));
        }

        // Registers the face of the beneficiary CodigoDependente when base64Image holds a JPEG or PNG picture.
        IResult Biometria(Pedido p)
        {
            var b = Beneficiario(p.CampoInteiro("CodigoDependente"));
            var img = Bytes(p.Campo("base64Image"));
            var req = (++requisicoes).ToString();
            if (b == null) return Resposta(new { CodigoRetorno = 0, Mensagem = "Beneficiário não encontrado.", IDRequisicao = req, PessoaID = (string)null });
            if (Verdadeiro(b, "eleBiometria")) return Resposta(new { CodigoRetorno = 2, Mensagem = "Registro biométrico já realizado.", IDRequisicao = req, PessoaID = "P" + Numero(b, "id") });
            if (img is not ([0xFF, 0xD8, ..] or [0x89, 0x50, 0x4E, 0x47, ..])) return Resposta(new { CodigoRetorno = 0, Mensagem = "Face não detectada na imagem enviada.", IDRequisicao = req, PessoaID = (string)null });
            b["eleBiometria"] = true;
            return Resposta(new { CodigoRetorno = 1, Mensagem = "Biometria facial cadastrada com sucesso.", IDRequisicao = req, PessoaID = "P" + Numero(b, "id") });
        }

        // nomeCompleto: documentation files are named with their extension (served by that name); GTO files without it.
        IResult Anexar(string lista, Pedido p, string chave, JsonNode valor, bool nomeCompleto, string mensagem)
        {
            if (Bytes(p.Campo("arquivoConteudo")) == null) return Erro("Arquivo inválido.");
            int id = Objetos("arquivos").Concat(Objetos("arquivosGTO")).Select(a => Numero(a, "id")).DefaultIfEmpty().Max() + 1;
            var ext = "." + (p.Campo("arquivoExtensao") ?? "").TrimStart('.').ToLowerInvariant();
            var a = new JsonObject
            {
                ["id"] = id, [chave] = valor, ["nome"] = $"{id}_{Path.GetFileName(p.Campo("arquivoNome") ?? "")}" + (nomeCompleto ? ext : ""),
                ["extensao"] = ext, ["conteudo"] = p.Campo("arquivoConteudo")
            };
            Lista(lista).Add(a);
            return Resposta(Arquivo(a), mensagem);
        }

        IResult NotaFiscal(Pedido p)
        {
            int lote = p.CampoInteiro("lote"), lf = p.CampoInteiro("loteFinanceiro");
            var alvo = lote > 0 ? Objetos("lotes").FirstOrDefault(l => Numero(l, "lote") == lote) : Financeiro(lf);
            if (alvo == null || Numero(alvo, "dentista") != p.sessao.dentista || Numero(alvo, "filial") != p.CampoInteiro("filial")) return Erro("Lote não encontrado.");
            var ext = "." + (p.Campo("arquivoExtensao") ?? "").TrimStart('.').ToLowerInvariant();
            if (Bytes(p.Campo("arquivoConteudo")) == null || !new[] { ".pdf", ".jpg", ".jpeg", ".png" }.Contains(ext)) return Erro("Arquivo inválido: envie um PDF ou uma imagem.");
            alvo["notaFiscal"] = Path.GetFileName(p.Campo("arquivoNome") ?? "") + ext;
            alvo["notaFiscalConteudo"] = p.Campo("arquivoConteudo");
            return Resposta(null, "Nota fiscal enviada com sucesso.");
        }

        // Needs only that a token is sent; the GTO must be printable (impressao).
        IResult GeraGto(Pedido p)
        {
            if (string.IsNullOrEmpty(p.Consulta("token"))) return Results.Unauthorized();
            var ds = Objetos("documentacao").Where(d => Texto(d, "gto") == p.Consulta("gto") && Verdadeiro(d, "impressao")
                && (string.IsNullOrEmpty(p.Consulta("dependente")) || Numero(d, "dependenteId").ToString() == p.Consulta("dependente"))
                && (string.IsNullOrEmpty(p.Consulta("dentista")) || Numero(d, "dentistaId").ToString() == p.Consulta("dentista"))).ToList();
            if (ds.Count == 0) return Results.NotFound();
            var b = Beneficiario(Numero(ds[0], "dependenteId"));
            var linhas = new List<string>
            {
                "GUIA DE TRATAMENTO ODONTOLÓGICO - GTO " + p.Consulta("gto"), "",
                $"Paciente: {Texto(b, "nome")}   Carteira: {Texto(b, "carteira")}", $"Dentista: {Texto(Dentista(Numero(ds[0], "dentistaId")), "nmEmpregado")}",
                $"Clínica: {Texto(Filial(Numero(ds[0], "filial")), "nome")}", "", "Procedimentos:"
            };
            linhas.AddRange(ds.Select(d => $"{Data(d, "dia")}   {Texto(d, "nome")}   {Moeda(Valor(d, "valor"))}"));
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
            var dv = Digitos(v);
            var bs = Objetos("beneficiarios").ToList();
            Func<JsonObject, bool> f = (tipo ?? "").Trim().ToUpperInvariant() switch
            {
                "CPF ASSOCIADO" => b => bs.Any(t => Titular(t) && dv != "" && Digitos(Texto(t, "cpf")) == dv && Numero(t, "cd_associado") == Numero(b, "cd_associado")),
                "CPF DEPENDENTE" => b => dv != "" && Digitos(Texto(b, "cpf")) == dv,
                "CARTEIRA" => b => dv != "" && Digitos(Texto(b, "carteira")) == dv,
                "NOME" => b => v != "" && Texto(b, "nome").Contains(v, StringComparison.OrdinalIgnoreCase),
                "ID DEPENDENTE" => b => Numero(b, "id").ToString() == v,
                _ => null
            };
            return f == null ? null : bs.Where(f).ToList();
        }

        // A clinic sees its clinics' procedures; a dentist those of his own registrations there.
        IEnumerable<JsonObject> Documentos(Sessao sessao) => Objetos("documentacao").Where(d => Ids(sessao.usuario, "filiais").Contains(Numero(d, "filial")) && (Verdadeiro(sessao.usuario, "isClinica") || Proprio(sessao, Dentista(Numero(d, "dentistaId")))));
        bool Gto(Sessao sessao, string gto) => !string.IsNullOrWhiteSpace(gto) && Documentos(sessao).Any(d => Texto(d, "gto") == gto.Trim());
        object Documento(JsonObject d) => new
        {
            sequencial = Numero(d, "sequencial"), gto = Texto(d, "gto"), nome = Texto(d, "nome"), dependenteId = Numero(d, "dependenteId"), dependenteNome = Texto(Beneficiario(Numero(d, "dependenteId")), "nome"),
            dentistaId = Numero(d, "dentistaId"), dentistaNome = Texto(Dentista(Numero(d, "dentistaId")), "nmEmpregado"), data = Data(d, "dia"), impressao = Verdadeiro(d, "impressao"), upload = Verdadeiro(d, "upload")
        };
        static object Arquivo(JsonObject a) => new { id = Numero(a, "id"), nome = Texto(a, "nome"), extensao = Texto(a, "extensao") };

        // Productivity belongs to the session's dentist at a clinic of the user.
        IEnumerable<JsonObject> Procedimentos(Sessao sessao, int clinica) => Objetos("documentacao").Where(d => Numero(d, "filial") == clinica && Numero(d, "dentistaId") == sessao.dentista && Ids(sessao.usuario, "filiais").Contains(clinica));
        IEnumerable<JsonObject> Lotes(Sessao sessao, string lista, int clinica) => Objetos(lista).Where(l => Numero(l, "filial") == clinica && Numero(l, "dentista") == sessao.dentista && Ids(sessao.usuario, "filiais").Contains(clinica));
        List<JsonObject> DoLote(int lote) => Objetos("documentacao").Where(d => Numero(d, "lote") == lote).ToList();
        JsonObject Financeiro(int loteFinanceiro) => Objetos("financeiros").FirstOrDefault(f => Numero(f, "loteFinanceiro") == loteFinanceiro);
        // A procedure without a date ("dia") in the data is sent with an empty date.
        object Item(JsonObject d) => new { id = Numero(d, "sequencial"), data = d["dia"] == null ? "" : Data(d, "dia"), valorFormatado = Moeda(Valor(d, "valor")), servico = Texto(d, "nome"), associado = Texto(Beneficiario(Numero(d, "dependenteId")), "nome") };

        IEnumerable<JsonObject> Chamados(Sessao sessao) => Objetos("chamados").Where(c => Texto(c, "usuario") == Texto(sessao.usuario, "usuario"));
        static object Chamado(JsonObject c) => new
        {
            id = Numero(c, "id"), protocolo = Texto(c, "protocolo"), data = Texto(c, "data"), situacao = Texto(c, "situacao"), cor = Texto(c, "cor"), assunto = Texto(c, "assunto"), assuntoDetalhado = Texto(c, "assuntoDetalhado")
        };
        static JsonObject Mensagem(Sessao sessao, string texto) => new() { ["data"] = Agora(), ["responsavel"] = Texto(sessao.usuario, "nome"), ["mensagem"] = texto };

        List<JsonObject> Filiais(JsonObject usuario) => Ids(usuario, "filiais").Select(Filial).Where(f => f != null).ToList();
        JsonObject Filial(int id) => Objetos("filiais").FirstOrDefault(f => Numero(f, "id") == id);
        JsonObject Dentista(int id) => Objetos("dentistas").FirstOrDefault(d => Numero(d, "cdFuncionario") == id);
        JsonObject Beneficiario(int id) => Objetos("beneficiarios").FirstOrDefault(b => Numero(b, "id") == id);
        static bool Titular(JsonObject b) => Texto(b, "parentesco") == "TITULAR";
        static bool Proprio(Sessao sessao, JsonObject d) => Verdadeiro(sessao.usuario, "isClinica") || d != null && Digitos(Texto(d, "cpf")) == Digitos(Texto(sessao.usuario, "cpf"));

        JsonArray Lista(string chave) => dados[chave].AsArray();
        IEnumerable<JsonObject> Objetos(string chave) => Lista(chave).Select(n => n.AsObject());
        static IEnumerable<int> Ids(JsonNode objeto, string chave) => objeto?[chave]?.AsArray().Select(n => int.Parse(n.ToJsonString())) ?? Enumerable.Empty<int>();
        static string Texto(JsonNode no) => no == null ? null : no.GetValueKind() == JsonValueKind.String ? no.GetValue<string>() : no.ToJsonString();
        static string Texto(JsonNode objeto, string chave) => Texto(objeto?[chave]);
        static int Numero(JsonNode objeto, string chave) => int.TryParse(Texto(objeto, chave), out var i) ? i : 0;
        static decimal Valor(JsonNode objeto, string chave) => decimal.TryParse(Texto(objeto, chave), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
        static bool Verdadeiro(JsonNode objeto, string chave) => Texto(objeto, chave) == "true";
        static string Digitos(string texto) => new((texto ?? "").Where(char.IsDigit).ToArray());
        // Dates in the data file are days counted from the day the server starts.
        DateTime Dia(JsonNode objeto, string chave) => hoje.AddDays(Numero(objeto, chave));
        string Data(JsonNode objeto, string chave) => Dia(objeto, chave).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        static string Agora() => DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        static string Moeda(decimal valor) => "R$ " + valor.ToString("#,0.00", new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." });
        static byte[] Bytes(string b64) { try { var b = Convert.FromBase64String(b64 ?? ""); return b.Length > 0 ? b : null; } catch (FormatException) { return null; } }
        static string Tipo(string ext) => ext?.TrimStart('.').ToLowerInvariant() switch
        {
            "pdf" => "application/pdf", "png" => "image/png", "jpg" or "jpeg" => "image/jpeg", "txt" => "text/plain; charset=utf-8", _ => "application/octet-stream"
        };

        static IResult Json(object objeto, int status = 200) => Results.Text(JsonSerializer.Serialize(objeto, opcoesJson), "application/json; charset=utf-8", null, status);
        static IResult Resposta(object conteudo, string mensagem = "", string titulo = null) => Json(new { verdadeiro = true, mensagem, titulo, retornoTipo = "Data", conteudo });
        static IResult Erro(string mensagem, int status = 200) => Json(new { verdadeiro = false, mensagem, titulo = (string)null, retornoTipo = "Data", conteudo = (object)null }, status);
    }
}
