/*
 * Numbers the four view modes, from INICIAL as 0 to FINANCEIRO as 3.
 */
namespace IxvoZa.Planos.Dentista.ViewModels
{
    public enum Visualizacoes
    {
        INICIAL = 0,
        EM_ABERTO = 1,
        FECHADA = 2,
        FINANCEIRO = 3
    }
}
