/*
 * Builds the login page, hands the page to its view model and, when asked, starts logging in at
 * once with the given credentials.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    /// <summary>
    /// Default login page, used when the app configures none of its own.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagLogin : ContentPage
    {
        LoginViewModel loginViewModel;

        public PagLogin() : this("", "", false)
        {
        }

        public PagLogin(string login, string senha, bool logar)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            loginViewModel = (LoginViewModel)BindingContext;
            // Must be set before OnAutenticar, which shows its alerts through this page.
            loginViewModel.pagina = this;
            loginViewModel.Login = login;
            loginViewModel.Senha = senha;
            // OnAutenticar is async void, so the constructor returns before the login finishes.
            if (logar)
                loginViewModel.OnAutenticar();
        }
    }
}
