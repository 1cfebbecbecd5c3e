/*
 * Searches the top-level folders of each monitored drive for installed games on a background task
 * and reports progress over the message bus. Scan starts PerformScan under a fresh cancellation
 * source. PerformScan refreshes the catalog, primes the matcher with its games and hands each root
 * folder to the matcher. currentStatus is shared by the scan loop, the matcher's FileChecked
 * handler, the progress message handler and the timer checks, which read it to skip a run while
 * one is executing. A startup timer and an auto-scan timer aligned to the top of the hour both
 * funnel into RunScanIfReady.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using garlaria.engine.catalog;
using garlaria.engine.files;
using garlaria.engine.games;
using garlaria.engine.games.events;
using garlaria.engine.messaging;
using garlaria.engine.monitors;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.progress;
using garlaria.engine.progress.events;
using garlaria.engine.scanning.events;
using garlaria.engine.scanning.match;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace garlaria.engine.scanning {
	public class ScanningEngine : IScanningEngine,
		IEventHandler<StartScanEventArgs>,
		IEventHandler<StopScanEventArgs>,
		IEventHandler<ProgressUpdatedEventArgs>
	{
		private static readonly ILogger logger = Log.ForContext<ScanningEngine>();

		private Task scanTask;
		private CancellationToken token;
		private CancellationTokenSource tokenSource;
		private readonly IGameFileMatcher matcher;
		private CancelableTimer autoScanTimer;
		private CancelableTimer startupTimer;

		/// <summary>
		/// Hours between auto scans; DisableAutoScanning sets it to 0, and PerformStartupScan
		/// treats 1 as hourly.
		/// </summary>
		private int autoScanInterval { get; set; }
		public IMessageBus MessageBus { get; set; }
		public IGameCatalog GameCatalog { get; set; }
		public IMonitoredDrives MonitoredDrives { get; set; }
		public GameplayMonitor GamePlayMonitor { get; set; }
		/// <summary>
		/// PerformScan replaces this with a new instance on every run, so Progress returns
		/// whichever instance is current.
		/// </summary>
		private ScanProgress currentStatus = new ScanProgress();

		public ScanningEngine()
		{
			// Windows and Linux share one matcher; only these platforms set matcher, and the
			// subscriptions below assume it was set.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
				matcher = new WindowsGameFileMatcher();
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
				matcher = new OSXGameFileMatcher();
			}
			matcher.GameLocated += (sender, args) => {
				MessageBus?.SendMessage(args);
			};
			// Only the entity name changes here; the step counts stay on the current top-level
			// folder while the matcher reports individual files inside it.
			matcher.FileChecked += (sender, args) => {
				currentStatus.EntityName = args.EntityName;
				MessageBus?.SendMessage(new ProgressUpdatedEventArgs(ProgressType.Scan, currentStatus.CurrentStep, currentStatus.TotalSteps, args.EntityName));
			};
		}

		public async Task Scan()
		{
			// A call during a running scan logs and returns at once without waiting for that scan.
			if ((scanTask != null) && !scanTask.IsCompleted) {
				logger.Warning("Scanner is already running");
				return;
			}
			try {
				tokenSource = new CancellationTokenSource();
				token = tokenSource.Token;
				// Task.Run unwraps the async lambda, so awaiting scanTask waits for all of
				// PerformScan; inside the scan, cancellation is polled between folders rather than
				// enforced by the token passed here.
				scanTask = Task.Run(() => { return PerformScan(); }, token);
				await scanTask;
			}
			catch (Exception ex) {
				logger.Error(ex, "An unexpected error occurred scanning for games");
				currentStatus.Complete();
			}
		}

		public void Stop()
		{
			// Before the first Scan the token is the default one with CanBeCanceled false, so Stop
			// does nothing; after a cancel, repeated calls also do nothing.
			if ((token.IsCancellationRequested == false) && token.CanBeCanceled) {
				tokenSource.Cancel();
				currentStatus.Cancel();
				// The matcher's own flag is set too, because the scan loop only checks the token
				// between folders.
				matcher.IsCancelRequested = true;
				MessageBus?.SendMessage(new ProgressCancelledEventArgs(ProgressType.Scan));
			}
		}

		public ScanProgress Progress {
			get { return currentStatus; }
		}

		public void PerformStartupScan()
		{
			var currentTime = DateTime.Now;
			// An hourly auto scan at the top of the hour is under five minutes away, so it covers
			// startup; at 10:57 the startup scan is skipped and the 11:00 auto scan runs.
			if ((autoScanInterval == 1) && (currentTime.Minute > 55)) {
				logger.Debug("Startup scan requested, but interval is set to hourly and we're less than 5 minutes away from the top of the hour");
				return;
			}
			var startDelay = currentTime.AddMinutes(2);
			logger.Debug("Startup scan requested.  Scanning in 2 minutes");
			// Always two minutes, 120000 ms.
			var timeToStart = startDelay - currentTime;
			startupTimer = CancelableTimer.CreateAndStart(timeToStart.TotalMilliseconds, () => {
				RunScanIfReady("startup scan");
			}, true);
		}

		public void EnableAutoScanning(int autoScanningInterval)
		{
			autoScanInterval = autoScanningInterval;
			var timeUntilNextScan = GetTimeUntilNextAutoScan(autoScanInterval);
			logger.Debug($"Auto scanning timer is being set.  The scanner will run in {timeUntilNextScan.ToReadableTime()}");
			// The first call creates the timer; later calls only retune the existing timer's
			// interval.
			if (autoScanTimer == null) {
				autoScanTimer = CancelableTimer.CreateAndStart(timeUntilNextScan.TotalMilliseconds, OnAutoScanTimerElapsed, false);
			}
			else {
				autoScanTimer.Interval = timeUntilNextScan.TotalMilliseconds;
			}
		}

		public void DisableAutoScanning()
		{
			autoScanTimer?.Stop();
			autoScanInterval = 0;
			autoScanTimer = null;
		}

		/// <summary>
		/// A folder with any one of these attributes is skipped; skipping reparse points keeps
		/// junctions and symbolic links from leading the scan into the same tree twice.
		/// </summary>
		public bool ShouldIgnoreDirectory(DirectoryInfo directory)
		{
			return directory.Attributes.HasFlag(FileAttributes.System)
				|| directory.Attributes.HasFlag(FileAttributes.Hidden)
				|| directory.Attributes.HasFlag(FileAttributes.ReparsePoint)
				|| directory.Attributes.HasFlag(FileAttributes.Offline)
				|| directory.Attributes.HasFlag(FileAttributes.Device);
		}

		private async Task PerformScan()
		{
			// The new instance is marked executing before the first await, so timer checks see a
			// running scan from the start.
			currentStatus = ScanProgress.Start();
			matcher.IsCancelRequested = false;
			await GameCatalog.Refresh();
			var drives = MonitoredDrives.Drives;
			var watch = new Stopwatch();
			watch.Start();
			// The matcher is primed after the refresh so it matches against the current game list.
			matcher.Initialize(GameCatalog.Games);
			MessageBus?.SendMessage(new ProgressStartedEventArgs(ProgressType.Scan));
			foreach (var drive in drives) {
				logger.Information($"Scanning drive '{drive.Name}' for installed games");
				// Only the root's immediate subfolders are listed here, and the progress counts
				// restart for each drive: a drive with 40 folders reports 1/40 up to 40/40.
				var pathsToScan = drive.RootDirectory.GetDirectories();
				var i = 1;
				// On cancellation a completed message is sent here and again after the loop.
				if (token.IsCancellationRequested) {
					MessageBus?.SendMessage(new ProgressCompletedEventArgs(ProgressType.Scan));
					break;
				}
				foreach (var directory in pathsToScan) {
					if (token.IsCancellationRequested) {
						MessageBus?.SendMessage(new ProgressCompletedEventArgs(ProgressType.Scan));
						break;
					}
					MessageBus?.SendMessage(new ProgressUpdatedEventArgs(ProgressType.Scan, i, pathsToScan.Length, directory.FullName));
					// The status is updated with i before the increment, and before the ignore
					// check, so skipped folders still count as steps.
					currentStatus.Update(i++, pathsToScan.Length, directory.FullName, ProgressType.Scan);
					if (ShouldIgnoreDirectory(directory)) {
						logger.Debug($"Ignoring system/hidden directory {directory.Name}");
						continue;
					}
					logger.Information($"Scanning all files in '{directory.Name}' for available games");
					try {
						matcher.PerformMatch(directory);
					}
					catch (UnauthorizedAccessException) {
						logger.Warning($"Got unauthorized access exception on {directory.FullName}.  Falling back to file system scan.");
						try {
							matcher.PerformRecursiveSlowMatch(directory);
						}
						catch (Exception ex) {
							logger.Warning(ex, $"Got an error trying to scan {directory.FullName}.  We've done our best effort.  Skipping directory");
						}
					}
				}
				if (token.IsCancellationRequested) {
					break;
				}
				// Sent only for drives finished without cancellation.
				MessageBus?.SendMessage(new DriveScanEventArgs(drive));
			}
			watch.Stop();
			logger.Information($"Scanning completed in {watch.Elapsed}");
			currentStatus.Complete();
			MessageBus?.SendMessage(new ProgressCompletedEventArgs(ProgressType.Scan));
		}

		/// <summary>
		/// The next run is scheduled right away whether or not a scan started, because
		/// RunScanIfReady does not await Scan.
		/// </summary>
		private void OnAutoScanTimerElapsed()
		{
			RunScanIfReady();
			var nextTimeToRun = GetTimeUntilNextAutoScan(autoScanInterval);
			autoScanTimer.Interval = nextTimeToRun.TotalMilliseconds;
			logger.Information($"Next auto scan is scheduled to run in {nextTimeToRun.ToReadableTime()}");
		}

		private void RunScanIfReady(string scanType = "auto scan")
		{
			// A scan still executing, or a status left cancelled by Stop, blocks timed scans; a
			// cancelled flag is cleared when a running scan calls Complete or a later PerformScan
			// replaces the status.
			if ((currentStatus != null && currentStatus.IsExecuting) || currentStatus.IsCancelled == true) {
				logger.Debug($"The {scanType} timer elapsed, but it looks like another scan is already running");
				return;
			}
			// Timed scans also wait while a gameplay session is open.
			if (GamePlayMonitor.HasOpenSessions == true) {
				logger.Debug($"The {scanType} timer elapsed, but it looks like we're currently in game");
				return;
			}
			logger.Debug($"Performing {scanType}");
			// Not awaited; failures are logged by Scan's own catch.
			Scan();
		}

		/// <summary>
		/// Adds the interval in hours and truncates to the top of that hour: with interval 2 at
		/// 14:37:20 the target is 16:00:00, a wait of 1 h 22 min 40 s, so waits fall between
		/// interval minus one and interval hours.
		/// </summary>
		private TimeSpan GetTimeUntilNextAutoScan(int autoScanInterval)
		{
			var currentTime = DateTime.Now;
			var nextRun = currentTime.AddHours(autoScanInterval);
			nextRun = new DateTime(nextRun.Year, nextRun.Month, nextRun.Day, nextRun.Hour, 0, 0);
			return nextRun - currentTime;
		}

		void IEventHandler<StartScanEventArgs>.HandleMessage(StartScanEventArgs message)
		{
			Scan();
		}

		void IEventHandler<StopScanEventArgs>.HandleMessage(StopScanEventArgs message)
		{
			Stop();
		}

		/// <summary>
		/// Progress messages from the bus overwrite the current status, including its type, and
		/// mark it executing.
		/// </summary>
		void IEventHandler<ProgressUpdatedEventArgs>.HandleMessage(ProgressUpdatedEventArgs message)
		{
			if (currentStatus != null) {
				currentStatus.Update(message.CurrentPosition, message.TotalCount, message.EntityName, message.ProgressType);
			}
		}
	}
}
