/*
 * One-way WPF converter that shows a CurveType value as its long name from CurveTypeDescription;
 * ConvertBack throws, so bindings using it must not write back.
 */
using System;
using System.Windows.Data;

namespace CALTADEX.ImageCalibration.Gen {
    public class CurveNameConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return CurveTypeDescription.CurveTypeLongName((CurveType)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
