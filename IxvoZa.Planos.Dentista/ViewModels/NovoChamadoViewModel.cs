/*
 * Backs the new-ticket form in two steps. OnAtualizarAssuntos fills Assuntos from APIChamados, and
 * picking a subject replaces AssuntosDetalhados with that subject's own list and clears the chosen
 * detail. The Incluir command runs OnIncluir, which needs a subject, a detail and a non-blank
 * message. It sends the two ids with the text and pops the page once the success alert is closed.
 * OnAtualizarAssuntos has no command here, so Assuntos stays null until the page calls it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for a new ticket: subject, detailed subject of that subject, and the message.
    /// </summary>
    public class NovoChamadoViewModel : PageViewModel
    {
        private ObservableCollection<ChamadoAssunto> assuntos;
        public ObservableCollection<ChamadoAssunto> Assuntos
        {
            get { return assuntos; }
            set { assuntos = value; OnPropertyChanged("Assuntos"); }
        }

        private ChamadoAssunto assuntoSelecionado;
        public ChamadoAssunto AssuntoSelecionado
        {
            get { return assuntoSelecionado; }
            set
            {
                // Choosing null, or a subject with no assuntosDetalhados, gives an empty detail
                // list rather than null.
                assuntoSelecionado = value;
                OnPropertyChanged("AssuntoSelecionado");
                // The detailed subjects come with the chosen subject.
                AssuntosDetalhados = new ObservableCollection<ChamadoAssuntoDetalhado>(value?.assuntosDetalhados ?? new System.Collections.Generic.List<ChamadoAssuntoDetalhado>());
                // Clearing the detail keeps an item of the previous subject from being sent under
                // the new one, so OnIncluir refuses until a new detail is picked.
                AssuntoDetalhadoSelecionado = null;
            }
        }

        private ObservableCollection<ChamadoAssuntoDetalhado> assuntosDetalhados;
        public ObservableCollection<ChamadoAssuntoDetalhado> AssuntosDetalhados
        {
            get { return assuntosDetalhados; }
            set { assuntosDetalhados = value; OnPropertyChanged("AssuntosDetalhados"); }
        }

        private ChamadoAssuntoDetalhado assuntoDetalhadoSelecionado;
        public ChamadoAssuntoDetalhado AssuntoDetalhadoSelecionado
        {
            get { return assuntoDetalhadoSelecionado; }
            set { assuntoDetalhadoSelecionado = value; OnPropertyChanged("AssuntoDetalhadoSelecionado"); }
        }

        private string mensagem;
        public string Mensagem
        {
            get { return mensagem; }
            set { mensagem = value; OnPropertyChanged("Mensagem"); }
        }
        public ICommand Incluir { get; set; }

        public NovoChamadoViewModel() : base()
        {
            Incluir = new Command(OnIncluir);
        }

        public async void OnAtualizarAssuntos()
        {
            try
            {
                ExibirCaixaProcessamento();
                // A null result from the API makes the ObservableCollection constructor throw.
                // That ends in the error alert and leaves Assuntos unchanged.
                Assuntos = new ObservableCollection<ChamadoAssunto>(await new APIChamados().recuperarAssuntos());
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

        public async void OnIncluir()
        {
            // The check runs before the processing box is shown, so a missing field only brings up
            // the alert.
            if (AssuntoSelecionado == null || AssuntoDetalhadoSelecionado == null || string.IsNullOrWhiteSpace(Mensagem))
            {
                await pagina.DisplayAlert("Atenção", "Preencha o assunto, o assunto detalhado e a mensagem.", "OK");
                return;
            }
            try
            {
                ExibirCaixaProcessamento();
                // Only the ids of the chosen items go to the server, not their descriptions.
                var retorno = await new APIChamados().incluir(AssuntoSelecionado.id, AssuntoDetalhadoSelecionado.id, Mensagem);
                await pagina.DisplayAlert("Sucesso", retorno.mensagem, "OK");
                await pagina.Navigation.PopAsync();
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
