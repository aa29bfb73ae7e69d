/*
 * Shows a list of Chamado items through a ChamadosViewModel taken from the XAML binding context,
 * and wires the first two toolbar items to its filter and create commands. The list reloads each
 * time the page appears, and selecting an item opens a PagChamado for it.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagChamados : ContentPage
    {
        private ChamadosViewModel chamadosViewModel;
        public PagChamados()
        {
            InitializeComponent();
            // The XAML must set BindingContext to a ChamadosViewModel; otherwise this cast throws.
            chamadosViewModel = (ChamadosViewModel)BindingContext;
            // Toolbar order matters: index 0 filters and index 1 creates, and fewer than two items
            // throws.
            ToolbarItems[0].Command = chamadosViewModel.FiltrarChamados;
            ToolbarItems[1].Command = chamadosViewModel.CriarChamado;
            chamadosViewModel.pagina = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so returning from a pushed PagChamado reloads the
            // items.
            chamadosViewModel.OnCarregarItens();
        }
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                try
                {
                    PagChamado pagChamado = new PagChamado((Chamado)e.SelectedItem);
                    await Navigation.PushAsync(pagChamado);
                }catch(Exception ex)
                {
                    await DisplayAlert("Novo chamado", ex.Message, "OK");
                }
                finally
                {
                    ((ListView)sender).SelectedItem = null;
                }
            }
        } 
    }
}
