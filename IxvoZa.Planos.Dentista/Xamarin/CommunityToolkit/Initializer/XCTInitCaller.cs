/*
 * Runs the Xamarin Community Toolkit's XCT.Init setup call from an internal sealed class.
 */
using Assembly = System.Reflection.Assembly;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
