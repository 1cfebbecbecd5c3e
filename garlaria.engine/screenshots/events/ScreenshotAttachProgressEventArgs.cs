/*
 * Progress message for searching one session for screenshots; integer division treats a zero total
 * as one, so 2 of 3 gives 66.
 */
using System;

namespace garlaria.engine.screenshots.events
{
	public class ScreenshotAttachProgressEventArgs : EventArgs
	{
		public string Message { get; set; }

		public int PercentComplete { get; set; }

		public ScreenshotAttachProgressEventArgs(DateTime sessionStartDate, int current, int total)
		{
			Message = $"Looking in session from {sessionStartDate.ToShortDateString()} for screenshots";
			PercentComplete = ((current * 100) / ((total == 0) ? 1 : total));
		}
	}
}
