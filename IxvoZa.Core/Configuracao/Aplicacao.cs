/*
 * Holds the app's branding, links, menu and watermark; its camera and library flags decide which
 * photo sources the ticket attachment screen offers.
 */
namespace IxvoZa.Core.Configuracao
{
    public class Aplicacao
    {
        public string corPadrao { get; set; }
        public string descricao { get; set; }
        public string nome { get; set; }
        public string site { get; set; }
        public string siteLogin { get; set; }
        public string observacaoTrocaSenha { get; set; }
        public Menu menu { get; set; }
        public MarcaDagua marcaDagua { get; set; }
        public bool habilitarAcessoBiblioteca { get; set; }
        public bool habilitarAcessoCamera { get; set; }
    }
}
