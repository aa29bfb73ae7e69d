/*
 * Keeps the full ticket list from the API in chamados and shows in Itens either all of it or only
 * the tickets with the chosen status. Loading and filtering both end in aplicarFiltro, so a reload
 * keeps the current filter and a filter change needs no new request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for the ticket list: loads the tickets, filters the loaded list by status and
    /// opens the new-ticket page.
    /// </summary>
    public class ChamadosViewModel : PageViewModel
    {
        private List<Chamado> chamados = new List<Chamado>();
        /// <summary>
        /// Null means no filter; otherwise it holds the exact situacao value to match.
        /// </summary>
        private string filtro;

        private ObservableCollection<Chamado> itens;
        public ObservableCollection<Chamado> Itens
        {
            get { return itens; }
            set { itens = value; OnPropertyChanged("Itens"); }
        }
        public ICommand FiltrarChamados { get; set; }
        public ICommand CriarChamado { get; set; }

        public ChamadosViewModel() : base()
        {
            FiltrarChamados = new Command(OnFiltrarChamados);
            CriarChamado = new Command(OnCriarChamado);
        }

        /// <summary>
        /// Errors from the request become an alert, and the old list and filter stay as they were.
        /// </summary>
        public async void OnCarregarItens()
        {
            try
            {
                ExibirCaixaProcessamento();
                chamados = await new APIChamados().recuperar();
                aplicarFiltro();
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

        /// <summary>
        /// The filter is kept, so the reload in OnAppearing shows the same status again.
        /// </summary>
        public async void OnFiltrarChamados()
        {
            var situacoes = chamados.Select(x => x.situacao).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            situacoes.Insert(0, "Todos");
            // Returns the picked label, "Cancelar", or null when dismissed; the last two leave the
            // filter unchanged.
            var escolha = await pagina.DisplayActionSheet("Filtrar por:", "Cancelar", null, situacoes.ToArray());
            if (escolha == null || escolha == "Cancelar")
                return;
            filtro = escolha == "Todos" ? null : escolha;
            aplicarFiltro();
        }

        private void aplicarFiltro()
        {
            // If the filtered status no longer appears after a reload, the list comes out empty.
            Itens = new ObservableCollection<Chamado>(filtro == null ? chamados : chamados.Where(x => x.situacao == filtro));
        }

        public async void OnCriarChamado()
        {
            try
            {
                await pagina.Navigation.PushAsync(new PagNovoChamado());
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
        }
    }
}
