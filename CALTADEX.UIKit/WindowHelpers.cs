using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CALTADEX.UIKit {
    /// <summary>
    /// Extensions that let a control open windows and menus of its own and find the elements it sits in.
    /// </summary>
    public static class WindowHelpers {
        /// <summary>
        /// The nearest ancestor of type T, through the visual tree and, where an element has no visual
        /// parent, the logical tree. The element itself is not considered. Null when there is none.
        /// </summary>
        public static T findParent<T>(this DependencyObject element) where T : DependencyObject {
            for (var p = parentOf(element); p != null; p = parentOf(p)) {
                if (p is T found)
                    return found;
            }
            return null;
        }

        static DependencyObject parentOf(DependencyObject d) {
            var visual = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : null;
            return visual ?? LogicalTreeHelper.GetParent(d);
        }

        static Window ownerOf(DependencyObject element) => element as Window ?? element.findParent<Window>();

        /// <summary>
        /// Shows the window as a dialog, owned by the caller's window unless it has an owner already,
        /// then hands the window and its dialog result to then.
        /// </summary>
        public static void showWindow<T>(this DependencyObject element, T window, Action<T, bool?> then = null) where T : Window {
            if (window.Owner == null)
                window.Owner = ownerOf(element);
            var result = window.ShowDialog();
            then?.Invoke(window, result);
        }

        /// <summary>
        /// Shows the window without waiting for it, owned by the caller's window unless it has an
        /// owner already.
        /// </summary>
        public static void showModelessWindow(this DependencyObject element, Window window) {
            if (window.Owner == null)
                window.Owner = ownerOf(element);
            window.Show();
        }

        /// <summary>
        /// A menu item that runs action when clicked.
        /// </summary>
        public static MenuItem menuItem(this DependencyObject element, string header, Action action) {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            return item;
        }

        /// <summary>
        /// Opens a context menu at the mouse with the given items; null items are skipped.
        /// </summary>
        public static void showMenu(this FrameworkElement element, IEnumerable<MenuItem> items) {
            var menu = new ContextMenu { PlacementTarget = element, Placement = PlacementMode.MousePoint };
            foreach (var item in items) {
                if (item != null)
                    menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        public static void showMenu(this FrameworkElement element, params MenuItem[] items) =>
            showMenu(element, (IEnumerable<MenuItem>)items);

        /// <summary>
        /// Runs action with the Tag of the element that raised an event, when the Tag is a T.
        /// </summary>
        public static void withTag<T>(this DependencyObject element, object sender, Action<T> action) {
            var tag = sender is FrameworkElement fe ? fe.Tag : (sender as FrameworkContentElement)?.Tag;
            if (tag is T value)
                action(value);
        }
    }
}
