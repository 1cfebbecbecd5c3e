/*
 * Event data signalling that a progress operation of the given type was stopped.
 */
namespace garlaria.engine.progress.events
{
    public class ProgressStopEventArgs : ProgressEventArgs
    {
        public ProgressStopEventArgs(ProgressType progressType) : base(progressType)
        {
        }
    }
}
