/*
 * Delegate-backed WPF converters, so bindings can run supplied code instead of dedicated converter
 * classes. TLValueConverter passes value and parameter to its forward delegate. Its parameterless
 * constructor leaves that delegate null, so Set must install code on the resource instance before
 * any binding converts. ConvertBack throws unless a back delegate was given. TLMultiValueConverter
 * converts one way only and returns null from ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using System.Windows.Markup;

namespace CALTADEX.UIKit {
    public class TLValueConverter : IValueConverter {
        private Func<object, object, object> _code;
        private Func<object, object, object> _back;

        public TLValueConverter(Func<object, object, object> code, Func<object, object, object> back = null) {
            _code = code;
            _back = back;
        }

        // designer requires parameterless ctor
        public TLValueConverter() { }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return _code(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (_back == null)
                throw new NotImplementedException();
            return _back(value, parameter);
        }

        /// <summary>
        /// Casts the resource found under key, so this throws if that key holds another type; only
        /// the forward delegate is replaced.
        /// </summary>
        public static void Set(ResourceDictionary resources, string key, Func<object, object, object> code) {
            ((TLValueConverter)resources[key])._code = code;
        }
    }
    
    public class TLMultiValueConverter : IMultiValueConverter {
        private Func<object[], object, object> _code;

        public TLMultiValueConverter(Func<object[], object, object> code) {
            _code = code;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return _code(values, parameter);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
