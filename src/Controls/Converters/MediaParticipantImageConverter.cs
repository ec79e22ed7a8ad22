using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Caldevan.Logic;

namespace Caldevan.Controls.Converters
{
    /// <summary>
    /// Converter für die Image-Zuordnung bei Teilnehmern
    /// </summary>
    public class MediaParticipantImageConverter : IValueConverter
    {
        #region Methods (2) 

        // Public Methods (2) 

        /// <summary>
        /// convert an element-list to the item with {parameter} index
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a participant sequence, including null, gives null.
            if (value is IEnumerable<MediaParticipantInfo>)
            {
                var participants = (IEnumerable<MediaParticipantInfo>)value;

                int index;
                // ConverterParameter must be set, because a null parameter throws here. It holds a
                // zero-based index in invariant digits: "0" picks the first participant and "2"
                // the third. Non-numeric text gives null.
                if (Int32.TryParse(parameter.ToString(), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                {
                    // Out-of-range indexes, negative or past the end, give null instead of
                    // throwing.
                    var element = participants.ElementAtOrDefault(index);
                    if (element != null)
                    {
                        return element.ImageUri;
                    }
                }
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


        #endregion Methods 
    }
}
