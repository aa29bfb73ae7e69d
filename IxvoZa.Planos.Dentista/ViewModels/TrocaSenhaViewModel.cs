/*
 * Drives a password-change screen. It holds the typed current, new and confirmation passwords and
 * validates them. It then encrypts them with Criptografia.EncriptarInterno, sends them through
 * APITrocaSenha and, on success, replaces the app's main page. The two constructors differ only in
 * whether the current-password field is shown or prefilled, and Observacao's guidance text depends
 * on the SolicitaSenhaForte setting. Three toggle commands switch each field between masked and
 * visible and swap the matching icon, with bindable changes raised through SetProperty or
 * OnPropertyChanged.
 */
using IxvoZa.Core;
using IxvoZa.Core.Models;
using IxvoZa.Core.Services;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class TrocaSenhaViewModel : PageViewModel
    {
        private bool isPasswordSenhaAtual;
        private bool isPasswordNovaSenha = true;
        private bool isPasswordConfirmarSenha = true;
        private ImageSource sourceNovaSenha;
        private ImageSource sourceSenhaAtual;
        private ImageSource sourceConfirmarSenha;

        /// <summary>
        /// Bound visibility of the current-password entry: true when the user must type it, false
        /// when the caller already supplied it.
        /// </summary>
        public bool ExibirSenhaAtual { get { return exibirSenhaAtual; } set { exibirSenhaAtual = value; OnPropertyChanged("ExibirSenhaAtual"); } }
        private bool exibirSenhaAtual;
        /// <summary>
        /// Used when the user types the current password, so the field is shown and SenhaAtual
        /// starts unset.
        /// </summary>
        public TrocaSenhaViewModel(string cpf = "")
        {
            TrocaSenha = new Command(TrocaSenhaApp);
            MostraSenhaAtual = new Command(MostraSenhaAtualApp);
            MostraNovaSenha = new Command(MostraNovaSenhaApp);
            MostraConfirmarSenha = new Command(MostraConfirmarSenhaApp);
            this.Cpf = cpf;

            ExibirSenhaAtual = true;

            // When strong passwords are required, shows the fixed rule list that TrocaSenhaApp
            // enforces through Utils.VerificaSenhaForte; otherwise shows the configured text.
            Observacao =  BaseApp.configuracoes.ConfigApp.SolicitaSenhaForte == true ? 
                "A nova senha deve conter no mínimo 8 caracteres, dos quais: " + 
                "\r\n - Pelo menos uma letra minúscula. " +
                "\r\n - Pelo menos uma letra maiúscula. " + 
                "\r\n - Pelo menos um número. " +
                "\r\n - Pelo menos um caractere especial."
                : BaseApp.configuracoes.aplicacao.observacaoTrocaSenha;

            // These backing fields are set directly and are already true, so no change is raised
            // for them. IsPasswordSenhaAtual goes through its setter because its field starts
            // false, so the change to masked is raised.
            isPasswordNovaSenha = true;
            isPasswordConfirmarSenha = true;
            IsPasswordSenhaAtual = true;
            // Strings convert implicitly to ImageSource. Every field starts masked with the
            // visibility_off image, matching what the toggle methods pick for the masked state.
            SourceNovaSenha = "baseline_visibility_off_black_24";
            SourceSenhaAtual = "baseline_visibility_off_black_24";
            SourceConfirmarSenha = "baseline_visibility_off_black_24";
        }

        /// <summary>
        /// Takes the current password from the caller, so the field is hidden but the password is
        /// still validated and sent like a typed one.
        /// </summary>
        public TrocaSenhaViewModel(string cpf = "", string senha = "")
        {
            TrocaSenha = new Command(TrocaSenhaApp);
            MostraSenhaAtual = new Command(MostraSenhaAtualApp);
            MostraNovaSenha = new Command(MostraNovaSenhaApp);
            MostraConfirmarSenha = new Command(MostraConfirmarSenhaApp);

            this.Cpf = cpf;
            this.SenhaAtual = senha;

            ExibirSenhaAtual = false;

            Observacao = BaseApp.configuracoes.ConfigApp.SolicitaSenhaForte == true ?
                "A nova senha deve conter no mínimo 8 caracteres, dos quais: " +
                "\r\n - Pelo menos uma letra minúscula. " +
                "\r\n - Pelo menos uma letra maiúscula. " +
                "\r\n - Pelo menos um número. " +
                "\r\n - Pelo menos um caractere especial."
                : BaseApp.configuracoes.aplicacao.observacaoTrocaSenha;

            isPasswordNovaSenha = true;
            isPasswordConfirmarSenha = true;
            IsPasswordSenhaAtual = true;
            SourceNovaSenha = "baseline_visibility_off_black_24";
            SourceSenhaAtual = "baseline_visibility_off_black_24";
            SourceConfirmarSenha = "baseline_visibility_off_black_24";
        }

        private string observacao;
        public string Observacao { get { return observacao; } set { observacao = value; OnPropertyChanged("Observacao"); } }

        public string Cpf { get; set; }
        public string SenhaAtual { get; set; }

        public string SenhaNova { get; set; }
        public string SenhaNovaConfirmacao { get; set; }

        /// <summary>
        /// When set, TrocaSenhaApp's catch turns an exception whose message is exactly "Usuário não
        /// reconhecido." into a more specific alert.
        /// </summary>
        public bool esqueceuSenha { get; set; }

        /// <summary>
        /// Chooses where a successful change leads: a fresh login page given the CPF and new
        /// password, or PagMaster.
        /// </summary>
        public bool ReLogar { get; set; }

        public ICommand TrocaSenha { get; set; }
        /// <summary>
        /// Each validation failure throws, the catch shows the message in an alert, and finally
        /// always hides the processing box, including after the early return for a weak password.
        /// </summary>
        private async void TrocaSenhaApp()
        {
            try
            {
                ExibirCaixaProcessamento();

                if (string.IsNullOrEmpty(SenhaAtual))
                    throw new Exception("A senha atual deve ser preenchida");

                if (string.IsNullOrEmpty(SenhaNova))
                    throw new Exception("A senha nova deve ser preenchida");

                if (string.IsNullOrEmpty(SenhaNovaConfirmacao))
                    throw new Exception("A senha de confirmação deve ser preenchida");

                // string.Equals(string) is an ordinal, case-sensitive comparison, so "Abc" and
                // "abc" do not match.
                if (SenhaNova.Equals(SenhaNovaConfirmacao) == false)
                    throw new Exception("Confirmação de senha não confere");

                // Unlike the checks above, a weak password shows its alert on pagina and returns
                // instead of throwing.
                if (BaseApp.configuracoes.ConfigApp.SolicitaSenhaForte == true && 
                    Utils.VerificaSenhaForte(SenhaNova) == false)
                {
                    await pagina.DisplayAlert("A nova senha não atende aos requisitos mínimos de segurança mencionados",
                    "Favor alterar e tentar novamente",
                    "Ok");
                    return;
                }

                // The confirmation is sent as the new password; after the Equals check it holds
                // the same text as SenhaNova.
                TrocaSenha e = new TrocaSenha()
                {
                    Cpf = this.Cpf,
                    SenhaAtual = Criptografia.EncriptarInterno(this.SenhaAtual),
                    SenhaNova = Criptografia.EncriptarInterno(this.SenhaNovaConfirmacao)
                };

                APITrocaSenha api = new APITrocaSenha();

                bool retorno = await api.TrocaSenha(e);

                if (retorno)
                {
                    await pagina.DisplayAlert("", "Senha alterada com sucesso", "Ok");

                    // The login page type comes from configuration and is built by reflection with
                    // (Cpf, SenhaNova, true). That type needs a matching public constructor, or
                    // Activator throws and the catch reports the error.
                    if (this.ReLogar)
                        Application.Current.MainPage = new NavigationPage((Page)Activator.CreateInstance(BaseApp.configuracoes.paginaLogin, this.Cpf, this.SenhaNova, true));
                    else
                        Application.Current.MainPage = new PagMaster();
                }
                else
                    await Application.Current.MainPage.DisplayAlert("", "Erro ao alterar senha.", "Ok");

            }
            catch (Exception ex)
            {
                // The specific message replaces the generic one only when esqueceuSenha is set;
                // otherwise the exception text is shown as it is.
                if (esqueceuSenha && ex.Message == "Usuário não reconhecido.")
                {
                    await Application.Current.MainPage.DisplayAlert("", "O usuário já possui uma senha cadastrada. Solicite a exclusão da mesma ou atualize seu email para recuperá-la.", "Ok");
                    return;
                }

                await Application.Current.MainPage.DisplayAlert("", ex.Message, "Ok");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }

        }

        public ICommand MostraSenhaAtual { get; set; }
        public ICommand MostraNovaSenha { get; set; }
        public ICommand MostraConfirmarSenha { get; set; }

        /// <summary>
        /// Each toggle inverts masking and picks the icon from the new state: masked (true) shows
        /// visibility_off, and visible shows visibility.
        /// </summary>
        private void MostraSenhaAtualApp()
        {
            IsPasswordSenhaAtual = !IsPasswordSenhaAtual;

            if (IsPasswordSenhaAtual == false)
                SourceSenhaAtual = "baseline_visibility_black_24";
            else
                SourceSenhaAtual = "baseline_visibility_off_black_24";
        }

        private void MostraNovaSenhaApp()
        {
            IsPasswordNovaSenha = !IsPasswordNovaSenha;

            if (IsPasswordNovaSenha == false)
                SourceNovaSenha = "baseline_visibility_black_24";
            else
                SourceNovaSenha = "baseline_visibility_off_black_24";
        }

        private void MostraConfirmarSenhaApp()
        {
            IsPasswordConfirmarSenha = !IsPasswordConfirmarSenha;

            if (IsPasswordConfirmarSenha == false)
                SourceConfirmarSenha = "baseline_visibility_black_24";
            else
                SourceConfirmarSenha = "baseline_visibility_off_black_24";
        }

        public bool IsPasswordSenhaAtual
        {
            get { return isPasswordSenhaAtual; }
            set { SetProperty(ref isPasswordSenhaAtual, value); }
        }

        public bool IsPasswordNovaSenha
        {
            get { return isPasswordNovaSenha; }
            set { SetProperty(ref isPasswordNovaSenha, value); }
        }

        public bool IsPasswordConfirmarSenha
        {
            get { return isPasswordConfirmarSenha; }
            set { SetProperty(ref isPasswordConfirmarSenha, value); }
        }

        public ImageSource SourceNovaSenha
        {
            get { return sourceNovaSenha; }
            set { SetProperty(ref sourceNovaSenha, value); }
        }

        public ImageSource SourceSenhaAtual
        {
            get { return sourceSenhaAtual; }
            set { SetProperty(ref sourceSenhaAtual, value); }
        }

        public ImageSource SourceConfirmarSenha
        {
            get { return sourceConfirmarSenha; }
            set { SetProperty(ref sourceConfirmarSenha, value); }
        }

        /// <summary>
        /// Assigns the value and raises a change only when it differs under the default equality
        /// comparer, and returns whether it changed. CallerMemberName supplies the calling
        /// property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
