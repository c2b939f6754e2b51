/*
 * Shows a form holding a credential control wired to a Base64 encryptor and two buttons. The
 * message button prints the encrypted user name and password and asks a yes/no question through
 * InstallationUtilities.ShowMessage. With --selftest, the shown form fills in both boxes, lets a
 * timer answer the dialog by clicking its accept button, compares the encrypted values and the
 * answer with the expected ones, and sets the exit code that Main returns once Application.Run
 * ends.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Mimera.Common.Installation;
using Mimera.Common.Installation.Forms;
using Mimera.Common.Installation.Forms.Layout;
using Mimera.Common.Installation.Forms.Layout.Buttons;

namespace InstallerFormsExample
{
    /// <summary>
    /// The caller supplies the encryptor; the credential control holds none. This example's one
    /// is Base64 of the UTF-8 text, standing in for an installer's real encryption.
    /// </summary>
    internal class Base64CredentialController : ICredentialController
    {
        /// <summary>
        /// Only checks that the text parses as Base64; nothing is decoded into a result. Only a
        /// FormatException maps to false.
        /// </summary>
        public bool CanDecrypt(string stringToDecrypt)
        {
            try
            {
                Convert.FromBase64String(stringToDecrypt);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public string Encrypt(string text)
        {
            // No key is involved: the same text always gives the same output, for example "ab"
            // gives "YWI=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }

    internal class ExampleForm : Form
    {
        private const string Caption = "Installer Forms Example";
        private readonly CredentialControl mCredentialControl = new CredentialControl();
        private readonly ColorButton mShowMessageButton = new ColorButton();
        private readonly ColorButton mCloseButton = new ColorButton();
        private readonly bool mSelfTest;

        /// <summary>
        /// Stays 0 unless the self-test fails, so a normal interactive run exits with 0.
        /// </summary>
        public int ExitCode { get; private set; }

        public ExampleForm(bool selfTest)
        {
            mSelfTest = selfTest;
            Text = Caption;
            ClientSize = new Size(460, 320);
            BackColor = Colors.ApplicationBackColor;
            StartPosition = FormStartPosition.CenterScreen;

            mCredentialControl.Location = new Point(10, 36);
            // Encrypt keeps no state, so RunSelfTest can check the control's output against a
            // fresh instance of the same class.
            mCredentialControl.Init(new Base64CredentialController());

            mShowMessageButton.Text = "Show message";
            mShowMessageButton.PrimaryButtonStyle = true;
            // Both buttons share the row at y 280 and end at x 450, inside the 460-wide client
            // area.
            mShowMessageButton.SetBounds(220, 280, 110, 28);
            mShowMessageButton.Click += (s, e) => ShowMessage();

            mCloseButton.Text = "Close";
            mCloseButton.SetBounds(340, 280, 110, 28);
            mCloseButton.Click += (s, e) => Close();

            Controls.AddRange(new System.Windows.Forms.Control[] { mCredentialControl, mShowMessageButton, mCloseButton });
            // The title bar takes the form's text, so it comes after Text is set.
            new Border(this, Colors.HeaderBackColor, Colors.TitleForeColor);
        }

        /// <summary>
        /// Returns the dialog result so that RunSelfTest can check it. The Click handler discards
        /// it.
        /// </summary>
        private DialogResult ShowMessage()
        {
            Console.WriteLine("Encrypted user name: " + mCredentialControl.EncryptedUserName);
            Console.WriteLine("Encrypted password: " + mCredentialControl.EncryptedPassword);
            var result = InstallationUtilities.ShowMessage("Continue the installation?", Caption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            Console.WriteLine("Dialog result: " + result);
            return result;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (mSelfTest)
            {
                // BeginInvoke queues the self-test on the UI thread, so it runs after OnShown has
                // returned and not inside it.
                BeginInvoke(new Action(RunSelfTest));
            }
        }

        /// <summary>
        /// Types into the plain boxes, presses the message button, accepts the dialog's default
        /// button and closes, so the example runs unattended.
        /// </summary>
        private void RunSelfTest()
        {
            Type("txtUserName", "installer");
            Type("txtPassword", "secret");

            // This is the Windows Forms timer, so Tick runs on the UI thread and keeps firing
            // while the modal dialog's message loop runs. It starts before ShowMessage because
            // that call blocks until the dialog closes.
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list first, because clicking a button can close a
                // form and change Application.OpenForms during the loop. The timer stops before
                // the click so that a later tick cannot click again.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form != this && form.AcceptButton != null)
                    {
                        timer.Stop();
                        form.AcceptButton.PerformClick();
                    }
                }
            };
            timer.Start();
            var result = ShowMessage();

            var encryptor = new Base64CredentialController();
            // Expects Yes, the first button of the YesNo pair, which ShowMessage is given as the
            // default.
            var ok = mCredentialControl.EncryptedUserName == encryptor.Encrypt("installer")
                     && mCredentialControl.EncryptedPassword == encryptor.Encrypt("secret")
                     && result == DialogResult.Yes;
            Console.WriteLine(ok ? "SELFTEST OK" : "SELFTEST FAILED");
            ExitCode = ok ? 0 : 1;
            // Closing ends Application.Run, and Main then returns ExitCode.
            Close();
        }

        private void Type(string boxName, string text)
        {
            // The string indexer finds only direct children by Name and gives null when none
            // matches, so a wrong name throws on Focus.
            var box = mCredentialControl.Controls[boxName];
            box.Focus();
            box.Text = text;
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The log file name is set before anything else runs.
            LogFile.SetLogFileName("InstallerFormsExample.log");
            Console.WriteLine("Log file: " + System.IO.Path.Combine(LogFile.LogDirectory, "InstallerFormsExample.log"));
            Application.EnableVisualStyles();
            using (var form = new ExampleForm(args.Contains("--selftest")))
            {
                Application.Run(form);
                // ExitCode is read before the using block disposes the form.
                return form.ExitCode;
            }
        }
    }
}
