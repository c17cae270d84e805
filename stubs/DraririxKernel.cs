// Stand-in for the DraririxKernel kernel library, which no package registry serves.
// It holds only the members that the Now library calls.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DraririxKernel.Date;

namespace DraririxKernel
{
    public static class SpecialSymbols
    {
        public const string NBSP = "\u00A0";
    }
}

namespace DraririxKernel.Extensions
{
    public static class KernelExtensions
    {
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static bool IsNullOrTrimEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotNullOrTrimEmpty(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsIgnoreCaseEqual(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDisplayName(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var display = field?.GetCustomAttribute<DisplayAttribute>();
            return display?.GetName() ?? value.ToString();
        }

        public static IntDateTime ToIntDateTime(this DateTime value)
        {
            return new IntDateTime(value);
        }
    }
}

namespace DraririxKernel.Date
{
    /// <summary>
    /// A date as the integer yyyyMMdd
    /// </summary>
    public struct IntDateTime
    {
        public IntDateTime(DateTime value)
        {
            Date = value.Year * 10000 + value.Month * 100 + value.Day;
        }

        public int Date { get; }
    }

    public class Period
    {
        public Period(DateTime from, DateTime to)
        {
            StrictFrom = from;
            StrictTo = to;
        }

        public DateTime StrictFrom { get; }
        public DateTime StrictTo { get; }
        public TimeSpan Duration => StrictTo - StrictFrom;
    }
}

namespace DraririxKernel.Globalization
{
    public static class CultureHelper
    {
        /// <summary>
        /// Week of the year: ISO-8601 unless a culture is given
        /// </summary>
        public static int GetWeekOfYear(DateTime date, CultureInfo culture = null)
        {
            if (culture == null)
                return ISOWeek.GetWeekOfYear(date);
            var format = culture.DateTimeFormat;
            return culture.Calendar.GetWeekOfYear(date, format.CalendarWeekRule, format.FirstDayOfWeek);
        }

        /// <summary>
        /// Monday to Sunday of an ISO-8601 week
        /// </summary>
        public static Period GetWeekPeriod(int year, int week)
        {
            var monday = ISOWeek.ToDateTime(year, week, DayOfWeek.Monday);
            return new Period(monday, monday.AddDays(7).AddTicks(-1));
        }

        public static string MonthName(DateTime date)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
        }
    }
}
