/*
 * Logs a user in from start to finish. It cleans and checks the typed login, refuses a login that
 * is still locked out, calls the authentication API and, on failure, updates the per-login attempt
 * count that BaseApp keeps between attempts. After a success it takes the first branch, loads the
 * dentist list for clinics, stamps the branch data on the user, stores the user in BaseApp and
 * opens the logged-in page. Every failure ends as an alert on pagina, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for the login page: authenticates by CPF or CNPJ, counts failed attempts when
    /// the settings ask for a lock-out, loads the user's branch, then opens the first page.
    /// </summary>
    public class LoginViewModel : PageViewModel
    {
        /// <summary>
        /// The number of failed logins allowed before a lock-out starts.
        /// </summary>
        public const int maximoTentativas = 3;

        private string login;
        public string Login
        {
            get { return login; }
            set { login = value; OnPropertyChanged("Login"); }
        }

        private string loginCNPJ;
        public string LoginCNPJ
        {
            get { return loginCNPJ; }
            set { loginCNPJ = value; OnPropertyChanged("LoginCNPJ"); }
        }

        private string senha;
        public string Senha
        {
            get { return senha; }
            set { senha = value; OnPropertyChanged("Senha"); }
        }

        /// <summary>
        /// Chooses which field is read as the login: Login when true, LoginCNPJ when false.
        /// </summary>
        public bool IsCPF { get; set; } = true;
        public bool IsLoginCNPJ { get; set; }

        private bool isLblTentativas;
        public bool IsLblTentativas
        {
            get { return isLblTentativas; }
            set { isLblTentativas = value; OnPropertyChanged("IsLblTentativas"); }
        }

        private int tentativasRestantes;
        public int TentativasRestantes
        {
            get { return tentativasRestantes; }
            set { tentativasRestantes = value; OnPropertyChanged("TentativasRestantes"); }
        }
        public ICommand Autenticar { get; set; }

        public LoginViewModel() : base()
        {
            IsLoginCNPJ = BaseApp.configuracoes?.ConfigApp?.LoginCNPJ ?? false;
            Autenticar = new Command(OnAutenticar);
        }

        public async void OnAutenticar()
        {
            try
            {
                ExibirCaixaProcessamento();
                // Keeps digits only, so "123.456.789-09" becomes "12345678909" and masked and
                // plain input give the same key.
                var usuarioLogin = Regex.Replace((IsCPF ? Login : LoginCNPJ) ?? "", "[^0-9]", "");
                if (string.IsNullOrEmpty(usuarioLogin) || string.IsNullOrEmpty(Senha))
                    throw new Exception(IsCPF ? "Informe o CPF e a senha." : "Informe o CNPJ e a senha.");

                var configuracoes = BaseApp.configuracoes;
                bool bloqueio = configuracoes.ConfigApp.BloqueioLoginPorExcessoDeTentativas == true;
                // Changes are written back to BaseApp only on a failure, or after a success
                // removes an entry.
                var tentativas = BaseApp.tentativaLogin ?? new List<TentativaLogin>();
                var tentativa = tentativas.FirstOrDefault(x => x.login == usuarioLogin);
                // The lifted comparison is false when there is no entry or no lock date, so only a
                // lock that ends in the future blocks the login.
                if (bloqueio && tentativa?.dataBloqueio > DateTime.Now)
                    throw new Exception($"Login bloqueado por excesso de tentativas. Tente novamente após {tentativa.dataBloqueio:HH:mm}.");

                Usuario usuario;
                try
                {
                    // Without lock-out, the catch filter below does not match, so an error here
                    // reaches the outer catch unchanged.
                    usuario = await new APIAutenticacao().autenticarUsuario(usuarioLogin, Senha);
                }
                catch (Exception ex) when (bloqueio)
                {
                    if (tentativa == null)
                        tentativas.Add(tentativa = new TentativaLogin { login = usuarioLogin });
                    tentativa.quantidade++;
                    // Any finished lock is cleared here, so only the branch below can set a new
                    // one.
                    tentativa.dataBloqueio = null;
                    var mensagem = ex.Message;
                    // With 3 allowed, the first failure leaves 2 remaining and shows the label.
                    // The third failure resets the count, sets the lock and shows 3 remaining with
                    // the label hidden.
                    if (tentativa.quantidade >= maximoTentativas)
                    {
                        // The count starts again once the lock-out is over.
                        tentativa.quantidade = 0;
                        tentativa.dataBloqueio = DateTime.Now.AddMinutes(configuracoes.ConfigApp.QtdMinutosBloqueioLoginPorExcessoDeTentativas.GetValueOrDefault());
                        mensagem += $"\nLogin bloqueado por {configuracoes.ConfigApp.QtdMinutosBloqueioLoginPorExcessoDeTentativas.GetValueOrDefault()} minutos.";
                    }
                    BaseApp.tentativaLogin = tentativas;
                    TentativasRestantes = maximoTentativas - tentativa.quantidade;
                    IsLblTentativas = tentativa.quantidade > 0;
                    throw new Exception(mensagem);
                }
                // A success forgets this login's failures.
                if (tentativa != null)
                {
                    tentativas.Remove(tentativa);
                    BaseApp.tentativaLogin = tentativas;
                }
                IsLblTentativas = false;

                var apiFilial = new ApiFilial();
                var filiais = await apiFilial.filialsUsuarioLogado(usuario.tokenSessao);
                // Only the first branch is used; an empty or null list stops the login here.
                var filial = filiais?.FirstOrDefault() ?? throw new Exception("Nenhuma Clínica encontrada.");
                BaseApp.filialAtual = filial;

                // A clinic switches among its dentists, so their list is kept with the session.
                List<Usuario> funcionarios = new();
                // Each registration becomes a Usuario that holds only a name, a code and a job
                // code.
                if (usuario.isClinica || configuracoes.MultiplosCadastrosAppDentista)
                {
                    var cadastros = await new APIDentista().BuscaCadastrosDentista(usuario.tokenSessao, filial.id, true);
                    cadastros?.ForEach(x => funcionarios.Add(new Usuario { nome = x.nmEmpregado, codigoUsuario = x.cdFuncionario, cdCargo = x.cdCargo }));
                }
                // Stored even when empty, replacing any list from an earlier session.
                BaseApp.listaFuncionarios = funcionarios;

                usuario.codigoFilial = filial.id;
                usuario.nomeFilial = filial.nome;
                // filiais is not null here, since an empty or null list threw above.
                usuario.trocaFilial = filiais.Count > 1;
                if (configuracoes.ConfigApp.ExibeElegibilidadeAppDentista)
                    usuario.biometriaFacialFilial = await apiFilial.biometriaFacial(filial.id, usuario.tokenSessao);
                BaseApp.usuarioLogado = usuario;
                BaseApp.exibirPaginaUsuarioLogado();
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }
    }
}
