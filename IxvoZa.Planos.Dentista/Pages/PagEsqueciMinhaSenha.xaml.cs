/*
 * Popup page that sends the entered CPF to APIEsqueciMinhaSenha.EsqueciSenha and shows the
 * returned title and message in an alert before closing itself.
 */
using IxvoZa.Planos.Dentista.Apis;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagEsqueciMinhaSenha : Rg.Plugins.Popup.Pages.PopupPage
    {
        private string login;
        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
                // Raises change notification so bindings on Login refresh.
                OnPropertyChanged("Login");
            }
        }
        public PagEsqueciMinhaSenha()
        {
            InitializeComponent();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // A blank or whitespace-only CPF stops here, before any API call.
            if (string.IsNullOrWhiteSpace(cpf.Text))
            {
                await DisplayAlert("Erro", "O Campo CPF deve ser preenchido.", "Ok");
                return;
            }
            try
            {
                var api = new APIEsqueciMinhaSenha();
                // Strips everything but digits and commas, so "123.456.789-01" becomes
                // "12345678901".
                var result = await api.EsqueciSenha(Regex.Replace(cpf.Text, "[^0-9,]", ""));
                await DisplayAlert(result.Titulo, result.Message, "Ok");
                // The popup closes only after a successful call; if it throws, the error alert
                // shows and the page stays open for another try.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro", erro.Message, "Ok");
            }
        }
    }
}
