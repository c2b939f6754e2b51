/*
 * DataTemplateSelector whose choice is made entirely by a delegate given at construction;
 * SelectTemplate passes item and container straight to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CALTADEX.UIKit {
    public sealed class ManualDataTemplateSelector : DataTemplateSelector {
        private Func<object, DependencyObject, DataTemplate> _implementation;

        public ManualDataTemplateSelector(Func<object, DependencyObject, DataTemplate> implementation) {
            _implementation = implementation;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            return _implementation(item, container);
        }
    }
}
