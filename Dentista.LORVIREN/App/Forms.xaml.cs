/*
 * Declares a Xamarin.Forms application class whose shown constructor sets up nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Dentista.LORVIREN.App
{
    public partial class Forms : Xamarin.Forms.Application
    {
        public Forms()
        {
        }
    }
}
