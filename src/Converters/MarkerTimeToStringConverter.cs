/*
 * Formats a marker timestamp as "@ " plus its clock time, leaving out the hour part when it is
 * zero and adding milliseconds when needed. The milliseconds flag is static, so it is shared by
 * every instance and is never cleared once set.
 */
namespace LogViewer.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// Converts a DateTime to right time string.
	/// </summary>
	[ValueConversion(typeof(DateTime), typeof(string))]
	public class MarkerTimeToStringConverter : System.Windows.Markup.MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Once milliseconds were found, all following marker times are shown with milliseconds
		/// </summary>
		private static bool _millisecondsFound;

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string dateTimeStr = string.Empty;
			if (value is DateTime)
			{
				DateTime dateTimeValue = (DateTime)value;
				// Hours and minutes are not zero-padded, e.g. 1:03:44 with an hour and 3:44
				// without.
				if (dateTimeValue.Hour > 0)
				{
					dateTimeStr = string.Format("{0:H:mm:ss}", dateTimeValue);
				}
				else
				{
					dateTimeStr = string.Format("{0:m:ss}", dateTimeValue);
				}

				if (dateTimeValue.Millisecond > 0 || _millisecondsFound)
				{
					// show milliseconds only if <> 0 || found earlier 
					// (else for log lines 224 224.045 the marker values would be inappropriate: 3:44.0 while values in diagram are 3:44.045
					string ms = string.Format("{0}", dateTimeValue.Millisecond);
					// Milliseconds are padded to three digits, so 45 ms gives .045; a zero value
					// after the flag is set gives .000.
					dateTimeStr += "." + ms.PadLeft(3, '0');
					_millisecondsFound = true;
				}
			}

			// Input that is not a DateTime still returns the "@ " prefix followed by nothing.
			return "@ " + dateTimeStr;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
