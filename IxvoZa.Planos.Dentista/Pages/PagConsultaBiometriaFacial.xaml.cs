/*
 * Builds a page titled with the dependent's name and bound to a view model that receives the page
 * and starts inclusion at construction. A successful validation raises validarHandler, then pops
 * the page.
 */
using Plugin.Media;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagConsultaBiometriaFacial : ContentPage
    {
        ConsultaBiometriaFacialViewModel consultaBiometriaFacialViewModel;

        /// <summary>
        /// Raised only when OnValidar returns true, before the page leaves the navigation stack.
        /// </summary>
        public event EventHandler validarHandler;

        public PagConsultaBiometriaFacial(DadosCliente dadosCliente)
        {
            this.InitializeComponent();

            Title = dadosCliente.nm_dependente;

            BindingContext = consultaBiometriaFacialViewModel = new ConsultaBiometriaFacialViewModel(dadosCliente);

            // Assigned before OnIncluir runs, so the page reference is already set during that
            // call.
            consultaBiometriaFacialViewModel.pagina = this;

            consultaBiometriaFacialViewModel.OnIncluir();
        }

        private async void ValidarAsync(object sender, EventArgs e)
        {
            if(await consultaBiometriaFacialViewModel.OnValidar())
            {
                // Subscribers are notified first; nothing is raised or popped when validation
                // fails.
                validarHandler?.Invoke(this, EventArgs.Empty);

                await Navigation.PopAsync();
            }
        }
    }
}
