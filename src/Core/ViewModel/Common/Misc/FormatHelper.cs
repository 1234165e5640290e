/*
 * Formats values for display: time spans as a run of localized units, large numbers with a
 * localized thousands suffix, and prices in USD. GetDateTimeString passes the mode's integer value
 * to GetTime as the limit on how many units appear.
 */
using System;
using System.Globalization;
using System.Text;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.ViewModel.Common.Misc
{
	public static class FormatHelper
	{
		public const string UsdFormat = "{0} USD";

		/// <summary>
		/// Stands for a bonus that is not known, such as another player's.
		/// </summary>
		public const string DefaultTextBonus = "?";

		public static string GetDateTimeString(this TimeSpan time, DateFormatModes mode = DateFormatModes.Full, bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false, bool showEmptyValues = false)
		{
			return FormatHelper.GetTime((int)mode, time, colonFormat, isLongLocalizationStr, ignoreWeeks, showEmptyValues);
		}

		/// <summary>
		/// unitNumber starts at 1 and a unit is added only while unitNumber != maxCount, so at most maxCount-1
		/// units appear. For example, 2d 3h 5m with maxCount 3 gives "2d 3h".
		/// </summary>
		private static string GetTime(int maxCount, TimeSpan time, bool colonFormat = false, bool isLongLocalizationStr = false, bool ignoreWeeks = false, bool showEmptyValues = false)
		{
			int weeks = ignoreWeeks ? 0 : time.Days / 7;
			int days = time.Days - weeks * 7;
			int unitNumber = 1;
			string format = !isLongLocalizationStr ? "{0}{1} " : "{0} {1} ";
			// Colon mode applies only below one day; when weeks or days are present, the labelled
			// format is used instead.
			colonFormat = colonFormat && weeks == 0 && days == 0;
			string unitFormat = !colonFormat ? format : "{0:00}{1} ";
			// Outside colon or showEmptyValues mode unitNumber never exceeds 6, so zero units are always
			// skipped. In colon mode, zeros after the first shown unit are kept.
			int zeroThreshold = !showEmptyValues && !colonFormat ? 6 : 1;
			string weeksLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_weeks" : "command_timeString_weeks_long");
			string daysLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_days" : "command_timeString_days_long");
			string hoursLabel = !colonFormat ? Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_hours" : "command_timeString_hours_long") : " :";
			string minutesLabel = !colonFormat ? Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_minutes" : "command_timeString_minutes_long") : " :";
			string secondsLabel = Localizer.SafeLocalize(!isLongLocalizationStr ? "command_timeString_seconds" : "command_timeString_seconds_long");
			if (colonFormat)
			{
				// Colon mode always uses the ThreeValues limit, whatever mode was passed.
				maxCount = (int)DateFormatModes.ThreeValues;
			}
			var stringBuilder = new StringBuilder();
			if (weeks != 0)
			{
				stringBuilder.Append(string.Format(unitFormat, weeks, weeksLabel));
				++unitNumber;
			}
			if ((days != 0 || unitNumber > zeroThreshold) && unitNumber != maxCount)
			{
				stringBuilder.Append(string.Format(unitFormat, days, daysLabel));
				++unitNumber;
			}
			if ((time.Hours != 0 || unitNumber > zeroThreshold) && unitNumber != maxCount)
			{
				stringBuilder.Append(string.Format(unitFormat, time.Hours, hoursLabel));
				++unitNumber;
			}
			if ((time.Minutes != 0 || unitNumber > zeroThreshold) && unitNumber != maxCount)
			{
				stringBuilder.Append(string.Format(unitFormat, time.Minutes, minutesLabel));
				++unitNumber;
			}
			// Leading zero units are skipped even with showEmptyValues or in colon mode, so when
			// weeks through minutes are all zero, or the limit is 1, only seconds are returned,
			// unpadded.
			if (unitNumber == 1)
			{
				return string.Format(format, time.Seconds, secondsLabel).TrimEnd();
			}
			if ((time.Seconds != 0 || unitNumber >= zeroThreshold) && unitNumber < maxCount)
			{
				stringBuilder.Append(string.Format(unitFormat, time.Seconds, !colonFormat ? secondsLabel : string.Empty));
			}
			// The first shown unit is never zero, so TrimStart('0') only strips the colon-mode
			// padding: with hours, minutes and seconds shown, "05 : 30 : 12 " becomes "5 : 30 :
			// 12".
			return stringBuilder.ToString().TrimStart('0').TrimEnd();
		}

		public static string FormatNumber(double count, int rangeValue = 1000)
		{
			// The threshold is rangeValue but the divisor is always 1000, and the shortened form
			// uses the current culture. A count of 1500 gives "1.5" plus the suffix, and 2000
			// gives "2" because #.# drops a zero decimal. With rangeValue 10000, a count of 5000
			// is printed whole.
			if (count >= rangeValue || count <= -rangeValue)
			{
				return string.Format("{0:#.#}{1}", Math.Round(count / 1000.0, 1), Localizer.Instance.Localize("command-shortening-thousand"));
			}
			return count.ToString(CultureInfo.InvariantCulture);
		}

		public static string PriceInUsd(double price)
		{
			return string.Format("{0} USD", price);
		}
	}
}
