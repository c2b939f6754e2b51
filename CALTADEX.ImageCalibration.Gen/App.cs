using System;
using System.Linq;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using CALTADEX.ImageKit;
using System.CodeDom.Compiler;
using System.Text;
using System.Reflection;

namespace CALTADEX.ImageCalibration.Gen {
    public partial class App : Application {
        /// <summary>
        /// Startup builds the state from the command line. It may finish with only a save dialog,
        /// or it may open the main window.
        /// </summary>
        void OnStartup(object sender, System.Windows.StartupEventArgs e) {
            // .NET 8 ships only a few encodings by default. This makes the Windows code pages
            // available to later Encoding lookups by code page.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var genState = GenState.InitialState();

            // if the first remaining argument is a file, and it exists, then read that file
            var cmdArgs = Environment.GetCommandLineArgs();
            // Arguments after this assembly's path are the user's. If the path is not found, every
            // argument is kept, including the first.
            var index = Array.IndexOf(cmdArgs, Assembly.GetExecutingAssembly().Location);
            string[] remainingArgs = index < 0 ? cmdArgs : cmdArgs.Skip(index + 1).ToArray();
            ImageMemory imageMem = null;
            // Only the first remaining argument is tried as a file. A leading option fails
            // File.Exists and is skipped.
            if (remainingArgs.Length > 0 && File.Exists(remainingArgs[0])) {
                try {
                    imageMem = ImageIO.read(remainingArgs[0]);
                    genState = genState with { ImagePath = remainingArgs[0] };
                    // load the internal calibration data if available
                    if (imageMem.JSONElement != null) {
                        genState = genState with { Calibration = Calibration.FromJSON(imageMem.JSONElement) };
                    }
                    else {
                        // just wedge file but no calibration data; use default settings
                        genState = genState with { Calibration = genState.Calibration with { WedgeImageFilename = remainingArgs[0] } };
                    }
                }
                catch (Exception ex) {
                    // If the read itself fails, ImagePath stays unset, so the report and export
                    // branches are skipped and the window opens with defaults. If only the
                    // calibration fails to parse, ImagePath is cleared for a report, which is then
                    // not made from the default calibration instead of the file's.
                    if (Array.IndexOf(remainingArgs, "--report") > -1) genState = genState with { ImagePath = null };
                    MessageBox.Show("Failed to read calibration file " + remainingArgs[0] + "\n" + ex.Message, "Load Calibration", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // check for read-only options in any position
            if (remainingArgs.Count(x => x.ToLower() == "--readonly") > 0) {
                genState = genState with { ReadOnly = true };
            }

            // see if there is an argument with the GxP metatdata
            genState = genState with { GxPMetadata = GxPMetadata.FromArgs(remainingArgs) };

            // with a file loaded, the report and export options run without showing the main window
            if (genState.ImagePath?.Length > 0) {
                // --report: build a report pdf from the current dataset and save it.
                if (Array.IndexOf(remainingArgs, "--report") > -1) {
                    // FromArgs gives null when --cfr-folder is absent or any required value fails
                    // to parse.
                    if (genState.GxPMetadata == null) {
                        MessageBox.Show("Incorrect data supplied for report", "Calibration Report", MessageBoxButton.OK, MessageBoxImage.Error);
                        // The return is needed so the main window is not created after Shutdown is
                        // requested.
                        Application.Current.Shutdown(0);
                        return;
                    }

                    string filename = $"{genState.GxPMetadata.ProjectName}-{genState.GxPMetadata.Revision}";
                    var sfd = new SaveFileDialog {
                        Title = "Save Calibration Report",
                        Filter = "PDF Files|*.pdf",
                        FileName = filename
                    };
                    if (sfd.ShowDialog() == true) {
                        var path = sfd.FileName;
                        // Cancelling the dialog writes nothing but still shuts down.
                        CalibrationReport.Build(genState.Calibration, imageMem, genState.GxPMetadata).Save(path);
                    }
                    Application.Current.Shutdown(0);
                    return;
                }

                // --export: export the current dataset as a calibration file via the save dialog
                if (Array.IndexOf(remainingArgs, "--export") > -1) {
                    var sfd = new SaveFileDialog {
                        Title = "Export Calibration File",
                        Filter = "Calibration Files|*.tlcal",
                        OverwritePrompt = true
                    };
                    if (sfd.ShowDialog() == true) {
                        // The loaded file is copied byte for byte and any existing target is
                        // overwritten. The in-memory Calibration is not written.
                        File.Copy(remainingArgs[0], sfd.FileName, true);
                    }
                    Application.Current.Shutdown(0);
                    return;
                }
            }

            // start the main window with the computed state
            var mainWindow = new GenMainWindow(genState);
            Application.Current.MainWindow = mainWindow;
            // ShowDialog blocks inside Startup until the window closes.
            mainWindow.ShowDialog();
        }

    }
}
