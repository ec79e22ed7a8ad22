/*
 * Turns a DateTime into display text for one-way bindings. Dates within today's calendar day
 * become a localized "today" word, dates within tomorrow become a localized "tomorrow" word, and
 * any other date gets a fixed day.month.year pattern. Both localized words take their language
 * from CaldevanCore rather than from the binding's culture argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Caldevan.Controls.Converters
{
    public class DateTextConverter : IValueConverter
    {
        #region Methods (4) 

        // Public Methods (2) 

        /// <summary>
        /// converts a DateTime to the expected locale date-specific format
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a boxed DateTime, including null, yields null.
            if (value is DateTime)
            {
                var date = (DateTime)value;

                // Both checks compare against local midnight. A value on today's date at 23:59 is
                // "today", and midnight tomorrow falls through to the next check.
                if (date >= DateTime.Today && date < DateTime.Today.AddDays(1))
                {
                    return GetStringToday();
                }

                if (date >= DateTime.Today.AddDays(1) && date < DateTime.Today.AddDays(2))
                {
                    return GetStringTomorrow();
                }

                // The pattern ignores the culture argument. Dots are literal in custom format
                // strings, so the output always uses two-digit day, month and year separated by
                // dots.
                return date.ToString("dd.MM.yy");
            }

            return null;
        }

        /// <summary>
        /// not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because converting back always
            // throws.
            throw new NotImplementedException();
        }

        // Private Methods (2) 

        private static string GetStringToday()
        {
            // The language code comes from CaldevanCore. Any code other than fr, it or en,
            // including null, gets the German word.
            switch (CaldevanCore.Current.CurrentCultureCode)
            {
                case "fr":
                    return "Aujourd'hui";
                case "it":
                    return "Oggi";
                case "en":
                    return "Today";
                default:
                    return "Heute";
            }
        }

        private static string GetStringTomorrow()
        {
            switch (CaldevanCore.Current.CurrentCultureCode)
            {
                case "fr":
                    return "Demain";
                case "it":
                    return "Domani";
                case "en":
                    return "Tomorrow";
                default:
                    return "Morgen";
            }
        }


        #endregion Methods 
    }
}
