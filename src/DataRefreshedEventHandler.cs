/*
 * Delegate signature for handlers of configuration or runtime data refresh events.
 */
namespace Nortaza.Gateway
{
    public delegate void DataRefreshedEventHandler(object sender, DataRefreshedEventArgs e);
}
