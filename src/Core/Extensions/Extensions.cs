using System.Threading;

namespace CyteNor.Core.Extensions
{
    using System;

    using CyteNor.Core.DateAndTimeTools;

    /// <summary>
    ///     Méthodes d'extensions agissant sur les dates et heures
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Get the last day of the month associated with the datetime calling this method
        /// </summary>
        /// <param name="dateTimeReference">
        /// The date time associated with the desired month
        /// </param>
        /// <returns>
        /// A DateTime corresponding to the last day of the month of DateTimeReference
        /// </returns>
        public static DateTime GetDernierJourDuMois(this DateTime dateTimeReference)
        {
            // Only the month and year are used. The day and time of the reference date are
            // ignored. For example, 2024-02-10 gives 2024-02-29 23:00.
            return DateTimeTools.GetDernierJourDuMois(dateTimeReference.Month, dateTimeReference.Year);
        }

        /// <summary>
        /// Get the last day of the month associated with the datetime calling this method, and check for null values
        /// </summary>
        /// <param name="dateTimeReference">
        /// The date time associated with the desired month, and being tested for null as well
        /// </param>
        /// <returns>
        /// A DateTime corresponding to the last day of the month of DateTimeReference
        /// </returns>
        public static DateTime? GetDernierJourDuMois(this DateTime? dateTimeReference)
        {
            // A null input gives null instead of throwing.
            return dateTimeReference.HasValue ? dateTimeReference.Value.GetDernierJourDuMois() : default(DateTime?);
        }
    }

    public static class DecimalExtensions
    {
        /// <summary>
        /// Formatte a decimal number according to the (french) locale culture.
        /// Separates groups of thousands by spaces, and put two zeros after the decimal separator
        /// </summary>
        /// <param name="chiffreReference">
        /// The decimal number to format into a string
        /// </param>
        /// <returns>
        /// The resulting string
        /// </returns>
        public static string FormatToDecimalLocaleCulture(this decimal chiffreReference)
        {
            // A clone is taken because the current culture may be read-only. Changing the clone
            // leaves the thread's culture untouched.
            var cultureInfoThatCanBeModified = (System.Globalization.CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfoThatCanBeModified.NumberFormat.NumberDecimalSeparator = @".";

            // The format string always contains "." here. The spaces are literal characters and
            // are not the culture's group separator.
            string format = string.Format("# ### ### ### ### ### ##0{0}00", cultureInfoThatCanBeModified.NumberFormat.NumberDecimalSeparator);
            // ToString uses the thread's current culture, not the clone. So the "." in the format
            // is shown with that culture's decimal separator.
            return chiffreReference.ToString(format);
        }
    }
}
