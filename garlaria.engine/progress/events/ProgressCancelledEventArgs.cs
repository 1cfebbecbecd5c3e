/*
 * Event data signalling that a progress operation of the given type was cancelled.
 */
namespace garlaria.engine.progress.events
{
    public class ProgressCancelledEventArgs : ProgressEventArgs
    {
        public ProgressCancelledEventArgs(ProgressType progressType) : base(progressType)
        {
        }
    }
}
