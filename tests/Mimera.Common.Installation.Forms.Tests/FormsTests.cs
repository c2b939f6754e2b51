/*
 * Drives the installer's WinForms pieces in-process: the credential control that shows an
 * encrypted user name and password, the always-on-top message box, the custom Border that resizes
 * and drags a borderless form, the coloured button, colour blending and the static log. Forms are
 * really shown so that visibility, focus and painting behave as at run time, and protected On…
 * handlers are called through reflection to simulate user input. Each test instance points LogFile
 * at a new temp file and deletes it afterwards. Parallel runs are turned off because both WinForms
 * and that log are process-wide.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Mimera.Common.Installation;
using Mimera.Common.Installation.Forms;
using Mimera.Common.Installation.Forms.Control;
using Mimera.Common.Installation.Forms.Layout;
using Mimera.Common.Installation.Forms.Layout.Buttons;
using Xunit;

// WinForms and the static log are shared state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mimera.Common.Installation.Forms.Tests
{
    internal class Base64Controller : ICredentialController
    {
        /// <summary>
        /// Accepts every string and encrypts to Base64 of the UTF-8 bytes, so expected values can
        /// be worked out by hand.
        /// </summary>
        public bool CanDecrypt(string stringToDecrypt) => true;
        public string Encrypt(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>A form whose mouse events a test can raise, as the window system would.</summary>
    internal class MouseForm : Form
    {
        /// <summary>
        /// These call the form's own protected mouse handlers, so anything hooked to the form's
        /// mouse events, as Border is, reacts as it would to real input.
        /// </summary>
        public void MoveTo(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        public void Down(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    public class FormsTests : IDisposable
    {
        /// <summary>
        /// A unique file per test instance; xUnit creates one instance per test.
        /// </summary>
        private readonly string mLog = Path.Combine(Path.GetTempPath(), "forms-tests-" + Guid.NewGuid().ToString("N") + ".log");

        public FormsTests()
        {
            // LogFile is static, so every test sets its own file before anything logs.
            LogFile.SetLogFileName(mLog);
        }

        public void Dispose()
        {
            // File.Delete does nothing when no line was ever logged and the file is missing.
            File.Delete(mLog);
        }

        /// <summary>
        /// Empty text when nothing has been logged yet.
        /// </summary>
        private string Log => File.Exists(mLog) ? File.ReadAllText(mLog) : "";

        /// <summary>
        /// Searches all descendants by name; Single fails the test if the name is missing or
        /// repeated.
        /// </summary>
        private static T Child<T>(System.Windows.Forms.Control parent, string name) where T : System.Windows.Forms.Control
            => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// The On… methods are protected on Control, so reflection calls them with the given event
        /// args, as the window system would.
        /// </summary>
        private static void Raise(System.Windows.Forms.Control control, string method, EventArgs args)
            => typeof(System.Windows.Forms.Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { args });

        /// <summary>
        /// The form is shown because a child's Visible reads false while its parent is hidden; init
        /// false leaves the control without a controller.
        /// </summary>
        private static (Form, CredentialControl) ShowCredentialControl(bool init)
        {
            var form = new Form();
            var control = new CredentialControl();
            if (init)
            {
                control.Init(new Base64Controller());
            }
            form.Controls.Add(control);
            form.Show();
            return (form, control);
        }

        private static void Type(System.Windows.Forms.Control parent, string box, string text)
        {
            // Focuses the box before setting its text, as a user would before typing.
            var textBox = Child<TextBox>(parent, box);
            textBox.Focus();
            textBox.Text = text;
        }

        [Fact]
        public void CredentialControl_TypingShowsTheEncryptedValues()
        {
            var (form, control) = ShowCredentialControl(true);
            using (form)
            {
                Type(control, "txtUserName", "admin");
                Type(control, "txtPassword", "secret");

                // "YWRtaW4=" and "c2VjcmV0" are the Base64 of "admin" and "secret"; each eye
                // picture appears once its plain box has text.
                Assert.Equal("YWRtaW4=", control.EncryptedUserName);
                Assert.Equal("c2VjcmV0", control.EncryptedPassword);
                Assert.True(Child<PictureBox>(control, "pictureBoxSeeUserName").Visible);
                Assert.True(Child<PictureBox>(control, "pictureBoxSeePassword").Visible);
            }
        }

        [Theory]
        [InlineData("txtEncryptedUserName", "txtUserName", "pictureBoxSeeUserName")]
        [InlineData("txtEncryptedPwd", "txtPassword", "pictureBoxSeePassword")]
        public void CredentialControl_TypingIntoAnEncryptedBoxClearsItsPlainBoxAndHidesTheEye(string encrypted, string plain, string eye)
        {
            var (form, control) = ShowCredentialControl(true);
            using (form)
            {
                Type(control, plain, "abc");
                // Text typed straight into the encrypted box empties the plain box and hides its
                // eye, since there is no plain text left to reveal.
                Type(control, encrypted, "pasted");

                Assert.Equal("", Child<TextBox>(control, plain).Text);
                Assert.Equal("pasted", Child<TextBox>(control, encrypted).Text);
                Assert.False(Child<PictureBox>(control, eye).Visible);
            }
        }

        [Theory]
        [InlineData("pictureBoxSeeUserName", "txtUserName")]
        [InlineData("pictureBoxSeePassword", "txtPassword")]
        public void CredentialControl_EyeUnmasksOnlyWhilePressed(string eye, string plain)
        {
            var (form, control) = ShowCredentialControl(true);
            using (form)
            {
                Type(control, plain, "abc");
                var picture = Child<PictureBox>(control, eye);
                var box = Child<TextBox>(control, plain);
                var args = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

                Raise(picture, "OnMouseDown", args);
                // While the eye is pressed, PasswordChar '\0' shows the plain text; releasing it
                // restores the '*' mask.
                Assert.Equal('\0', box.PasswordChar);
                Raise(picture, "OnMouseUp", args);
                Assert.Equal('*', box.PasswordChar);
            }
        }

        [Fact]
        public void CredentialControl_SetEncryptedPasswordPresetsAndKeepsOnEmpty()
        {
            var (form, control) = ShowCredentialControl(true);
            using (form)
            {
                control.SetEncryptedPassword("user==", "pwd==");
                // A null user name and an empty password leave the values set by the first call in
                // place.
                control.SetEncryptedPassword(null, "");

                Assert.Equal("user==", control.EncryptedUserName);
                Assert.Equal("pwd==", control.EncryptedPassword);
            }
        }

        [Fact]
        public void CredentialControl_WithoutInitEncryptsNothingAndLogsIt()
        {
            var (form, control) = ShowCredentialControl(false);
            using (form)
            {
                Type(control, "txtPassword", "secret");

                // With no controller nothing is encrypted, and the control logs the error instead
                // of throwing.
                Assert.Equal("", control.EncryptedPassword);
                Assert.Contains("ERROR: mCredentialController = null", Log);
            }
        }

        private static Button Button(Form form, string name) => Child<Button>(form, name);

        [Theory]
        [InlineData(MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, "buttonOK", "buttonOK")]
        [InlineData(MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button2, "buttonOK,buttonCancel", "buttonCancel")]
        [InlineData(MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2, "buttonYes,buttonNo", "buttonNo")]
        [InlineData(MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3, "buttonYes,buttonNo,buttonCancel", "buttonCancel")]
        [InlineData(MessageBoxButtons.RetryCancel, MessageBoxDefaultButton.Button2, "buttonOK", "buttonOK")]
        public void MessageBoxOnTop_ShowsTheButtonSetAndDefault(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string visible, string accept)
        {
            using (var box = new MessageBoxOnTop("Message", "Caption", buttons, MessageBoxIcon.None, defaultButton))
            {
                box.Show();
                // Collects which of the four named buttons are visible; both lists are sorted so
                // the order does not matter.
                var shown = new[] { "buttonOK", "buttonYes", "buttonNo", "buttonCancel" }
                    .Where(name => Button(box, name).Visible);

                Assert.Equal(visible.Split(',').OrderBy(n => n), shown.OrderBy(n => n));
                // The accept button is the one picked by the default-button argument, and
                // RetryCancel falls back to OK alone.
                Assert.Same(Button(box, accept), box.AcceptButton);
                Assert.True(box.TopMost);
                Assert.Equal("Caption", box.Text);
            }
        }

        [Fact]
        public void MessageBoxOnTop_GrowsOnlyForLongMessages()
        {
            using (var shortBox = new MessageBoxOnTop("Short", "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1))
            using (var longBox = new MessageBoxOnTop(new string('W', 150), "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1))
            {
                var label = Child<Label>(longBox, "labelMessage");

                // A short message keeps the 150 px height; 150 'W' characters widen the form until
                // its client area ends 20 px past the label.
                Assert.Equal(150, shortBox.Height);
                Assert.Equal(label.Left + label.Width + 20, longBox.ClientSize.Width);
                Assert.True(longBox.Width > shortBox.Width);
            }
        }

        [Theory]
        [InlineData(MessageBoxIcon.Information)]
        [InlineData(MessageBoxIcon.Warning)]
        [InlineData(MessageBoxIcon.Error)]
        [InlineData(MessageBoxIcon.Question)]
        [InlineData(MessageBoxIcon.None)]
        public void MessageBoxOnTop_LoadsTheIcons(MessageBoxIcon icon)
        {
            using (var box = new MessageBoxOnTop("Message", "", MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1))
            {
                // Every icon choice, None included, yields a picture and a form icon without
                // logging an icon failure.
                Assert.NotNull(Child<PictureBox>(box, "pictureBoxIcon").Image);
                Assert.NotNull(box.Icon);
                Assert.DoesNotContain("ICON EXCEPTION", Log);
            }
        }

        [Theory]
        [InlineData(MessageBoxDefaultButton.Button1, DialogResult.Yes)]
        [InlineData(MessageBoxDefaultButton.Button2, DialogResult.No)]
        public void ShowMessage_WithoutInstallerWindowFallsBackToMessageBoxOnTop(MessageBoxDefaultButton defaultButton, DialogResult expected)
        {
            MessageBoxOnTop seen = null;
            // ShowMessage blocks in a modal loop, so a WinForms timer, which ticks on the UI
            // thread during that loop, finds the opened box and clicks its accept button.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                seen = Application.OpenForms.OfType<MessageBoxOnTop>().FirstOrDefault();
                if (seen != null)
                {
                    timer.Stop();
                    // Clicking the accept button returns the default choice: Yes for Button1, No
                    // for Button2.
                    seen.AcceptButton.PerformClick();
                }
            };
            timer.Start();

            // No window has this title, so ShowMessage logs that no handle was found and shows a
            // MessageBoxOnTop instead.
            var result = InstallationUtilities.ShowMessage("Continue?", "No such installer window", MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
            timer.Dispose();

            Assert.NotNull(seen);
            Assert.Equal(expected, result);
            Assert.Contains("Does not got any WindowHandle", Log);
        }

        [Fact]
        public void WindowLookups_NullAndMatchingCases()
        {
            var current = Process.GetCurrentProcess();

            // A null process list, an empty title, an empty process name and a null argument all
            // give null rather than throwing.
            Assert.Null(InstallationUtilities.FindWindow("title", null));
            Assert.Null(InstallationUtilities.FindWindow("", new[] { current }));
            Assert.Null(InstallationUtilities.GetWindowHandle("", "title"));
            Assert.Null(InstallationUtilities.GetInstalledWindowHandle(null));
            // Without a title the first process of that name is taken; ".exe" is cut off.
            Assert.NotNull(InstallationUtilities.GetWindowHandle(current.ProcessName + ".exe", null));
        }

        [Fact]
        public void Border_LaysOutButtonsOnResizeAndKeepsTheMinimumSize()
        {
            using (var form = new MouseForm { Text = "Setup", Size = new Size(300, 200) })
            {
                var border = new Border(form, Color.Black, Color.White);
                form.Show();
                // Resizing lays out the three picture boxes 34 px apart, with the last one
                // starting 34 px from the new 400 px right edge.
                form.Size = new Size(400, 300);

                var boxes = border.Controls.OfType<PictureBox>().Select(p => p.Left).ToArray();
                Assert.Equal(new[] { 298, 332, 366 }, boxes);
                // Border takes over the frame, so the form itself has no system border.
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);

                // Drag the right edge inwards below the 142 px minimum: the width stays.
                form.MoveTo(398, 150);
                // A cursor 2 px inside the right edge switches to the horizontal resize cursor.
                Assert.Equal(Cursors.SizeWE, form.Cursor);
                form.Down(398, 150);
                form.MoveTo(100, 150);
                Assert.Equal(400, form.Width);
                // Then outwards by 50 px from there.
                form.MoveTo(150, 150);
                // The width follows the change between successive positions, so the refused step
                // still moved the reference to x = 100 and the move to 150 adds 50.
                Assert.Equal(450, form.Width);
            }
        }

        [Fact]
        public void Border_DragsTheBarAfterTheCursorLeftARightEdgeForIt()
        {
            using (var form = new MouseForm { Size = new Size(400, 300) })
            {
                var border = new Border(form, Color.Black, Color.White);
                form.Show();
                // Hovering at the right edge first, without pressing, must not leave Border in
                // resize mode for the drag that follows.
                form.MoveTo(398, 150);
                var left = form.Left;

                Raise(border, "OnMouseEnter", EventArgs.Empty);
                Raise(border, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 10, 0));
                Raise(border, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 130, 10, 0));

                // A press at x 100 and a move to 130 on the bar shift the form 30 px right.
                Assert.Equal(left + 30, form.Left);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ColorButton_UsesThePrimaryOrNormalColours(bool primary)
        {
            using (var button = new ColorButton { PrimaryButtonStyle = primary })
            {
                Assert.Equal(primary ? Colors.PrimaryButtonBackColor : Colors.ButtonBackColor, button.BackColor);
                Assert.Equal(primary ? Colors.PrimaryButtonForeColor : Colors.ButtonForeColor, button.ForeColor);
                Assert.Equal(primary ? Colors.PrimaryButtonHoverBackColor : Colors.ButtonHoverBackColor, button.FlatAppearance.MouseOverBackColor);
                Assert.Equal(FlatStyle.Flat, button.FlatStyle);
            }
        }

        [Fact]
        public void ColorButton_CentresDisabledTextOnTheButtonWhenPartlyRepainted()
        {
            using (var button = new ColorButton { Text = "Install", Enabled = false, Size = new Size(100, 30) })
            {
                // Paints onto a 100×30 bitmap whose graphics are clipped to the left half, passing
                // the given rectangle as the paint event's clip.
                Func<Rectangle, Bitmap> paint = clip =>
                {
                    var bitmap = new Bitmap(100, 30);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.SetClip(new Rectangle(0, 0, 50, 30));
                        Raise(button, "OnPaint", new PaintEventArgs(graphics, clip));
                    }
                    return bitmap;
                };

                // One paint reports the whole client area and the other only the left half; equal
                // pixels in that half show the disabled text is placed by the button's size, not
                // by the rectangle being repainted.
                using (Bitmap whole = paint(button.ClientRectangle), part = paint(new Rectangle(0, 0, 50, 30)))
                {
                    for (int x = 0; x < 50; x++)
                        for (int y = 0; y < 30; y++)
                            Assert.Equal(whole.GetPixel(x, y), part.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void ConvertRgba2Rgb_BlendsByAlpha()
        {
            // HeaderForeColor (white at 0xCC) over HeaderBackColor, the value in the method's comment.
            var blended = Colors.ConvertRgba2Rgb(Colors.HeaderForeColor, Colors.HeaderBackColor);

            Assert.Equal(Color.FromArgb(208, 212, 215), blended);
        }

        [Fact]
        public void LogFile_WritesTimeStampedLinesToTheFileSet()
        {
            LogFile.Out("first line");
            // With debug logging off, plain lines are dropped but errors are still written.
            LogFile.DoLogDebug = false;
            LogFile.Out("dropped line");
            LogFile.Out("failure", LogFile.DebugLineType.Error);
            // DoLogDebug is static, so it is switched back on for the tests that follow.
            LogFile.DoLogDebug = true;

            var lines = File.ReadAllLines(mLog);
            Assert.Equal(2, lines.Length);
            // Each line starts with a date and time to the millisecond.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} .*first line$", lines[0]);
            // Error lines carry an ERROR marker before the text.
            Assert.Contains("ERROR", lines[1]);
            Assert.EndsWith("failure", lines[1]);
        }
    }
}
