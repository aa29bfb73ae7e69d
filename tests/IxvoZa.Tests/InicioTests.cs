using System.Threading.Tasks;
using IxvoZa.Planos.Dentista;
using Xamarin.Forms;
using Xunit;

namespace IxvoZa.Tests
{
    public class InicioTests
    {
        [Fact]
        public async Task LoginPorCpfMostraInicioEMenu()
        {
            using var a = await Ambiente.Iniciar();
            Assert.Equal("PagLogin", a.app.Pagina.GetType().Name);
            a.Entrar("52998224725", "Centro@2024");
            Assert.IsAssignableFrom<MasterDetailPage>(a.app.App.MainPage);
            Assert.Equal("clinica.centro", BaseApp.usuarioLogado.usuario);
        }
    }
}
