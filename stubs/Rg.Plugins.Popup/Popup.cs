// Stand-in for the Rg.Plugins.Popup package: a popup page shown over the app through Xamarin.Forms'
// modal navigation of the main page.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public Task PushAsync(PopupPage page, bool animate = true) =>
            Application.Current.MainPage.Navigation.PushModalAsync(page, animate);

        public Task PopAsync(bool animate = true) =>
            Application.Current.MainPage.Navigation.PopModalAsync(animate);
    }
}

// The app imports these two namespaces without using their types; one type each keeps them existing.
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : Interfaces.Animations.IPopupAnimation
    {
    }
}
