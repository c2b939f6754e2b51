using System.Linq;
using System.Windows.Forms;

namespace Mimera.Common.Installation.Forms
{
    /// <summary>
    /// This is an interface used to show generic windows.
    /// </summary>
    public interface IInstallationUtilities
    {
        /// <summary>
        /// Shows a message window and sets an icon on the window according to the provided MessageBoxIcon.
        /// </summary>
        /// <param name="message">Message that will be displayed.</param>
        /// <param name="mainWindowTitle">Title of the message window.</param>
        /// <param name="icon">Icon that should be displayed in the message window.</param>
        void ShowMessage(string message, string mainWindowTitle, MessageBoxIcon icon);

        /// <summary>
        /// Shows a message window and sets an icon on the window according to the provided MessageBoxIcon.
        /// </summary>
        /// <param name="message">Message that will be displayed.</param>
        /// <param name="mainWindowTitle">Title of the message window.</param>
        /// <param name="messageBoxButtons">Buttons that should be displayed in the window.</param>
        /// <param name="icon">Icon that should be displayed in the message window.</param>
        /// <param name="defaultButton">The default button that should be selected when the window is displayed.</param>
        /// <returns>DialogResult indicating which button was pressed</returns>
        DialogResult ShowMessage(string message, string mainWindowTitle, MessageBoxButtons messageBoxButtons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        /// <summary>
        /// Gets the UI Window handle from the MainWindowTitle.
        /// </summary>
        /// <param name="mainWindowTitle">MainWindowTitle to be searched for being installed Window.</param>
        /// <returns>Window</returns>
        IWin32Window GetInstalledWindowHandle(string mainWindowTitle);

        /// <summary>
        /// Gets the UI Window handle from process name and MainWindowTitle.
        /// </summary>
        /// <param name="processName">Process name to be searched for.</param>
        /// <param name="mainWindowTitle">MainWindowTitle to be searched for.</param>
        /// <returns>Window</returns>
        IWin32Window GetWindowHandle(string processName, string mainWindowTitle);
    }
}
