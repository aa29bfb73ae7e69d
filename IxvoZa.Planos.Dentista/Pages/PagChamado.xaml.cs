/*
 * Shows one ticket's messages by using the view model taken from the XAML binding context, wiring
 * its commands to the toolbar and loading messages once on construction. Later appearances reload
 * only when requested.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagChamado : ContentPage
    {
        private ChamadoViewModel chamadoViewModel;
        /// <summary>
        /// When true, the next OnAppearing reloads the messages once and then clears the flag.
        /// </summary>
        public bool atualizarMensagens { get; set; } = false;
        public PagChamado(Chamado chamado)
        {
            InitializeComponent();

            //Resgata o Contexto.
            chamadoViewModel = (ChamadoViewModel)BindingContext;

            //Comandos Toolbaritens
            ToolbarItems[0].Command = chamadoViewModel.VisualizarArquivos;
            // Toolbar items are matched by position, so their order in the XAML must match these
            // commands.
            ToolbarItems[1].Command = chamadoViewModel.IncluirInteracao;

            //Seta os valores no viewmodel.
            chamadoViewModel.pagina = this;
            chamadoViewModel.Chamado = chamado;

            //Carregamento de Dados
            chamadoViewModel.OnCarregarMensagens();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (atualizarMensagens)
            {
                chamadoViewModel.OnCarregarMensagens();
                // Clearing the flag stops later appearances from reloading again.
                atualizarMensagens = false;
            }
        }
    }
}
