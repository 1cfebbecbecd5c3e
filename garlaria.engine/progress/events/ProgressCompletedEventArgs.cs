/*
 * Event data signalling that a progress operation of the given type completed.
 */
namespace garlaria.engine.progress.events
{
    public class ProgressCompletedEventArgs : ProgressEventArgs
    {
        public ProgressCompletedEventArgs(ProgressType progressType) : base(progressType)
        {
        }
    }
}
