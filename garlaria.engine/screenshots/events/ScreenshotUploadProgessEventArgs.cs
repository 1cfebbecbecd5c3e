/*
 * Progress message for one upload, a whole-number percentage where a zero total counts as one; 1
 * of 3 gives 33.
 */
using System;

namespace garlaria.engine.screenshots.events
{
	public class ScreenshotUploadProgessEventArgs : EventArgs
	{
		public string Message { get; set; }

		public int PercentComplete { get; set; }

		public ScreenshotUploadProgessEventArgs(string name, int current, int total)
		{
			Message = $"Uploading {name}";
			PercentComplete = ((current * 100) / ((total == 0) ? 1 : total));
		}
	}
}
