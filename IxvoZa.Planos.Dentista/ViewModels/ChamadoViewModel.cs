/*
 * Backs a support-ticket screen: it loads the messages of the bound Chamado from APIChamados into
 * Mensagens and navigates to pages for that ticket's files and for adding a new interaction. There
 * are two load paths: OnCarregarMensagens uses the processing box and OnAtualizarMensagens uses
 * the AtualizandoMensagens flag, and both replace the whole collection. The commands are created
 * in inicializador, which both constructors call, and errors are shown through DisplayAlert on the
 * inherited pagina.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Forms;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;

namespace IxvoZa.Planos.Dentista.ViewModels {
    public class ChamadoViewModel : PageViewModel {
        #region propriedades
        
        private Chamado chamado;
        public Chamado Chamado {
            // When nothing has been assigned, every read returns a new, unstored Chamado, so the
            // message loaders can read its id without a null check; edits made to that instance
            // are not kept on the next read.
            get {return (this.chamado == null)?new Chamado():this.chamado;}
            set{
                this.chamado = value;
                this.OnPropertyChanged("Chamado");
            }
        }
        private ObservableCollection<ChamadoMensagem> mensagens;
        public ObservableCollection<ChamadoMensagem> Mensagens{
            get{return this.mensagens;}
            set{
                this.mensagens = value;
                this.OnPropertyChanged("Mensagens");
            }
        }

        private bool atualizandoMensagens;
        /// <summary>
        /// Raises a change notice on every set, so a bound view can show or hide its refresh state
        /// while OnAtualizarMensagens runs.
        /// </summary>
        public bool AtualizandoMensagens {get {return this.atualizandoMensagens;}set{
            this.atualizandoMensagens = value;
            this.OnPropertyChanged("AtualizandoMensagens");
        }}
        public ICommand CarregarMensagens {get;set;}
        public ICommand AtualizarMensagens {get;set;}
        public ICommand VisualizarArquivos {get;set;}
        public ICommand IncluirInteracao {get;set;}
        #endregion
        #region Construtores
        private void inicializador() {
            this.CarregarMensagens = new Command(this.OnCarregarMensagens);
            this.AtualizarMensagens = new Command(this.OnAtualizarMensagens);
            this.VisualizarArquivos = new Command(this.OnVisualizarArquivos);
            this.IncluirInteracao = new Command(this.OnIncluirInteracao);
        }

        public ChamadoViewModel():base()=> this.inicializador();
        /// <summary>
        /// Takes the page used for alerts and navigation; the parameterless form calls base()
        /// without one.
        /// </summary>
        public ChamadoViewModel(Xamarin.Forms.ContentPage pagina):base(pagina) => this.inicializador();
        #endregion
        public async void OnCarregarMensagens() {
            try {
                this.ExibirCaixaProcessamento();
                var apiChamados = new APIChamados();
                var mensagens = await apiChamados.recuperarMensagens(this.Chamado.id);
                this.Mensagens = new ObservableCollection<ChamadoMensagem>(mensagens);
            }catch(Exception ex) {
                await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
            }finally {
                this.OcultarCaixaProcessamento();
            }
        }
        public async void OnAtualizarMensagens() {
            try {
                this.AtualizandoMensagens = true;
                var apiChamados = new APIChamados();
                var mensagens = await apiChamados.recuperarMensagens(this.Chamado.id);
                this.Mensagens = new ObservableCollection<ChamadoMensagem>(mensagens);
            }catch(Exception ex) {
                await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
            }finally {
                // Reset in finally so the flag clears after both success and failure.
                this.AtualizandoMensagens = false;
            }
        }
        public async void OnVisualizarArquivos() {
            try{
                // Hands the current Chamado to the new page, which may be the unstored placeholder
                // returned by the getter.
                await this.pagina.Navigation.PushAsync(new PagChamadoArquivos(this.Chamado));
            }catch(Exception ex) {
                await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
            }
        }
        public async void OnIncluirInteracao() {
            try{
                await this.pagina.Navigation.PushAsync(new PagNovaInteracao(this.Chamado));
            }catch(Exception ex) {
                await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
            }
        }
    }
}
