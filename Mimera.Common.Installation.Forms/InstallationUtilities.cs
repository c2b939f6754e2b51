/*
 * Shows installer messages owned by a window of a running msiexec process, finds windows of
 * running processes by name and by a case-insensitive title fragment, and reads the installed .NET
 * Framework release and Windows Installer product data. The public ShowMessage overloads call the
 * private one, which asks GetInstalledWindowHandle for an owner when none is given. If no owner is
 * found, it shows a topmost dialog instead. Window lookups wrap the found native handle in
 * WindowWrapper. For product queries, an upgrade code gives a product code, which GetProductInfo
 * turns into a version or install folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using Mimera.Common.Installation.Forms.Control;

namespace Mimera.Common.Installation.Forms
{
    public static class InstallationUtilities
    {
        /// <summary>
        /// Logs every message first. A missing title is only logged, not rejected. With no owner
        /// given, the msiexec window whose title contains mainWindowTitle becomes the owner. With
        /// no owner at all, a MessageBoxOnTop dialog is shown and then disposed after it closes. If
        /// anything throws, the error is logged and a plain ownerless MessageBox is shown, which
        /// does not use defaultButton.
        /// </summary>
        static DialogResult ShowMessage (IWin32Window windowHandle, string message, string mainWindowTitle, MessageBoxButtons messageBoxButtons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            try
            {
                LogFile.Out (message);

                if (string.IsNullOrEmpty (mainWindowTitle))
                {
                    LogFile.Out ("Error Does not got any mainWindowHandle.");
                }

                if (windowHandle == null)
                {
                    windowHandle = GetInstalledWindowHandle (mainWindowTitle);
                }

                if (windowHandle != null)
                {
                    return MessageBox.Show (windowHandle, message, mainWindowTitle, messageBoxButtons, icon, defaultButton);
                }

                LogFile.Out ("Does not got any WindowHandle - using '" + mainWindowTitle + "'.");
                MessageBoxOnTop messageBoxOnTop = new MessageBoxOnTop (message, mainWindowTitle, messageBoxButtons, icon, defaultButton);
                DialogResult dialogResult = messageBoxOnTop.ShowDialog ();
                messageBoxOnTop.Dispose ();
                return dialogResult;
            }
            catch (Exception ex)
            {
                LogFile.Out ("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            return MessageBox.Show (message, mainWindowTitle, messageBoxButtons, icon);
        }

        /// <summary>
        /// Offers only an OK button with the first button as default, and drops the DialogResult.
        /// </summary>
        public static void ShowMessage (string message, string mainWindowTitle, MessageBoxIcon icon)
        {
            ShowMessage (message, mainWindowTitle, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Passes a null owner so the private overload searches for the msiexec window by title.
        /// </summary>
        public static DialogResult ShowMessage (string message, string mainWindowTitle, MessageBoxButtons messageBoxButtons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return ShowMessage (null, message, mainWindowTitle, messageBoxButtons, icon, defaultButton);
        }

        /// <summary>
        /// Returns null for an empty title, when no msiexec process has a main window title
        /// containing it (compared upper-cased in the invariant culture), or on an error.
        /// </summary>
        public static IWin32Window GetInstalledWindowHandle (string mainWindowTitle)
        {
            try
            {
                if (string.IsNullOrEmpty (mainWindowTitle))
                {
                    LogFile.Out ("ERROR: argument 'mainWindowTitle' is null or empty.");
                    return null;
                }

                string processName = "msiexec.exe";
                // Cuts the name at its last dot, so the search is for processes named "msiexec".
                Process[] foundProcesses = Process.GetProcessesByName (processName.Substring (0, processName.LastIndexOf ('.')));
                WindowWrapper windowWrapper = null;

                // The loop does not stop at a match, so when several processes match, the last one
                // in the array supplies the handle; every process is disposed either way.
                foreach (Process process in foundProcesses)
                {
                    if (process.MainWindowTitle.ToUpper (CultureInfo.InvariantCulture).Contains (mainWindowTitle.ToUpper (CultureInfo.InvariantCulture)))
                    {
                        windowWrapper = new WindowWrapper (process.MainWindowHandle);
                    }

                    process.Dispose ();
                }

                return windowWrapper;
            }
            catch (Exception ex)
            {
                LogFile.Out ("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the window handle.
        /// </summary>
        /// <param name="processName">The process name.</param>
        /// <param name="mainWindowTitle">unique main window title. Can be null or empty.</param>
        /// <returns>the window handle or null if it is not found.</returns>
        public static IWin32Window GetWindowHandle (string processName, string mainWindowTitle)
        {
            WindowWrapper windowWrapper = null;

            try
            {
                if (string.IsNullOrEmpty (processName))
                {
                    LogFile.Out ("ERROR: argument 'processName' is null or empty.");
                    return null;
                }

                // Names are looked up without their extension: "setup.exe" becomes "setup",
                // "my.app.exe" becomes "my.app", and "setup" (index -1) is used as it is.
                int extensionIndex = processName.LastIndexOf ('.');
                Process[] foundProcesses = Process.GetProcessesByName (extensionIndex < 0 ? processName : processName.Substring (0, extensionIndex));


                // With no title, the first process returned is used, whatever its window; with no
                // process found, null is returned.
                if (string.IsNullOrEmpty (mainWindowTitle))
                {
                    if (foundProcesses.Length > 0)
                    {
                        windowWrapper = new WindowWrapper (foundProcesses[0].MainWindowHandle);
                    }
                }
                else
                {
                    windowWrapper = FindWindow (mainWindowTitle, foundProcesses);
                }
            }
            catch (Exception ex)
            {
                LogFile.Out ("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }
            return windowWrapper;
        }

        /// <summary>
        /// Returns a wrapper for the first process whose main window title contains
        /// mainWindowTitle, ignoring case by invariant upper-casing. Returns null for a null array,
        /// an empty title or no match.
        /// </summary>
        public static WindowWrapper FindWindow (string mainWindowTitle, Process[] foundProcesses)
        {
            if (foundProcesses == null || string.IsNullOrEmpty (mainWindowTitle))
            {
                return null;
            }

            foreach (Process foundProcess in foundProcesses)
            {
                if (foundProcess.MainWindowTitle.ToUpper (CultureInfo.InvariantCulture).Contains (mainWindowTitle.ToUpper (CultureInfo.InvariantCulture)))
                {
                    return new WindowWrapper (foundProcess.MainWindowHandle);
                }
            }

            return null;
        }

        /// <summary>The lowest Release value of .NET Framework 4.7.2 in the registry.</summary>
        public const int DotNetReleaseNumberFor472 = 461808;

        /// <summary>The installed .NET Framework 4.x Release value from the registry; 0 when there is none.</summary>
        public static int GetDotNetReleaseNumber ()
        {
            try
            {
                // OpenSubKey gives null when the key is absent, which the null-conditional below
                // turns into 0.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey (@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    // Only a DWORD value, boxed as int, counts; a missing or differently typed
                    // Release value gives 0. Compare the result with DotNetReleaseNumberFor472 to
                    // test for 4.7.2 or later.
                    return key?.GetValue ("Release") is int release ? release : 0;
                }
            }
            catch (Exception ex)
            {
                LogFile.Out ("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            return 0;
        }

        /// <summary>The product code of the first installed product of the upgrade code; null when there is none.</summary>
        public static string GetProductCodeFromUpgradeCode (string upgradeCode)
        {
            var productCode = new System.Text.StringBuilder (39);
            // Index 0 asks for the first related product; any non-zero return code yields null.
            return MsiEnumRelatedProducts (upgradeCode, 0, 0, productCode) == 0 ? productCode.ToString () : null;
        }

        /// <summary>The installed product's version; null when the product is not installed.</summary>
        public static Version GetInstalledVersion (string productCode)
        {
            // A null or unparsable version string gives null, so a missing product and an odd
            // version look the same.
            return Version.TryParse (GetProductInfo (productCode, "VersionString"), out Version version) ? version : null;
        }

        /// <summary>The installed product's install folder; null when the product is not installed.</summary>
        public static string GetInstalledInstallLocation (string productCode)
        {
            return GetProductInfo (productCode, "InstallLocation");
        }

        /// <summary>
        /// Reads one property of an installed product through msi.dll, growing the buffer once if
        /// it is too small. Returns null for an empty product code or any non-zero result.
        /// </summary>
        static string GetProductInfo (string productCode, string property)
        {
            if (string.IsNullOrEmpty (productCode))
            {
                return null;
            }

            // length goes in as the buffer size and comes back as the value's length.
            uint length = 260;
            var value = new System.Text.StringBuilder ((int)length);
            uint result = MsiGetProductInfo (productCode, property, value, ref length);
            if (result == 234)
            {
                // ERROR_MORE_DATA: length now holds the size needed.
                length++;
                // The incremented length leaves room for the terminating null character before the
                // second call.
                value = new System.Text.StringBuilder ((int)length);
                result = MsiGetProductInfo (productCode, property, value, ref length);
            }

            return result == 0 ? value.ToString () : null;
        }

        /// <summary>
        /// Wide-character entry points of msi.dll; both return a Windows error code, 0 meaning
        /// success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport ("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "MsiEnumRelatedProductsW")]
        static extern uint MsiEnumRelatedProducts (string lpUpgradeCode, uint dwReserved, uint iProductIndex, System.Text.StringBuilder lpProductBuf);

        [System.Runtime.InteropServices.DllImport ("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "MsiGetProductInfoW")]
        static extern uint MsiGetProductInfo (string szProduct, string szAttribute, System.Text.StringBuilder lpValueBuf, ref uint pcchValueBuf);
    }
}
