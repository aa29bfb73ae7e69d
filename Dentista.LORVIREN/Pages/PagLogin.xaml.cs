/*
 * Login page that takes its view model from the XAML binding context and links the page to it. It
 * can prefill the credentials and start authentication on its own. A radio choice switches between
 * the CPF and CNPJ fields, and tapping the forgotten-password link opens a popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxvoZa.Core.Controls;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.ViewModels;
using Rg.Plugins.Popup.Services;
using IxvoZa.Planos.Dentista.Pages;

namespace Dentista.LORVIREN.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PagLogin : ContentPage {
		LoginViewModel loginViewModel;
		

		public PagLogin() {
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			// The binding context exists only after InitializeComponent has loaded the XAML, so
			// this cast must come after that call.
			loginViewModel = (LoginViewModel)BindingContext;
			loginViewModel.pagina = this;
		}

		public PagLogin(string login = "", string senha = "", bool logar = false) {
			try {
				InitializeComponent();
				NavigationPage.SetHasNavigationBar(this, false);

				loginViewModel = (LoginViewModel)BindingContext;
				loginViewModel.pagina = this;
				loginViewModel.Login = login;
				loginViewModel.Senha = senha;
				// This runs after Login and Senha are set, so automatic authentication uses the
				// supplied values.
				LogarAutomatico(logar);
			}
			catch(Exception e) {
				throw e;
			}
		}

		private async void EsqueciMinhaSenha_Tapped(object sender, EventArgs e) {
			await PopupNavigation.Instance.PushAsync(new PagEsqueciMinhaSenha(), true);
		}

		private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e) {
			// Any radio content other than "CPF" takes the CNPJ branch.
			if (((RadioButton)sender).Content == "CPF") {
				CPF.IsVisible = true;
				CNPJ.IsVisible = false;
				loginViewModel.IsCPF = true;
				// The hidden field and the password are cleared, so no value from the other
				// document type is carried over.
				CNPJ.Text = "";
				loginViewModel.Senha = "";
			}
			else {
				CPF.IsVisible = false;
				CNPJ.IsVisible = true;
				loginViewModel.IsCPF = false;
				CPF.Text = "";
				loginViewModel.Senha = "";
			}
		}

		void LogarAutomatico(bool logar) {
			if (logar) {
				loginViewModel.OnAutenticar();
			}
		}
	}
}
