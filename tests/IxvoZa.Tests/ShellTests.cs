/*
 * Exercises the app shell against the local portal: the page start-up picks from the stored
 * session, login by CPF or CNPJ with attempt counting and lock-out, password reset and change,
 * logout, the inactivity timeout, menu, icons and banner, and switching dentist or clinic.
 * Ambiente.Iniciar starts the portal, optionally editing its data first. Entrar logs in, Abrir
 * restarts the app on whatever session BaseApp kept, and Confirmar checks and answers the shown
 * alert. Portal and Login call the portal over HTTP, separately from the app, to prove that tokens
 * and passwords changed there.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxvoZa.Core.Services;
using IxvoZa.Host;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;
using Xunit;
using PagLogin = Dentista.LORVIREN.Pages.PagLogin;

namespace IxvoZa.Tests
{
    // Start-up, log in, passwords, log out, inactivity, menu and home, switch dentist and clinic.
    public class ShellTests
    {
        /// <summary>
        /// Cpf and Cnpj both log the seeded clinic user in with Senha, and Joao is a dentist's
        /// login. Invalido and Inativo are alert texts, with the title and message joined by a
        /// newline.
        /// </summary>
        const string Cpf = "52998224725", Cnpj = "11222333000181", Senha = "Centro@2024", Joao = "11144477735",
            Invalido = "Erro\nLogin ou senha inválidos.", Inativo = "Usuário desconectado por inatividade\nFavor fazer o login novamente.";

        // Asks the portal directly, as a later call of the app would.
        static string Portal(string caminho) => new HttpClient().PostAsync(Environment.GetEnvironmentVariable("IXVOZA_PORTAL")
            + "/mobile/Dentista.svc" + caminho, null).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// The token is the base64 of login:senha, URL-escaped because base64 output can contain
        /// '+', '/' and '='.
        /// </summary>
        static string Login(string login, string senha) => Portal("/loginMobile?token=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + senha))));

        // Whether each text is on the page shown.
        static void Ve(Aparelho app, bool ve, params string[] textos)
        {
            // The texts are read once inside Executar. Each text that is wrongly present or absent
            // fails with itself as the message.
            var t = app.Executar(() => app.Elementos().Select(Aparelho.Texto).ToList());
            foreach (var x in textos) Assert.True(t.Contains(x) == ve, x);
        }

        static void NoMenu(Aparelho app, string item)
        {
            if (!(app.Pagina is PagMenu)) app.Menu();
            app.Tocar(item);
        }

        [Fact]
        public async Task InicioEscolhePaginaPelaSessaoEMenuPelasConfiguracoes()
        {
            using var a = await Ambiente.Iniciar(d =>
            {
                foreach (var k in new[] { "ExibeUtilitariosAppDentista", "ExibeIconesPagInicialAppDentista", "ExibeBannerAppDentista" }) d["configuracoes"][k] = false;
            });
            // With no stored session, start-up shows PagLogin.
            Assert.IsType<PagLogin>(a.app.Pagina);
            a.Entrar(Joao, "Dentista@1");
            var token = BaseApp.usuarioLogado.tokenSessao;
            // After this dentist's login, a restart ends on PagLogin with no user, and the portal
            // no longer recognises the old token. The clinic's login below survives a restart.
            await a.Abrir();
            Assert.IsType<PagLogin>(a.app.Pagina);
            Assert.Null(BaseApp.usuarioLogado);
            Assert.Contains("Usuário não reconhecido.", Portal("/filial?token=" + token));

            a.Entrar(Cpf, Senha);
            await a.Abrir();
            // The kept clinic session opens PagMaster, with PagInicial in its detail.
            var mestre = Assert.IsType<PagMaster>(a.app.App.MainPage);
            Assert.IsType<PagInicial>(((NavigationPage)mestre.Detail).CurrentPage);
            Assert.Equal("clinica.centro", BaseApp.usuarioLogado.usuario);
            Ve(a.app, false, "UTILITÁRIOS");
            a.app.Menu();
            // With utilities, icons and banner all switched off, the page shown after Menu() has
            // no elements.
            Assert.Empty(a.app.Elementos());
            // Without icons or banner on the home page a menu page replaces the detail.
            NoMenu(a.app, "CAIXA DE ENTRADA");
            Assert.IsType<PagCaixaEntrada>(((NavigationPage)mestre.Detail).RootPage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task LoginPorCpfOuCnpjConformeConfiguracoes(bool ligado)
        {
            using var a = await Ambiente.Iniciar(d =>
            {
                d["configuracoes"]["LoginCNPJ"] = ligado;
                d["configuracoes"]["BloqueioLoginPorExcessoDeTentativas"] = ligado;
                // Its login token has a '+', which must reach the server escaped.
                d["usuarios"][0]["senha"] = "Centro@2024>";
            });
            // LoginCNPJ decides whether the CNPJ field shows. The lock-out setting decides whether
            // the remaining attempts are shown.
            Ve(a.app, ligado, "CNPJ");
            a.Entrar(Cpf, "Errada@1");
            a.Confirmar(Invalido);
            Ve(a.app, ligado, "2 tentativas restantes.");
            a.Entrar(ligado ? Cnpj : Cpf, "Centro@2024>");
            Assert.IsType<PagMaster>(a.app.App.MainPage);
            Assert.Equal("clinica.centro", BaseApp.usuarioLogado.usuario);
        }

        [Fact]
        public async Task EsqueciMinhaSenhaGeraNovaSenha()
        {
            using var a = await Ambiente.Iniciar();
            a.app.Tocar("Esqueci minha senha");
            Assert.IsType<PagEsqueciMinhaSenha>(a.app.Pagina);
            a.app.Tocar("GERAR NOVA SENHA");
            a.Confirmar("Erro\nO Campo CPF deve ser preenchido.", "Ok");
            a.app.Preencher(a.app.Elementos().OfType<Entry>().Single(), Cpf);
            // The captured console output of this tap holds the e-mail carrying the new password.
            var email = Ambiente.Console(() => a.app.Tocar("GERAR NOVA SENHA"));
            a.Confirmar("Nova senha enviada\nUma nova senha foi enviada para o e-mail c******@odontocentro.example.", "Ok");
            Assert.IsType<PagLogin>(a.app.Pagina);
            a.Entrar(Cpf, Senha);
            // Generating a new password makes the old one stop working.
            a.Confirmar(Invalido);
            // The new password is the first run of non-space characters after the e-mail's fixed
            // phrase.
            a.Entrar(Cpf, Regex.Match(email, "sua nova senha de acesso é (\\S+)").Groups[1].Value);
            Assert.IsType<PagMaster>(a.app.App.MainPage);
        }

        [Fact]
        public async Task AlterarSenhaPeloMenu()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Cpf, Senha);
            NoMenu(a.app, "ALTERAR SENHA");
            Assert.IsType<PagTrocarSenha>(a.app.Pagina);
            // A password whose encrypted form has a '+', which must reach the server unchanged.
            var nova = Enumerable.Range(0, 100).Select(i => $"Sorriso@{i}").First(s => Criptografia.EncriptarInterno(s).Contains('+'));
            a.app.Preencher("Senha Atual", Senha);
            a.app.Preencher("Nova Senha", nova);
            a.app.Preencher("Confirmar Nova Senha", nova);
            a.app.Tocar("Alterar Senha");
            a.Confirmar("Senha alterada com sucesso", "Ok");
            Assert.IsType<PagMaster>(a.app.App.MainPage);
            // Logging in directly at the portal proves the new password was stored and the old one
            // replaced.
            Assert.Contains("\"verdadeiro\":true", Login(Cpf, nova));
            Assert.Contains("Login ou senha inválidos.", Login(Cpf, Senha));
        }

        [Fact]
        public async Task SairPedeConfirmacao()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Cpf, Senha);
            var token = BaseApp.usuarioLogado.tokenSessao;
            a.app.Menu();
            // The home page's settings icon leads to the same logout confirmation.
            a.app.Tocar("ic_settings_black_24dp");
            a.Confirmar("Deseja realmente sair do aplicativo?", "Não");
            Assert.IsType<PagInicial>(a.app.Pagina);
            NoMenu(a.app, "SAIR");
            a.Confirmar("Deseja realmente sair do aplicativo?", "Sim");
            Assert.IsType<PagLogin>(a.app.Pagina);
            // Logout also ends the session on the portal, and a restart then stays on PagLogin.
            Assert.Contains("Usuário não reconhecido.", Portal("/filial?token=" + token));
            await a.Abrir();
            Assert.IsType<PagLogin>(a.app.Pagina);
        }

        [Fact]
        public async Task MenuIconesEBanner()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Cpf, Senha);
            Ve(a.app, true, "UTILITÁRIOS");
            NoMenu(a.app, "CAIXA DE ENTRADA");
            Assert.IsType<PagCaixaEntrada>(a.app.Pagina);
            a.app.Voltar();
            a.app.Tocar("ic_done_all_black_24dp");
            Assert.IsType<PagChamados>(a.app.Pagina);
            a.app.Voltar();
            // The first banner image opens its URL in the browser.
            Assert.Contains("[Browser] https://www.example.com/campanha", Ambiente.Console(() => a.app.Tocar(a.app.Elementos().OfType<Image>().Single())));
            // The right arrow shows the second banner, which has no url.
            a.app.Tocar(a.app.Elementos().OfType<PanCardView.Controls.RightArrowControl>().Single());
            Assert.DoesNotContain("[Browser]", Ambiente.Console(() => a.app.Tocar(a.app.Elementos().OfType<Image>().Single())));
        }

        [Fact]
        public async Task TrocarDentistaDaClinica()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Cpf, Senha);
            var token = BaseApp.usuarioLogado.tokenSessao;
            NoMenu(a.app, "TROCAR DENTISTA");
            // Switching dentist asks through an action sheet of id - name entries.
            Assert.Equal("Por favor, informe o dentista", a.app.Alerta);
            a.app.Responder("102 - ANA PAULA MOREIRA");
            a.Confirmar("Sucesso\nDentista alterado com sucesso");
            Ve(a.app, true, "ANA PAULA MOREIRA");
            // The portal's own buscaDentista answer for the same token reflects the switch.
            Assert.Contains("ANA PAULA MOREIRA", Portal("/buscaDentista?token=" + token));
            // The same from the home page's icon.
            a.app.Menu();
            a.app.Tocar("baseline_refresh_black");
            a.app.Responder("104 - BEATRIZ SANTOS");
            a.Confirmar("Sucesso\nDentista alterado com sucesso");
            // codigoUsuario follows the chosen dentist's id.
            Assert.Equal(104, BaseApp.usuarioLogado.codigoUsuario);
            Ve(a.app, true, "BEATRIZ SANTOS");
            Assert.Contains("BEATRIZ SANTOS", Portal("/buscaDentista?token=" + token));
        }

        [Fact]
        public async Task TrocarClinicaDoDentista()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Joao, "Dentista@1");
            // ELEGIBILIDADE shows for the first clinic and is hidden for the second, so the menu
            // depends on the clinic chosen.
            Ve(a.app, true, "CLÍNICA ODONTO CENTRO", "ELEGIBILIDADE");
            a.app.Tocar("TROCAR CLÍNICA");
            Assert.Equal("Por favor, Informe a clínica", a.app.Alerta);
            a.app.Responder("2 - CLÍNICA SORRIR NORTE");
            a.Confirmar("Sucesso\nClínica alterada com sucesso");
            Ve(a.app, true, "CLÍNICA SORRIR NORTE");
            Ve(a.app, false, "ELEGIBILIDADE");
            // The logged-in user stays the same dentist after the switch.
            Assert.Equal("joao.silva", BaseApp.usuarioLogado.usuario);
            // Back to the first one from the home page's icon.
            a.app.Menu();
            a.app.Tocar("baseline_refresh_black");
            a.app.Responder("1 - CLÍNICA ODONTO CENTRO");
            a.Confirmar("Sucesso\nClínica alterada com sucesso");
            Ve(a.app, true, "CLÍNICA ODONTO CENTRO", "ELEGIBILIDADE");
            Assert.Equal(1, BaseApp.filialAtual.id);
            Assert.Equal("joao.silva", BaseApp.usuarioLogado.usuario);
            // The library page's switch: the chosen clinic becomes the session's, the user keeps its flag and role.
            a.app.Menu();
            // The library's PagTrocarClinica is pushed without awaiting. Esperar is called before
            // its sheet is answered.
            a.app.Executar(() => { _ = a.app.Pagina.Navigation.PushAsync(new PagTrocarClinica()); });
            a.app.Esperar();
            a.app.Responder("2 - CLÍNICA SORRIR NORTE");
            a.Confirmar("Sucesso\nClínica alterada com sucesso");
            Assert.Equal(2, BaseApp.filialAtual.id);
            Assert.Equal((false, 32), (BaseApp.usuarioLogado.isClinica, BaseApp.usuarioLogado.cdCargo));
        }

        // Rules the jobs rest on.

        [Fact]
        public async Task BloqueioPorTentativasEExpiracao()
        {
            // The lock-out length comes from the setting, 7 minutes here, and the third wrong
            // password triggers it.
            using var a = await Ambiente.Iniciar(d => d["configuracoes"]["QtdMinutosBloqueioLoginPorExcessoDeTentativas"] = 7);
            for (int i = 0; i < 2; i++)
            {
                a.Entrar(Cpf, "Errada@1");
                a.Confirmar(Invalido);
            }
            // Three attempts are allowed, so after two failures one remains.
            Ve(a.app, true, "1 tentativas restantes.");
            a.Entrar(Cpf, "Errada@1");
            a.Confirmar(Invalido + "\nLogin bloqueado por 7 minutos.");
            // dataBloqueio is when the lock ends, about now plus 7 minutes, checked within a
            // 0.1-minute window.
            Assert.InRange((BaseApp.tentativaLogin.Single().dataBloqueio.Value - DateTime.Now).TotalMinutes, 6.9, 7);
            a.Entrar(Cpf, Senha);
            Assert.StartsWith("Erro\nLogin bloqueado por excesso de tentativas. Tente novamente após ", a.app.Alerta);
            a.app.Responder("OK");

            // Once the lock-out is over the count starts again, and a good login clears it.
            var t = BaseApp.tentativaLogin;
            // Setting dataBloqueio one second in the past ends the lock. The edited list is then
            // assigned back to BaseApp.tentativaLogin.
            t[0].dataBloqueio = DateTime.Now.AddSeconds(-1);
            BaseApp.tentativaLogin = t;
            a.Entrar(Cpf, "Errada@1");
            a.Confirmar(Invalido);
            Ve(a.app, true, "2 tentativas restantes.");
            a.Entrar(Cpf, Senha);
            Assert.IsType<PagMaster>(a.app.App.MainPage);
            Assert.Empty(BaseApp.tentativaLogin);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SenhaForteSoQuandoConfigurada(bool forte)
        {
            using var a = await Ambiente.Iniciar(d => d["configuracoes"]["SolicitaSenhaForte"] = forte);
            a.Entrar(Cpf, Senha);
            NoMenu(a.app, "ALTERAR SENHA");
            // The requirements text shows only when SolicitaSenhaForte is on. It is matched
            // exactly, CR LF line breaks and trailing spaces included.
            Ve(a.app, forte, "A nova senha deve conter no mínimo 8 caracteres, dos quais: \r\n - Pelo menos uma letra minúscula. \r\n - Pelo menos uma letra maiúscula. "
                + "\r\n - Pelo menos um número. \r\n - Pelo menos um caractere especial.");
            a.app.Preencher("Senha Atual", Senha);
            // Short; no capital; no small letter; no digit; no special character.
            foreach (var fraca in new[] { "Ab1@xyz", "abcd123@", "ABCD123@", "Abcdefg@", "Abcd1234" })
            {
                a.app.Preencher("Nova Senha", fraca);
                a.app.Preencher("Confirmar Nova Senha", fraca);
                a.app.Tocar("Alterar Senha");
                a.Confirmar(forte ? "A nova senha não atende aos requisitos mínimos de segurança mencionados\nFavor alterar e tentar novamente" : "Senha alterada com sucesso", "Ok");
                // Without the setting, the first weak password is accepted and becomes the
                // password, so the loop stops there.
                if (!forte) return;
            }
        }

        // minutos: the setting (null or 0: the default of 30); ausencia: minutes asleep.
        [Theory]
        [InlineData(true, 5, 6, true)]
        [InlineData(true, 0, 29, false)]
        [InlineData(true, null, 31, true)]
        [InlineData(false, 5, 60, false)]
        public async Task MinutosDeInatividade(bool ativo, int? minutos, int ausencia, bool desconecta)
        {
            // Cases: 6 minutes away with a limit of 5 logs out; 29 under the default 30 does not;
            // 31 over it does; with the feature off, even 60 does not.
            using var a = await Ambiente.Iniciar(d =>
            {
                d["configuracoes"]["DesconectaUsuarioPorInatividdeAppDentista"] = ativo;
                d["configuracoes"]["QtdMinutosExpiracaoPorInatividadeAppDentista"] = minutos;
            });
            a.Entrar(Cpf, Senha);
            a.app.Dormir();
            // Moves the moment the app went idle to ausencia minutes ago, before the app wakes.
            BaseApp.DataHoraInatividade = DateTime.Now.AddMinutes(-ausencia);
            a.app.Acordar();
            Assert.Equal(desconecta, a.app.Alerta == Inativo);
            Assert.Equal(desconecta, BaseApp.usuarioLogado == null);
        }

        [Fact]
        public async Task ClinicaRepetidaContaUmaVez()
        {
            // The dentist's clinic list holds clinic 1 twice. Counted once it is a single clinic,
            // so neither the switch entry nor the clinic label shows.
            using var a = await Ambiente.Iniciar(d => d["usuarios"][2]["filiais"] = new JsonArray(1, 1));
            a.Entrar(Joao, "Dentista@1");
            Ve(a.app, false, "TROCAR CLÍNICA", "CLÍNICA:");
        }

        [Fact]
        public async Task InicioSoDescartaSessaoNaoReconhecida()
        {
            using var a = await Ambiente.Iniciar();
            a.Entrar(Cpf, Senha);
            // The session is ended on the portal without the app knowing, so start-up finds the
            // stored token unrecognised and drops it with no alert.
            Portal("/desconectar?token=" + BaseApp.usuarioLogado.tokenSessao);
            await a.Abrir();
            Assert.IsType<PagLogin>(a.app.Pagina);
            Assert.Null(a.app.Alerta);
            Assert.Null(BaseApp.usuarioLogado);

            // Any other failure keeps the session and is retried, then the app closes.
            a.Entrar(Cpf, Senha);
            // With the portal stopped, every start-up request fails.
            await a.portal.StopAsync();
            await a.Abrir();
            a.Confirmar("Erro\nOcorreu um erro ao tentar iniciar o aplicativo. Verifique sua internet e tente mais tarde.");
            Assert.NotNull(BaseApp.usuarioLogado);
            Assert.True(a.app.Fechado);

            // With nobody logged in, a first attempt that fails and a later one that succeeds start the app.
            BaseApp.usuarioLogado = null;
            // A new portal on the same address and data file starts 1.5 seconds later in the
            // background. Abrir's first try fails, and a retry finds it running.
            _ = Task.Delay(1500).ContinueWith(_ => (a.portal = IxvoZa.Portal.Servidor.Criar(Environment.GetEnvironmentVariable("IXVOZA_PORTAL"), Path.Combine(a.pasta, "dados.json"))).StartAsync());
            await a.Abrir();
            // No alert appears: the failed first attempt is retried without telling the user.
            Assert.Null(a.app.Alerta);
            Assert.IsType<PagLogin>(a.app.Pagina);
        }
    }
}
