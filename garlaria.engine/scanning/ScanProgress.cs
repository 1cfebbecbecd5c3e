/*
 * Tracks one scan's state: whether it is running or was cancelled, which entity it is on, and the
 * step counts behind its percentage. Start gives a running instance and Update advances it and
 * marks it running again. Complete and Cancel end it and clear the entity name, but both leave the
 * step counts as they were.
 */
using System;
using garlaria.engine.progress;

namespace garlaria.engine.scanning {
	public class ScanProgress
	{
		public static ScanProgress Start()
		{
			return new ScanProgress { IsExecuting = true, ProgressType = ProgressType.Fetch };
		}

		public ScanProgress()
		{
			IsExecuting = false;
			IsCancelled = false;
			EntityName = string.Empty;
			CurrentStep = 0;
			TotalSteps = 0;
		}

		public bool IsExecuting { get; set; }
		public bool IsCancelled { get; set; }
		public string EntityName { get; set; }
		public int CurrentStep { get; set; }
		public int TotalSteps { get; set; }
		public ProgressType ProgressType { get; set; }

		/// <summary>
		/// A zero TotalSteps returns 0 rather than dividing by zero; step 3 of 12 gives 3 / 12 *
		/// 100 = 25.0.
		/// </summary>
		public double PercentComplete {
			get {
				if (TotalSteps != 0) {
					return Convert.ToDouble(CurrentStep) / Convert.ToDouble(TotalSteps) * 100;
				}
				return 0;
			}
		}

		public void Complete()
		{
			IsExecuting = false;
			IsCancelled = false;
			EntityName = string.Empty;
		}

		public void Cancel()
		{
			IsExecuting = false;
			IsCancelled = true;
			EntityName = string.Empty;
		}

		public void Update(int currentStep, int totalSteps, string entityName, ProgressType progressType)
		{
			IsExecuting = true;
			IsCancelled = false;
			CurrentStep = currentStep;
			TotalSteps = totalSteps;
			EntityName = entityName;
			ProgressType = progressType;
		}
	}
}
