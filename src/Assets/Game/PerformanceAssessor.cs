using System;

namespace HOGFramework {
	public enum PerformanceLevel {
		Low,
		High,
	}

	/// <summary>
	/// Rates the machine once, to choose cheaper options (system cursor, low-resolution cutscenes) on a weak one.
	/// </summary>
	public static class PerformanceAssessor {
		private static PerformanceLevel? performance;

		public static PerformanceLevel Performance {
			get {
				if (!performance.HasValue) {
					performance = Environment.ProcessorCount > 1 ? PerformanceLevel.High : PerformanceLevel.Low;
				}
				return performance.Value;
			}
		}
	}
}
