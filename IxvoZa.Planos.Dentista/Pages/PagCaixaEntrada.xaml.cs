/*
 * Xamarin.Forms page whose layout comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvoZa.Planos.Dentista.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagCaixaEntrada : ContentPage
    {
        /// <summary>
        /// Builds the controls declared in the XAML; no other setup happens here.
        /// </summary>
        public PagCaixaEntrada() =>
            InitializeComponent();
    }
}
