/*
 * Turns a time span into a short phrase that uses only its largest whole unit, from seconds up to
 * years, with unit words taken from resources. Weeks, months and years are derived from the
 * whole-day count.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToFormattedString(this TimeSpan timeSpan)
        {
            var unit = Resources.Second;
            var value = timeSpan.Seconds;

            // Each later check overwrites the earlier one, so the largest unit with a count of at
            // least 1 wins. The checks read components, not totals, so 90 seconds gives "1 minute"
            // and 45 days gives "1 month".
            if (timeSpan.Minutes >= 1)
            {
                value = timeSpan.Minutes;
                unit = Resources.Minute;
            }

            if (timeSpan.Hours >= 1)
            {
                value = timeSpan.Hours;
                unit = Resources.Hour;
            }

            if (timeSpan.Days >= 1)
            {
                value = timeSpan.Days;
                unit = Resources.Day;
            }

            if (GetWeeksCount(timeSpan) >= 1)
            {
                value = GetWeeksCount(timeSpan);
                unit = Resources.Week;
            }

            if (GetMonthsCount(timeSpan) >= 1)
            {
                value = GetMonthsCount(timeSpan);
                unit = Resources.Month;
            }

            if (GetYearsCount(timeSpan) >= 1)
            {
                value = GetYearsCount(timeSpan);
                unit = Resources.Year;
            }

            // Only counts above 1 are pluralised, so zero seconds keeps the singular unit.
            if (value > 1)
            {
                unit = GetPlural(unit);
            }

            return $"{value} {unit}";
        }

        /// <summary>
        /// The singular resource text is compared with English literals, and text that matches none
        /// of them is returned unchanged.
        /// </summary>
        private static string GetPlural(string unit)
        {
            switch (unit)
            {
                case "second":
                    return Resources.Seconds;
                case "minute":
                    return Resources.Minutes;
                case "hour":
                    return Resources.Hours;
                case "day":
                    return Resources.Days;
                case "week":
                    return Resources.Weeks;
                case "month":
                    return Resources.Months;
                case "year":
                    return Resources.Years;
                default:
                    return unit;
            }
        }

        private static int GetYearsCount(this TimeSpan timespan)
        {
            // 365.2425 is the mean Gregorian year in days, and 30.436875 is a twelfth of it. The
            // casts truncate, so 400 days gives 1 year.
            return (int)(timespan.Days / 365.2425);
        }

        private static int GetMonthsCount(this TimeSpan timespan)
        {
            return (int)(timespan.Days / 30.436875);
        }

        private static int GetWeeksCount(this TimeSpan timespan)
        {
            return timespan.Days / 7;
        }
    }
}
