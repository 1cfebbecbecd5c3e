/*
 * Changes the global private-mode setting. It reads the stored settings, sets the flag, saves them
 * and updates the in-memory IsPrivateModeEnabled. It then broadcasts a PrivateModeEventArgs when a
 * message bus exists and returns the settings as re-read after saving.
 */
using garlaria.engine.data.settings;
using garlaria.engine.messaging;
using garlaria.engine.settings.events;

namespace garlaria.engine.settings
{
    public class SystemSettingsManager : ISystemSettingsManager
    {
        private IApplicationSettingsAdapter _settingsAdapter;
        private IMessageBus _messageBus;

        /// <summary>
        /// Stays false until SetGlobalPrivateMode is called, because the constructor doesn't load
        /// it from storage.
        /// </summary>
        public bool IsPrivateModeEnabled { get; private set; }

        public SystemSettingsManager(IApplicationSettingsAdapter applicationSettingsAdapter, IMessageBus messageBus)
        {
            _settingsAdapter = applicationSettingsAdapter;
            _messageBus = messageBus;
        }

        public ApplicationSettingsData SetGlobalPrivateMode(bool isPrivate)
        {
            ApplicationSettingsData data = _settingsAdapter.Get();
            data.IsPrivateModeEnabled = isPrivate;
            _settingsAdapter.Save(data);

            IsPrivateModeEnabled = isPrivate;

            _messageBus?.SendMessage(new PrivateModeEventArgs(isPrivate));

            return _settingsAdapter.Get();
        }
    }
}
