/*
 * Reports engine status over the message bus and watches for application updates. Start runs an
 * update check, starts a one-second heartbeat timer and a five-minute update-check timer, and
 * announces start. Stop halts both timers. Update and restart notices from INativeMethods arrive
 * through events subscribed in the constructor.
 */
using System;
using Serilog;
using Serilog.Core;
using garlaria.engine.messaging;
using garlaria.engine.monitors;
using garlaria.engine.status;

namespace garlaria.engine.system
{
    public class SystemStatusEngine : ISystemStatusEngine
    {
        private static readonly Serilog.ILogger Logger = Log.ForContext<SystemStatusEngine>();

        private IMessageBus _messageBus;
        private INativeMethods _nativeMethods;
        private CancelableTimer updateTimer;
        private CancelableTimer heartBeatTimer;
        /// <summary>
        /// Set once an update begins, so the Stop that follows doesn't also announce stop.
        /// </summary>
        private bool _isUpdating = false;

        public SystemStatusEngine(IMessageBus messageBus, INativeMethods nativeMethods)
        {
            _messageBus = messageBus;
            _nativeMethods = nativeMethods;

            _nativeMethods.Updating += (object sender, EventArgs args) => { Updating(); };
            _nativeMethods.Restarting += (object sender, EventArgs args) => { Restarting(); };
        }

        public bool IsUpgradeAvailable { get; private set; }

        public void Start()
        {
            UpdateCheck();

            heartBeatTimer = CancelableTimer.CreateAndStart(TimeSpan.FromSeconds(1), () =>
            {
                _messageBus?.SendMessage(new StatusChangeEventArgs("heartbeat"));
            }, false);

            updateTimer = CancelableTimer.CreateAndStart(TimeSpan.FromMinutes(5), () =>
            {
                UpdateCheck();
            }, false);

            _messageBus?.SendMessage(new StatusChangeEventArgs("start"));
        }

        public void Stop()
        {
            // Both timers are created in Start, so Stop relies on Start having run first.
            heartBeatTimer.Stop();
            updateTimer.Stop();

            if (!_isUpdating)
            {
                _messageBus?.SendMessage(new StatusChangeEventArgs("stop"));
            }
        }

        public void InstallUpdates()
        {
            _nativeMethods.InstallUpdates();
        }

        public void Updating()
        {
            // The flag must be set before Stop runs, so subscribers see updating instead of stop.
            _isUpdating = true;

            Stop();
            _messageBus?.SendMessage(new StatusChangeEventArgs("updating"));
        }

        public void Restarting()
        {
            _messageBus?.SendMessage(new StatusChangeEventArgs("restarting"));
        }

        /// <summary>
        /// Runs as async void from Start and from the timer, so nothing awaits it. Failures are
        /// caught and logged here, and a failed availability check leaves IsUpgradeAvailable at its
        /// previous value.
        /// </summary>
        private async void UpdateCheck()
        {
            Logger.Debug("Checking for updates");

            try
            {
                IsUpgradeAvailable = await _nativeMethods.IsUpdateAvailableAsync();

                if (IsUpgradeAvailable)
                {
                    string currentInstaller = await _nativeMethods.GetCurrentInstaller();

                    Logger.Information($"An upgraded version is available at {currentInstaller}");
                    // Sent on every check that finds an update, so the five-minute timer repeats
                    // this notice until updating stops the timers.
                    _messageBus?.SendMessage(new StatusChangeEventArgs("update"));
                }
                else
                {
                    Logger.Debug("You are currently running the most recent version of the client");
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Unable to check for updates");
            }
        }
    }
}
