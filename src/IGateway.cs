/*
 * Common gateway contract: pollable, raises DataRefreshed, batches updates with
 * BeginUpdate/EndUpdate, and loads or saves configuration, optionally copying it from another
 * gateway.
 */
using System.Threading;

namespace Nortaza.Gateway
{
    public interface IGateway : IPollable
    {
        event DataRefreshedEventHandler DataRefreshed;

        void BeginUpdate();

        void EndUpdate();

        void GetConfigFrom(IGateway gateway);

        void LoadConfig(CancellationToken cancellationToken);

        void SaveConfig(CancellationToken cancellationToken);

        void SaveConfigFrom(IGateway gateway, CancellationToken cancellationToken);

    }
}
