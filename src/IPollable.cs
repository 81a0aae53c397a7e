/*
 * Gateways hand out a poller that refreshes periodically, can poll immediately, and can be started
 * or stopped.
 */
namespace Nortaza.Gateway
{
    public interface IPollable
    {
        IPoller GetPoller();
    }

    public interface IPoller
    {
        bool IsRunning { get; }


        double PollingInterval { get; set; }

        void PollNow();
        void StartPolling();
        void StopPolling();
    }
}
