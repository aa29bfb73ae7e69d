/*
 * Holds the agenda search filters, a chosen clinic and a start date, for binding.
 * OnAtualizarClinicas fills the clinic list from APIDiversas and preselects its first entry, and
 * the Procurar command opens PagAgenda with the current ClinicaSelecionada and DataInicial. Both
 * async handlers show the inherited processing box, hide it again in finally, and report failures
 * through DisplayAlert on the inherited pagina.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels{
    public class AgendaFiltrosViewModel : PageViewModel{
        #region Propriedades
        private ObservableCollection<Clinica> clinicas;
        /// <summary>
        /// Each assignment replaces the whole collection and raises the change notice, so bindings
        /// pick up a new list rather than edits to individual items.
        /// </summary>
        public ObservableCollection<Clinica> Clinicas
        {
            get { return clinicas; }
            set
            {
                clinicas = value;
                OnPropertyChanged("Clinicas");
            }
        }
        private DateTime dataInicial;
        private Clinica clinicaSelecionada;
        public Clinica ClinicaSelecionada
        {
            get { return clinicaSelecionada; }
            set
            {
                clinicaSelecionada = value;
                OnPropertyChanged("ClinicaSelecionada");
            }
        }
        public ICommand Procurar { get; set; }
        public DateTime DataInicial
        {
            get { return dataInicial; }
            set
            {
                dataInicial = value;
                OnPropertyChanged("DataInicial");
            }
        }
        /// <summary>
        /// Defaults the start date to today at midnight, so Procurar always has a date even if the
        /// user never changes it.
        /// </summary>
        private void inicializador() {
            this.DataInicial = DateTime.Today;
        }
        public string Clinica{get;set;}
        #endregion
        public AgendaFiltrosViewModel():base(){
            this.Procurar = new Command(this.OnProcurar);
            this.inicializador();
        }
        private async void OnProcurar() {
            try {
                this.ExibirCaixaProcessamento();
                await this.pagina.Navigation.PushAsync(new PagAgenda(this.ClinicaSelecionada,this.DataInicial));
            }catch(Exception ex) {
                await this.pagina.DisplayAlert("Informação",ex.Message,"Ok");
            }finally {
                this.OcultarCaixaProcessamento();
            }
        }

        public async void OnAtualizarClinicas() {
            try {
                this.ExibirCaixaProcessamento();
                var apiDiversas = new APIDiversas();
                var clinicas = await apiDiversas.recuperarClinicas();
                
                this.Clinicas = new ObservableCollection<Clinica>(clinicas);
                // Preselects the first clinic; an empty result makes this index throw, and the
                // catch below turns that into an error alert.
                this.ClinicaSelecionada = this.Clinicas[0];
            }catch(Exception ex){
                await this.pagina.DisplayAlert("Erro",ex.Message,"OK");
            }finally{
                this.OcultarCaixaProcessamento();
            }
        }
        
    }
}
