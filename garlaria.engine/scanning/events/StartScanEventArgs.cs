/*
 * Event data with no fields, signalling that a scan has started.
 */
using System;

namespace garlaria.engine.scanning.events
{
    public class StartScanEventArgs : EventArgs
    {
    }
}
