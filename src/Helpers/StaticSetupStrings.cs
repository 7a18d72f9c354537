/*
 * Holds fixed text for stored setup data: section headers, boolean and not-applicable markers, log
 * file type identifiers, charting mode names, and the labels that start the main and per-diagram
 * setting lines.
 */
namespace LogViewer.Helpers
{
	public class StaticSetupStrings
	{
		/// <summary>
		/// Both headers are a '#' followed by a dashed line and the section name, which keeps them
		/// distinct from the colon-terminated setting labels below.
		/// </summary>
		public const string MainHeader = "# ------------------------------- Main";

		public const string DiagramHeader = "# ------------------------------- Diagram";

		public const string BoolFalse = "False";

		public const string BoolTrue = "True";

		public const string NotApplicable = "N/A";

		/// <summary>
		/// Identifiers of the supported log file types, one per logging application.
		/// </summary>
		public const string LogFileTypeAfterburner = "AFTERBURNER";

		public const string LogFileTypeAida = "AIDA64";

		public const string LogFileTypeHwInfo = "HWINFO";

		public const string LogFileTypeGpuz = "GPU-Z";

		/// <summary>
		/// Names of the three diagram kinds a diagram can be set to.
		/// </summary>
		public const string ChartingModeTimeline = "Timeline";

		public const string ChartingModeStatistic = "Statistic";

		public const string ChartingModeTriple = "Triple";

		public const string DiagramLocked = "locked";

		// Main
		public const string LogApplication = "Log Application:";

		public const string NumberOfDiagrams = "Number of diagrams:";

		public const string NumberOfFiles = "Number of files:";

		public const string TwoColumns = "Two columns:";

		public const string ShowFiles = "Show files:";

		public const string SimpleMode = "Simple mode:";

		public const string DarkMode = "Dark mode:";

		// Diagram
		public const string ChartMode = "Diagram type:";

		public const string LogCategory = "Log category:";

		/// <summary>
		/// Numbered labels for the three category slots of one diagram, matching the three series
		/// the statistic and timeline views combine.
		/// </summary>
		public const string LogCategory1 = "Log category 1:";

		public const string LogCategory2 = "Log category 2:";

		public const string LogCategory3 = "Log category 3:";

		public const string NrOfLogCategoriesSameFile = "Number of categories same file:";

		/// <summary>
		/// Labels for whether range merging is on and for its range count.
		/// </summary>
		public const string QuantizationIsUsed = "Quantization is used:";

		public const string QuantizationNrOfRanges = "Number of ranges:";

		public const string TripleMinimumIsEnabled = "Triple minimum is shown:";

		public const string TripleAverageIsEnabled = "Triple average is shown:";

		public const string TripleMaximumIsEnabled = "Triple maximum is shown:";
	}
}
