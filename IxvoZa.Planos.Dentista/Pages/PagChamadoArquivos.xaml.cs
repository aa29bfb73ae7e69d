/*
 * Builds a page over a Chamado by taking the view model from its BindingContext, handing it this
 * page and the Chamado, and binding the first toolbar item to its Incluir command.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagChamadoArquivos : ContentPage
    {
        ChamadoArquivosViewModel chamadoArquivosViewModel;
        public PagChamadoArquivos(Chamado chamado)
        {
            InitializeComponent();
            // Must come after InitializeComponent, which loads the markup that sets
            // BindingContext; a context of any other type makes this cast throw.
            chamadoArquivosViewModel = (ChamadoArquivosViewModel)BindingContext;
            chamadoArquivosViewModel.pagina = this;
            chamadoArquivosViewModel.Chamado = chamado;
            // Needs at least one toolbar item declared, or indexing throws.
            ToolbarItems[0].Command = chamadoArquivosViewModel.Incluir;
        }
    }
}
