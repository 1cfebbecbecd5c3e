/*
 * Reports an operation's progress as a position out of a total with an optional entity name, and
 * computes Percentage on each read.
 */
using System;

namespace garlaria.engine.progress.events
{
    public class ProgressUpdatedEventArgs : ProgressEventArgs
    {
        /// <summary>
        /// Leaves CurrentPosition and TotalCount at zero, so Percentage reads 0.
        /// </summary>
        public ProgressUpdatedEventArgs(ProgressType progressType, string entityName) : base(progressType)
        {
            EntityName = entityName;
        }

        public ProgressUpdatedEventArgs(ProgressType progressType, int currentPosition, int totalCount, string entityName = null)
            : base(progressType)
        {
            CurrentPosition = currentPosition;
            TotalCount = totalCount;
            EntityName = entityName;
        }

        public int CurrentPosition { get; private set; }
        public int TotalCount { get; private set; }
        public string EntityName { get; private set; }
        
        public double Percentage
        {
            // Position 3 of 12 gives 25, and a zero total gives 0 instead of dividing by zero.
            get { return TotalCount == 0 ? 0 : (Convert.ToDouble(CurrentPosition) / Convert.ToDouble(TotalCount)) * 100; }
        }
    }
}
