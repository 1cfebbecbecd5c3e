/*
 * Base event data for progress events, holding the progress type fixed at construction.
 */
using System;

namespace garlaria.engine.progress.events
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(ProgressType progressType)
        {
            ProgressType = progressType;
        }

        public ProgressType ProgressType { get; private set; }
    }
}
