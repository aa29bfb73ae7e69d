/*
 * Xamarin.Forms page that lists clients' eligibility results and opens facial biometry capture for
 * a chosen client. The view model comes from the XAML binding context and gets a reference back to
 * this page. Selecting a client without recorded biometry pushes the capture page, whose
 * validation event runs a new search, and the picker sets the search type.
 */
using System;
using IxvoZa.Core;
using IxvoZa.Core.Models;
using IxvoZa.Core.Services;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagElegibilidade : ContentPage
    {

        ElegibilidadeViewModel elegibilidadeViewModel;

        public PagElegibilidade()
        {
            InitializeComponent();

            // The cast expects the XAML to have set BindingContext, so it must follow
            // InitializeComponent.
            this.elegibilidadeViewModel = (ElegibilidadeViewModel)this.BindingContext;

            this.elegibilidadeViewModel.pagina = this;

        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The finally block clears the selection so the same row can be tapped again; that
            // clearing raises this event with null, which this check ignores.
            if (e.SelectedItem != null)
            {
                try
                {
                    DadosCliente dadosCliente = (DadosCliente)e.SelectedItem;

                    // A null eleBiometria counts as not yet recorded.
                    if (dadosCliente.eleBiometria.HasValue ? dadosCliente.eleBiometria.Value : false)
                    {
                        await DisplayAlert("Atenção", "Registro biométrico já realizado!", "OK");
                        return;
                    }

                    PagConsultaBiometriaFacial pagina = new PagConsultaBiometriaFacial(dadosCliente);

                    // Rerunning the search after validation refreshes the list with the client's
                    // new biometry state.
                    pagina.validarHandler += ((object o, EventArgs args) => { this.elegibilidadeViewModel.OnPesquisar(); });

                    await Navigation.PushAsync(pagina);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Erro", ex.Message, "OK");
                }
                finally
                {
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

        private void pkrDocumentacoes_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;

            // The search type is the text of the chosen picker item.
            elegibilidadeViewModel.PesquisaTipo = picker.SelectedItem.ToString();
        }
    }
}
