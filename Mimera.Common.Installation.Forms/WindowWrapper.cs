/*
 * Wraps a raw native window handle so it can serve as an IWin32Window dialog owner.
 */
using System;
using System.Windows.Forms;

namespace Mimera.Common.Installation.Forms
{
    public class WindowWrapper : IWin32Window
    {
        readonly IntPtr _hwnd;

        public WindowWrapper (IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
