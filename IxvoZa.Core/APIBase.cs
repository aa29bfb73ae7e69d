/*
 * Gives each API class an HTTP client whose base address is the stored "webApi" preference.
 */
using IxvoZa.Core.Http;
using Xamarin.Essentials;

namespace IxvoZa.Core
{
    public class APIBase
    {
        public HttpRequisicao httpRequisicao = new HttpRequisicao(Preferences.Get("webApi", null));
    }
}
