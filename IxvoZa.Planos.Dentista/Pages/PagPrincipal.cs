namespace IxvoZa.Planos.Dentista.Pages
{
    /// <summary>
    /// Default main page when the app uses no master page: the home page itself.
    /// </summary>
    public class PagPrincipal : PagInicial
    {
    }
}
