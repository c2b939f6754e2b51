using System;

namespace CALTADEX.UIKit.Controls {
    /// <summary>
    /// Carries the value a Toggle asks to be set to.
    /// </summary>
    public class BoolEventArgs : EventArgs {
        public bool Value { get; }

        public BoolEventArgs(bool value) {
            Value = value;
        }
    }
}
