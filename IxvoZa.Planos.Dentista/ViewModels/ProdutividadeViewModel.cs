/*
 * Drives the main productivity screen in one of two modes, chosen at construction. In the older
 * mode, setting Visualizacao triggers a handler that rebuilds the toolbar and reloads the clinic
 * list, and OnPesquisar then fetches data for that view and the chosen clinic. In the newer mode,
 * three commands each open a page for the current branch: a search page, closed batches or
 * financial entries. Every page pushed gets its list, and where needed its clinic, written
 * straight into its view model before navigation. Both modes start the date range at today and set
 * the financial visibility and the clinic label from the app settings and the logged-in user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Plugin.Media;
using IxvoZa.Core.Models;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class ProdutividadeViewModel : PageViewModel
    {
        Visualizacoes visualizacao;
        ObservableCollection<Clinica> clinicas;
        Clinica clinicaSelecionada;
        DateTime dataInicial;
        DateTime dataFinal;

        public Visualizacoes Visualizacao { get { return visualizacao; } set { visualizacao = value; OnPropertyChanged(nameof(Visualizacao)); } }
        public ObservableCollection<Clinica> Clinicas { get { return clinicas; } set { clinicas = value; OnPropertyChanged(nameof(Clinicas)); } }
        public Clinica ClinicaSelecionada { get { return clinicaSelecionada; } set { clinicaSelecionada = value; OnPropertyChanged(nameof(ClinicaSelecionada)); } }

        public DateTime DataInicial { get { return dataInicial; } set { dataInicial = value; OnPropertyChanged(nameof(DataInicial)); } }
        public DateTime DataFinal { get { return dataFinal; } set { dataFinal = value; OnPropertyChanged(nameof(DataFinal)); } }

        public ICommand AlterarVisualizacao { get; set; }
        public ICommand SelecionarData { get; set; }
        public ICommand Pesquisar { get; set; }

        public ICommand PesquisarFinanceiro { get; set; }
        public ICommand PesquisarEmAndamento { get; set; }
        public ICommand PesquisarFechada { get; set; }

        /// <summary>
        /// Only one set of commands is created, so in either mode the commands of the other mode
        /// stay null.
        /// </summary>
        private void inicializador(bool versaoAntiga = false)
        {
            if (versaoAntiga)
            {
                AlterarVisualizacao = new Command<Visualizacoes>(
                    (visualizacao) =>
                    {
                        OnAlterarVisualizacao(visualizacao);
                    }
                );
                // Listening to its own PropertyChanged makes any write to Visualizacao, whether
                // from the command or from the filter toolbar item, run the handler below.
                PropertyChanged += ProdutividadeViewModel_PropertyChanged;
                Pesquisar = new Command(OnPesquisar);
            } else {
                PesquisarEmAndamento = new Command(OnPesquisarEmAndamento);
                PesquisarFechada = new Command(OnPesquisarFechada);
                PesquisarFinanceiro = new Command(OnPesquisarFinanceiro);
            }

            DataInicial = DateTime.Today; // Para a nova filial de produtivade devemos buscar a data de hoje, com o card para buscar outras datas
            DataFinal = DateTime.Today;
            IsVisibleFinanceiro = BaseApp.configuracoes.ConfigApp.ExibeProdutividadeFinanceiroAppDentista;
            // A clinic user picks dentists, so the label reads "Dentista:"; any other user gets
            // "Clínica:".
            LblClinica = BaseApp.usuarioLogado.isClinica ? "Dentista:" : "Clínica:";
        }

        /// <summary>
        /// Needs clinicaSelecionada to be set; if it is null, the API call throws and the catch
        /// shows the message under "Atenção". A Visualizacao outside the three handled values
        /// pushes nothing.
        /// </summary>
        public async void OnPesquisar()
        {
            try
            {
                ExibirCaixaProcessamento();
                if (this.Visualizacao == Visualizacoes.EM_ABERTO)
                {
                    APIProdutividade APIProdutividade = new APIProdutividade();

                    var _lista = await APIProdutividade.recuperarEmAndamento(DataInicial, DataFinal, clinicaSelecionada.id);

                    // The cast assumes this page's constructor sets a
                    // ProdutividadeEmAndamentoViewModel as its BindingContext; any other type
                    // throws InvalidCastException.
                    PagProdutividadeEmAndamento pagina = new PagProdutividadeEmAndamento();
                    if (_lista != null && _lista.Count > 1)
                    {
                        // Sorts only when there are at least two items. Dates are parsed as
                        // day/month/year with pt-BR culture, and items with an empty date get
                        // DateTime.MaxValue so they come last. The sort is lazy, so a badly formed
                        // date throws FormatException when the collection below is built. A null
                        // list reaches the else branch, where the ObservableCollection constructor
                        // throws ArgumentNullException.
                        var lista = _lista.OrderBy(x => !string.IsNullOrEmpty(x.data) ? DateTime.ParseExact(x.data, "dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")) : DateTime.MaxValue);

                        ((ProdutividadeEmAndamentoViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeEmAndamento>(lista);
                    }
                    else
                        ((ProdutividadeEmAndamentoViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeEmAndamento>(_lista);

                    await this.pagina.Navigation.PushAsync(pagina);
                }
                else if (this.Visualizacao == Visualizacoes.FECHADA)
                {
                    APIProdutividade APIProdutividade = new APIProdutividade();

                    // The closed view keeps the API's order and also passes the selected clinic to
                    // the page.
                    var lista = await APIProdutividade.recuperarFechada(clinicaSelecionada.id);

                    PagProdutividadeFechada pagina = new PagProdutividadeFechada();
                    ((ProdutividadeFechadaViewModel)pagina.BindingContext).Clinica = clinicaSelecionada;
                    ((ProdutividadeFechadaViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeFechada>(lista);

                    await this.pagina.Navigation.PushAsync(pagina);

                }
                else if (this.Visualizacao == Visualizacoes.FINANCEIRO)
                {
                    APIProdutividade APIProdutividade = new APIProdutividade();

                    var lista = await APIProdutividade.recuperarFinanceiro(clinicaSelecionada.id);

                    PagProdutividadeFinanceiro pagina = new PagProdutividadeFinanceiro();
                    ((ProdutividadeFinanceiroViewModel)pagina.BindingContext).Clinica = clinicaSelecionada;
                    ((ProdutividadeFinanceiroViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeFinanceiro>(lista);

                    await this.pagina.Navigation.PushAsync(pagina);
                }
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Atenção", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

        /// <summary>
        /// Reacts only to changes of Visualizacao; writes to other properties, such as
        /// ClinicaSelecionada below, raise events with other names and are ignored.
        /// </summary>
        private void ProdutividadeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Visualizacao))
            {
                // The toolbar is cleared first, so in the FINANCEIRO view it stays empty.
                pagina.ToolbarItems.Clear();
                switch (Visualizacao)
                {
                    case Visualizacoes.EM_ABERTO:
                    case Visualizacoes.FECHADA:
                        ClinicaSelecionada = null;
                        // The filter's choice writes Visualizacao again, which re-enters this
                        // handler, clears the selection and rebuilds the toolbar. Cancelling
                        // leaves everything as it was.
                        pagina.ToolbarItems.Add(new ToolbarItem("Filtro", "baseline_search_white_24", async () =>
                        {
                            string action = await pagina.DisplayActionSheet("Filtrar por:", "Cancelar", null, "Em andamento", "Fechada");

                            switch (action)
                            {
                                case "Em andamento":
                                    Visualizacao = Visualizacoes.EM_ABERTO;
                                    break;
                                case "Fechada":
                                    Visualizacao = Visualizacoes.FECHADA;
                                    break;
                                default:
                                    break;
                            }
                        }));
                        break;
                    default:
                        break;
                }

                if (Visualizacao != Visualizacoes.FINANCEIRO)
                {
                    // OnAtualizarClinicas is async void and returns before the list arrives, so
                    // ClinicaSelecionada stays null until the fetch completes.
                    OnAtualizarClinicas();
                }
            }
        }

        /// <summary>
        /// Only this constructor can turn on the older mode; the one taking a page always uses the
        /// newer mode.
        /// </summary>
        public ProdutividadeViewModel(bool versaoAntiga = false) { inicializador(versaoAntiga); }
        public ProdutividadeViewModel(ContentPage pagina) : base(pagina) { inicializador(); }


        public void OnAlterarVisualizacao(Visualizacoes visualizacao)
        {
            Visualizacao = visualizacao;
        }


        /// <summary>
        /// For a user who is not a clinic, it fetches the clinics and selects the first one; an
        /// empty result makes Clinicas[0] throw ArgumentOutOfRangeException, which is shown as an
        /// error. A clinic user gets a one-item list built from the current branch id and the
        /// user's own name.
        /// </summary>
        public async void OnAtualizarClinicas()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                List<Clinica> clinicas;

                if (!BaseApp.usuarioLogado.isClinica)
                {
                    APIDiversas apiDiversas = new APIDiversas();
                    clinicas = await apiDiversas.recuperarClinicas();
                    this.Clinicas = new ObservableCollection<Clinica>(clinicas);
                    this.ClinicaSelecionada = Clinicas[0];
                }
                else
                {
                    var clinicaLogada = new List<Clinica>()
                    {
                      new Clinica()
                      {
                          id = BaseApp.filialAtual.id, //Retirado `usuario de login`, pois o usuário pode logar com vários dentistas, necessário pesquisar de acordo com a filial pois o método recuperará a lista da clínica.
                          nome = BaseApp.usuarioLogado.nome,
                      }
                    };
                    this.Clinicas = new ObservableCollection<Clinica>(clinicaLogada);
                    this.ClinicaSelecionada = Clinicas[0];
                }

            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Erro", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

        bool isVisibleFinanceiro;
        public bool IsVisibleFinanceiro { get { return isVisibleFinanceiro; } set { isVisibleFinanceiro = value; OnPropertyChanged(nameof(IsVisibleFinanceiro)); } }

        string lblClinica;
        public string LblClinica { get { return lblClinica; } set { lblClinica = value; OnPropertyChanged(nameof(LblClinica)); } }

        /// <summary>
        /// Only opens the search page; no data is fetched here.
        /// </summary>
        public async void OnPesquisarEmAndamento()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                PagProdutividadeEmAndamentoBusca pagina = new PagProdutividadeEmAndamentoBusca();

                await this.pagina.Navigation.PushAsync(pagina);
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Atenção", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }


        public async void OnPesquisarFechada()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                APIProdutividade APIProdutividade = new APIProdutividade();

                // Queries the current branch rather than a selected clinic.
                var lista = await APIProdutividade.recuperarFechada(BaseApp.filialAtual.id);

                // The header clinic is named after the user for clinic users; otherwise it uses
                // the branch name with trailing spaces trimmed.
                PagProdutividadeFechada pagina = new PagProdutividadeFechada();
                ((ProdutividadeFechadaViewModel)pagina.BindingContext).Clinica = new IxvoZa.Core.Models.Clinica()
                {
                    id = BaseApp.filialAtual.id,
                    nome = BaseApp.usuarioLogado.isClinica ? BaseApp.usuarioLogado.nome : BaseApp.filialAtual.nome.TrimEnd()
                };
                ((ProdutividadeFechadaViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeFechada>((lista != null && lista.Count > 1) ? lista.OrderByDescending(x => x.lote).ToList() : lista);

                await this.pagina.Navigation.PushAsync(pagina);
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Atenção", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }


        /// <summary>
        /// Follows the same steps as OnPesquisarFechada, but keeps the entries in the order the API
        /// returns them.
        /// </summary>
        public async void OnPesquisarFinanceiro()
        {
            try
            {
                this.ExibirCaixaProcessamento();
                APIProdutividade APIProdutividade = new APIProdutividade();

                var lista = await APIProdutividade.recuperarFinanceiro(BaseApp.filialAtual.id);

                PagProdutividadeFinanceiro pagina = new PagProdutividadeFinanceiro();
                ((ProdutividadeFinanceiroViewModel)pagina.BindingContext).Clinica = new IxvoZa.Core.Models.Clinica()
                {
                    id = BaseApp.filialAtual.id,
                    nome = BaseApp.usuarioLogado.isClinica ? BaseApp.usuarioLogado.nome : BaseApp.filialAtual.nome.TrimEnd()
                };
                ((ProdutividadeFinanceiroViewModel)pagina.BindingContext).Itens = new ObservableCollection<ProdutividadeFinanceiro>(lista);

                await this.pagina.Navigation.PushAsync(pagina);
            }
            catch (Exception e)
            {
                await this.pagina.DisplayAlert("Atenção", e.Message, "OK");
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }          

    }
}
