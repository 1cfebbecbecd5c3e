/*
 * Reports whether global private mode is on and sets it, returning the resulting application
 * settings.
 */
using garlaria.engine.data.settings;

namespace garlaria.engine.settings
{
    public interface ISystemSettingsManager
    {
        bool IsPrivateModeEnabled { get; }
        
        ApplicationSettingsData SetGlobalPrivateMode(bool isPrivate);
    }
}
