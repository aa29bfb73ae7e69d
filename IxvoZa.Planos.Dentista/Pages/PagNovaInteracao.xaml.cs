/*
 * Opens a page for a given Chamado, reusing the view model that the page's markup sets as
 * BindingContext and handing it the page and the Chamado.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using IxvoZa.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagNovaInteracao : ContentPage
    {
        NovaInteracaoViewModel novaInteracaoViewModel;

        public PagNovaInteracao(Chamado chamado)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets BindingContext; otherwise the next line
            // throws.
            novaInteracaoViewModel = (NovaInteracaoViewModel)BindingContext;
            novaInteracaoViewModel.pagina = this;
            novaInteracaoViewModel.Chamado = chamado;
        }
    }
}
