/*
 * Event delegate whose handlers receive the sender and a LogReadEventArgs.
 */
namespace Nortaza.Gateway.EnOcean.Modbus
{
    public delegate void LogReadEventHandler(object sender, LogReadEventArgs e);
}
