using System;
using System.Windows.Controls;

namespace CALTADEX.UIKit.Controls {
    /// <summary>
    /// A check box that reports a click instead of changing itself: Toggled carries the opposite of
    /// the shown value, and IsChecked keeps following its binding, so the box shows the stored value
    /// once the handler has saved it (and the old one when saving fails).
    /// </summary>
    public class Toggle : CheckBox {
        public event EventHandler<BoolEventArgs> Toggled;

        protected override void OnToggle() {
            Toggled?.Invoke(this, new BoolEventArgs(IsChecked != true));
        }
    }
}
