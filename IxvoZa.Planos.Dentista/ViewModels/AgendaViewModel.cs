/*
 * Loads a clinic's appointments for one date and exposes them for binding, showing the busy
 * indicator while the call runs.
 */
using System;
using System.Collections.ObjectModel;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// View model for one day of a clinic's schedule.
    /// </summary>
    public class AgendaViewModel : PageViewModel
    {
        private ObservableCollection<AgendaClinica> agendaCollection;
        public ObservableCollection<AgendaClinica> AgendaCollection
        {
            get { return agendaCollection; }
            set { agendaCollection = value; OnPropertyChanged("AgendaCollection"); }
        }

        public AgendaViewModel() : base()
        {
        }

        /// <summary>
        /// Because this is async void, errors are caught here and shown as an alert, and the
        /// indicator is hidden whether the call succeeds or fails.
        /// </summary>
        public async void ListaAgenda(Clinica clinica, DateTime data)
        {
            try
            {
                ExibirCaixaProcessamento();
                // The collection is replaced whole, which raises one change notice; if the call
                // throws, the previous list stays.
                AgendaCollection = new ObservableCollection<AgendaClinica>(await new ApiAgenda().Agendas(clinica, data));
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
