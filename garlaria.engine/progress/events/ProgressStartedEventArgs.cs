/*
 * Event data signalling that a progress operation of the given type started.
 */
namespace garlaria.engine.progress.events
{
    public class ProgressStartedEventArgs : ProgressEventArgs
    {
        public ProgressStartedEventArgs(ProgressType progressType) : base(progressType)
        {
        }
    }
}
