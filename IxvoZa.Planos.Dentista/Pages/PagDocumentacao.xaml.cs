/*
 * Code-behind for a page whose XAML supplies a DocumentacaoViewModel as binding context; the
 * constructor hands that view model a reference back to this page.
 */
using IxvoZa.Planos.Dentista.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagDocumentacao : ContentPage
    {
        DocumentacaoViewModel documentacaoViewModel;
        public PagDocumentacao()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which sets BindingContext; if no context is
            // set, the next line throws, and a context of another type fails this cast.
            this.documentacaoViewModel = (DocumentacaoViewModel)BindingContext;
            this.documentacaoViewModel.pagina = this;
        }
    }
}
