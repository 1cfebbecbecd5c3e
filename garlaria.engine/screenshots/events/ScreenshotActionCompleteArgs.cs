/*
 * Carries no data; it only signals that a screenshot run finished.
 */
using System;

namespace garlaria.engine.screenshots.events {

	public class ScreenshotActionCompleteArgs : EventArgs
	{
	}
}
