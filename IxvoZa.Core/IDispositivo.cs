/*
 * Platform services: a device id, closing the app, and the app version.
 */
namespace IxvoZa.Core
{
    public interface IDispositivo
    {
        string id { get; }
        void FecharApp();
    }

    public interface IAplicacao
    {
        string versao { get; }
    }
}
