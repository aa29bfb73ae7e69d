/*
 * Password-change page: each constructor builds a TrocaSenhaViewModel, makes it the binding
 * context, hands it this page through pagina and sets its ReLogar flag. The constructors differ
 * only in where the CPF comes from (the logged-in user or an argument), whether a password is
 * passed to the view model, and whether esqueceuSenha is set.
 */
using IxvoZa.Planos.Dentista.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PagTrocarSenha : ContentPage
	{
		TrocaSenhaViewModel TrocaSenhaViewModel;
        /// <summary>
        /// A call with no arguments binds here, because C# prefers the overload that fills in no
        /// default parameters.
        /// </summary>
        public PagTrocarSenha ()
		{
			InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            // Requires BaseApp.usuarioLogado to be set before the page is built.
            BindingContext = TrocaSenhaViewModel = new TrocaSenhaViewModel(BaseApp.usuarioLogado.cpf);
            TrocaSenhaViewModel.pagina = this;
            TrocaSenhaViewModel.ReLogar = false;
		}

        public PagTrocarSenha(bool reLogar = false)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = TrocaSenhaViewModel = new TrocaSenhaViewModel(BaseApp.usuarioLogado.cpf);
            TrocaSenhaViewModel.pagina = this;
            TrocaSenhaViewModel.ReLogar = reLogar;
        }

        public PagTrocarSenha(string cpf = "", bool reLogar = false)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = TrocaSenhaViewModel = new TrocaSenhaViewModel(cpf);
            TrocaSenhaViewModel.pagina = this;
            TrocaSenhaViewModel.ReLogar = reLogar;
        }

        public PagTrocarSenha(string cpf = "", string senha = "", bool reLogar = false, bool esqueceuSenha = false)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = TrocaSenhaViewModel = new TrocaSenhaViewModel(cpf, senha);
            TrocaSenhaViewModel.pagina = this;
            TrocaSenhaViewModel.ReLogar = reLogar;
            // Only this overload sets esqueceuSenha; the others leave it as the view model holds
            // it.
            TrocaSenhaViewModel.esqueceuSenha = esqueceuSenha;
        }
    }
}
