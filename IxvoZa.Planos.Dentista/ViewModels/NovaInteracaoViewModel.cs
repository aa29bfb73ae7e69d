/*
 * Posts a reply to an already loaded ticket. The Incluir command runs OnIncluir, which rejects a
 * blank message and sends the ticket's id and protocolo with the text through APIChamados. It then
 * shows the server's mensagem, flags a PagChamado directly below to reload, and pops this page.
 * Chamado must be set by whoever opens the page before the command runs.
 */
using System;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for a reply to a ticket.
    /// </summary>
    public class NovaInteracaoViewModel : PageViewModel
    {
        private Chamado chamado;
        public Chamado Chamado
        {
            get { return chamado; }
            set { chamado = value; OnPropertyChanged("Chamado"); }
        }

        private string mensagem;
        public string Mensagem
        {
            get { return mensagem; }
            set { mensagem = value; OnPropertyChanged("Mensagem"); }
        }
        public ICommand Incluir { get; set; }

        public NovaInteracaoViewModel() : base()
        {
            Incluir = new Command(OnIncluir);
        }

        public async void OnIncluir()
        {
            // Whitespace-only text counts as blank, so nothing is sent and the processing box is
            // never shown.
            if (string.IsNullOrWhiteSpace(Mensagem))
            {
                await pagina.DisplayAlert("Atenção", "Escreva uma mensagem.", "OK");
                return;
            }
            try
            {
                ExibirCaixaProcessamento();
                var retorno = await new APIChamados().incluirMensagem(Chamado.id, Chamado.protocolo, Mensagem);
                await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                // The ticket page below reloads its messages when it shows again.
                var pilha = pagina.Navigation.NavigationStack;
                // With a stack of [list, PagChamado, this], Count is 3 and index 1 is checked. A
                // lone page, or another page type below, sets nothing.
                if (pilha.Count > 1 && pilha[pilha.Count - 2] is PagChamado pagChamado)
                    pagChamado.atualizarMensagens = true;
                await pagina.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                // This also runs after a failed send. The page then stays open with the typed
                // text, because the pop was skipped.
                OcultarCaixaProcessamento();
            }
        }
    }
}
