/*
 * Base for gateways that pairs each instance with a timer poller that calls RefreshVolatileData,
 * and pauses that poller around configuration load and save. Subclasses supply the load, save and
 * copy implementations. The public wrappers run them with polling suspended and restart polling
 * only if it was running. They raise OperationCanceledException afterwards when the token was
 * cancelled. A cancellation seen during LoadConfig marks the configuration incomplete, so a later
 * SaveConfigFromFast reloads it first. BeginUpdate and EndUpdate mute DataRefreshed between them
 * and then raise one Config event.
 */
using Nortaza.Gateway.IO;
using System;
using System.Threading;

namespace Nortaza.Gateway
{
    public abstract class Gateway : IGateway
    {
        static int objCounter;
        readonly int objIndex;
        readonly GatewayPoller _poller;
        bool configIncomplete;
        bool dataRefreshedLocked;

        public event DataRefreshedEventHandler DataRefreshed;

        public void BeginUpdate()
        {
            // Calls cannot nest: a second BeginUpdate before EndUpdate throws instead of counting.
            if (dataRefreshedLocked) throw new InvalidOperationException("The EndUpdate wasn't called after the previous BeginUpdate call.");
            dataRefreshedLocked = true;
        }

        public void EndUpdate()
        {
            dataRefreshedLocked = false;
            // The Config event is raised even if nothing changed, and EndUpdate also works without
            // a prior BeginUpdate.
            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        public abstract void GetConfigFrom(IGateway gateway);
        public virtual IPoller GetPoller() { return _poller; }
        public abstract void RefreshVolatileData();

        #region LoadConfig / SaveConfig

        public void LoadConfig(CancellationToken cancellationToken)
        {
            configIncomplete = false;
            // If cancellation happens while loading, the callback flags the configuration as
            // incomplete; an already cancelled token runs it at once. Disposing the registration
            // after the load keeps later cancellations from touching the flag.
            using (cancellationToken.Register(() => configIncomplete = true))
                SuspendPollerAndExecute(() => LoadConfigImplementation(cancellationToken));
            // Cancellation is checked only after the poller has been restarted, so polling resumes
            // before the exception is thrown.
            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException();
        }

        public void SaveConfig(CancellationToken cancellationToken)
        {
            SuspendPollerAndExecute(() => SaveConfigImplementation(cancellationToken));
            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException();
        }

        public void SaveConfigFrom(IGateway gateway, CancellationToken cancellationToken)
        {
            SaveConfigFromFast(gateway, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException();
        }

        public void SaveConfigFromFast(IGateway gateway, CancellationToken cancellationToken)
        {
            SuspendPollerAndExecute(() =>
            {
                // A load cut short by cancellation is redone here before copying, so the save
                // works from complete configuration.
                if (configIncomplete)
                    LoadConfigImplementation(cancellationToken);
                SaveConfigImplementationFast(gateway, cancellationToken);
            });
            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException();
        }

        protected abstract void LoadConfigImplementation(CancellationToken cancellationToken);
        protected abstract void SaveConfigImplementation(CancellationToken cancellationToken);
        protected abstract void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken);

        #endregion

        protected Gateway()
        {
            // The counter is static on the base class and shared by every subclass, so the third
            // gateway created of any kind gets index 2, which ToString appends to the type name.
            objIndex = objCounter++;
            _poller = new GatewayPoller(this);
        }

        class GatewayPoller : Poller
        {
            readonly Gateway _gateway;

            public GatewayPoller(Gateway gateway) : base() { _gateway = gateway; }

            public bool CanPoll { get; set; }

            protected override void Poll()
            {
                _gateway.RefreshVolatileData();
            }
        }

        #region Events

        ~Gateway()
        {
        }

        protected virtual void OnDataRefreshed(DataRefreshedEventArgs e)
        {
            if (dataRefreshedLocked) return;
            DataRefreshed?.Invoke(this, e);
        }

        #endregion

        #region Helpers

        void SuspendPollerAndExecute(Action action)
        {
            IPoller poller = GetPoller();
            // Records the prior state so the finally restores it. A poller that was stopped stays
            // stopped, and a running one restarts even if the action throws.
            bool startWhenFinished = poller.IsRunning;
            poller.StopPolling();
            try
            {
                action?.Invoke();
            }
            finally
            {
                if (startWhenFinished) poller.StartPolling();
            }
        }

        public override string ToString()
        {
            return $"{base.ToString()}{objIndex}";
        }

        #endregion
    }
}
