/*
 * Page listing a clinic's agenda for one day: the constructor binds a new AgendaViewModel, gives
 * it this page, loads entries for the clinic and date, then titles the page with that date.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagAgenda : ContentPage
    {
        AgendaViewModel AgendaViewModel;
        public PagAgenda(Clinica clinica, DateTime Data)
        {
            InitializeComponent();

            BindingContext = AgendaViewModel = new AgendaViewModel();
            // Assigned before ListaAgenda runs, so the view model already holds the page while
            // loading.
            AgendaViewModel.pagina = this;
            AgendaViewModel.ListaAgenda(clinica, Data);

            // In this custom format "/" becomes the current culture's date separator.
            Title = Data.ToString("dd/MM/yyyy");

        }
    }
}
