using System;
using System.Globalization;
using System.Windows.Data;

namespace Caldevan.Controls.Converters
{
    /// <summary>
    /// Converter für die Zeit-Formatierung
    /// </summary>
    public class TimeTextConverter : IValueConverter
    {
        #region Methods (3) 

        // Public Methods (2) 

        /// <summary>
        /// converts a DateTime to the expected locale time-specific format
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime, including null, converts to null.
            if (value is DateTime)
            {
                var date = (DateTime)value;
                // Always 24-hour hours and minutes, and the ':' becomes the current culture's time
                // separator. For example, 14:05 gives "14:05 heures" for "fr" and "ore 14:05" for
                // "it".
                return String.Format(GetStringTimeTemplate(), date.ToString("HH:mm"));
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
            throw new NotImplementedException();
        }

        // Private Methods (1) 

        /// <summary>
        /// returns the locale-specific time-format just like '{0} Uhr'
        /// </summary>
        /// <returns></returns>
        private static string GetStringTimeTemplate()
        {
            // The language comes from CaldevanCore, not from the culture argument. Unknown codes get
            // the German form.
            switch (CaldevanCore.Current.CurrentCultureCode)
            {
                case "fr":
                    return "{0} heures";
                case "it":
                    return "ore {0}";
                case "en":
                    return "{0}";
                default:
                    return "{0} Uhr";
            }
        }


        #endregion Methods 
    }
}
