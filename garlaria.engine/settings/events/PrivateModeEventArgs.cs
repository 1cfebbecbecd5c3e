/*
 * Event payload carrying the new private-mode value that SystemSettingsManager broadcasts.
 */
using System;

namespace garlaria.engine.settings.events
{
    public class PrivateModeEventArgs : EventArgs
    {
        public PrivateModeEventArgs(bool isPrivate)
        {
            IsPrivate = isPrivate;
        }

        public bool IsPrivate { get; set; }
    }
}
