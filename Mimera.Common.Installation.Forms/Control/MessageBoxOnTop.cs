/*
 * Shows a topmost, fixed-size dialog that imitates the standard message box. The parameterized
 * constructor puts the text in the label and grows the form to fit it. It then shows and centres
 * only the buttons for the requested MessageBoxButtons, picks the accept button from the
 * default-button choice, and loads the body and window icons from embedded resources. It also
 * removes the last entry of the window's system menu and ignores Alt+F4. Each setup step has its
 * own try block, so a failure is logged through LogFile.Out and the later steps still run.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace Mimera.Common.Installation.Forms.Control;

public class MessageBoxOnTop : Form
{
    /// <summary>
    /// These Win32 calls are used only by the constructor, to trim the window's system menu.
    /// </summary>
    [DllImport("User32", EntryPoint = "RemoveMenu")]
    private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

    [DllImport("User32", EntryPoint = "GetSystemMenu")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    [DllImport("User32", EntryPoint = "GetMenuItemCount")]
    private static extern int GetMenuItemCount(IntPtr hWnd);

    /// <summary>
    /// Tells RemoveMenu that its position argument is a zero-based index, not a command identifier.
    /// </summary>
    private const int MF_BYPOSITION = 0x400;

    private System.ComponentModel.IContainer components;
    private Button buttonOK;
    private Button buttonCancel;
    private Label labelMessage;
    private Button buttonNo;
    private Button buttonYes;
    private PictureBox pictureBoxIcon;

    #region Construction and Destruction

    /// <summary>
    /// Gives the designer layout only: all four buttons keep their designer visibility and
    /// positions, and OK is the accept button.
    /// </summary>
    public MessageBoxOnTop()
    {
        InitializeComponent();
    }

    public MessageBoxOnTop(string message, string caption, MessageBoxButtons messageBoxButtons, MessageBoxIcon icon,
        MessageBoxDefaultButton defaultButton)
    {
        InitializeComponent();

        // Every button is hidden first, so only the ones the branch below makes visible appear.
        this.buttonCancel.Visible = false;
        this.buttonOK.Visible = false;
        this.buttonNo.Visible = false;
        this.buttonYes.Visible = false;

        this.labelMessage.Text = message;

        // With AutoSize on, the label has just sized itself to the text. That width is kept so it
        // survives when AutoSize is turned off to enforce the 50 px minimum height.
        int DyWidth = this.labelMessage.Width;

        if (this.labelMessage.Height < 50)
        {
            this.labelMessage.AutoSize = false;
            this.labelMessage.Height = 50;
            this.labelMessage.Width = DyWidth;
        }

        // Sets the outer height, not the client height. For example, a 50 px label gives a 150 px
        // form, and the rest holds the button row.
        this.Height = this.labelMessage.Height + 100;
        // The form only ever widens here, keeping a 20 px margin to the right of the label. For
        // example, X 61 with a 400 px label gives a client width of 481.
        if (this.labelMessage.Location.X + this.labelMessage.Width > this.ClientSize.Width)
        {
            this.ClientSize = new Size(this.labelMessage.Location.X + this.labelMessage.Width + 20, this.ClientSize.Height);
        }

        try
        {
            // Reading Handle creates the window handle if it does not exist yet, so the system
            // menu can be changed before the form is shown.
            var systemMenu = GetSystemMenu(this.Handle, false);
            var menuItemCount = GetMenuItemCount(systemMenu);
            if (menuItemCount < 0)
            {
                LogFile.Out("ERROR: Failed to get the number of menu items.");
            }
            else if (RemoveMenu(systemMenu, menuItemCount - 1, MF_BYPOSITION) == 0)
            {
                LogFile.Out("ERROR: Failed to remove menu.");
            }
        }
        catch (Exception libException)
        {
            LogFile.Out("EXCEPTION: " + libException.ToString());
        }
        
        try
        {
            // Buttons are centred on the outer form Width with a 5 px gap between them. For
            // example, with Width 442 and two 75 px buttons (155 px in all), OK starts at 221 - 77
            // = 144 and Cancel starts at 144 + 75 + 5 = 224.
            if (messageBoxButtons == MessageBoxButtons.OKCancel)
            {
                this.buttonCancel.Visible = true;
                this.buttonOK.Visible = true;
                int DyCen = this.Width / 2;
                int DyWidthButtons = this.buttonOK.Width + 5 + this.buttonCancel.Width;
                int DyX = DyCen - DyWidthButtons / 2;

                this.buttonOK.Location = new Point(DyX, this.buttonOK.Location.Y);
                int DyNextX = this.buttonOK.Location.X + this.buttonOK.Width + 5;
                this.buttonCancel.Location = new Point(DyNextX, this.buttonCancel.Location.Y);

                if (defaultButton == MessageBoxDefaultButton.Button2)
                {
                    this.AcceptButton = this.buttonCancel;
                }
                else
                {
                    this.AcceptButton = this.buttonOK;
                }
            }
            else if (messageBoxButtons == MessageBoxButtons.YesNo)
            {
                this.buttonYes.Visible = true;
                this.buttonNo.Visible = true;
                int DyCen = this.Width / 2;
                int DyWidthButtons = this.buttonYes.Width + 5 + this.buttonNo.Width;
                int DyX = DyCen - DyWidthButtons / 2;

                // Takes its Y from buttonOK, which sits on the same designer row (Y 131).
                this.buttonYes.Location = new Point(DyX, this.buttonOK.Location.Y);
                int DyNextX = this.buttonYes.Location.X + this.buttonYes.Width + 5;
                this.buttonNo.Location = new Point(DyNextX, this.buttonNo.Location.Y);

                if (defaultButton == MessageBoxDefaultButton.Button2)
                {
                    this.AcceptButton = this.buttonNo;
                }
                else
                {
                    this.AcceptButton = this.buttonYes;
                }
            }
            else if (messageBoxButtons == MessageBoxButtons.YesNoCancel)
            {
                this.buttonYes.Visible = true;
                this.buttonNo.Visible = true;
                this.buttonCancel.Visible = true;
                int DyCen = this.Width / 2;
                // With three 75 px buttons the row is 235 px wide, so Yes starts 117 px left of
                // centre.
                int DyWidthButtons = this.buttonYes.Width + 5 + this.buttonNo.Width + 5 + this.buttonCancel.Width;
                int DyX = DyCen - DyWidthButtons / 2;

                this.buttonYes.Location = new Point(DyX, this.buttonOK.Location.Y);
                int DyNextX = this.buttonYes.Location.X + this.buttonYes.Width + 5;
                this.buttonNo.Location    = new Point(DyNextX, this.buttonNo.Location.Y);
                DyNextX                   = this.buttonNo.Location.X + this.buttonNo.Width + 5;
                this.buttonCancel.Location = new Point(DyNextX, this.buttonCancel.Location.Y);

                if (defaultButton == MessageBoxDefaultButton.Button2)
                {
                    this.AcceptButton = this.buttonNo;
                }
                else if (defaultButton == MessageBoxDefaultButton.Button3)
                {
                    this.AcceptButton = this.buttonCancel;
                }
                else
                {
                    this.AcceptButton = this.buttonYes;
                }
            }
            else if (messageBoxButtons == MessageBoxButtons.OK)
            {
                this.buttonOK.Visible = true;
                int DyCen = this.Width / 2;
                int DyX = DyCen - this.buttonOK.Width / 2;

                this.buttonOK.Location = new Point(DyX, this.buttonOK.Location.Y);
                this.AcceptButton = this.buttonOK;
            }
            else
            {
                // Other values of MessageBoxButtons fall back to a single centred OK button, whose
                // DialogResult is OK.
                LogFile.Out("ERROR: This message box does not support this button setup!!!");
                this.buttonOK.Visible = true;
                int DyCen = this.Width / 2;
                int DyX = DyCen - this.buttonOK.Width / 2;

                this.buttonOK.Location = new Point(DyX, this.buttonOK.Location.Y);
                this.AcceptButton = this.buttonOK;
            }
        }
        catch(Exception libException)
        {
            LogFile.Out("EXCEPTION: " + libException.ToString());
            // If layout threw, OK is made visible so the dialog still shows a button.
            this.buttonOK.Visible = true;
        }

        try
        {
            // The icon is drawn into a new bitmap for the PictureBox, then disposed. The bitmap
            // stays owned by the PictureBox.
            var libIcon = GetIcon(icon, new Size(32, 32));
            this.pictureBoxIcon.Image = GetBitmap(libIcon);
            libIcon.Dispose();
        }
        catch (Exception libException)
        {
            LogFile.Out("ICON EXCEPTION: " + libException.ToString());
        }
        
        try
        {
            this.Icon = GetIcon(new Size(32, 32));
        }
        catch (Exception libException)
        {
            LogFile.Out("ICON EXCEPTION: " + libException.ToString());
        }
        
        this.Text = caption;
    }

    /// <summary>
    /// KeyPreview is set in the designer, so the form sees key presses before the focused control.
    /// Alt+F4 is marked handled and never reaches the base handler.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Alt && e.KeyCode == Keys.F4)
        {
            e.Handled = true;
        }
        else
        {
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// Returns a new bitmap the size of the icon, with the icon drawn at the origin. The caller
    /// owns the bitmap; the Graphics object is disposed here.
    /// </summary>
    public static Bitmap GetBitmap(Icon icon)
    {
        Bitmap libBitmap = new Bitmap(icon.Width, icon.Height);
        Graphics libGraphics = Graphics.FromImage(libBitmap);
        libGraphics.DrawIcon(icon, 0, 0);
        libGraphics.Dispose();
        return libBitmap;
    }

    /// <summary>
    /// Maps the icon type to an embedded resource name. MessageBoxIcon.Information, Warning and
    /// Error share values with Asterisk, Exclamation and Hand, so they map the same way. None and
    /// any other value use Undefined.ico. A missing resource falls back to Undefined.ico. If that
    /// is missing too, ArgumentException is thrown, which the constructor catches and logs.
    /// </summary>
    private static Icon GetIcon(MessageBoxIcon type, Size iconSize)
    {
        string strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Undefined.ico";
        if (type == MessageBoxIcon.Asterisk)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Information.ico";
        }
        else if (type == MessageBoxIcon.Exclamation)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Warning.ico";
        }
        else if (type == MessageBoxIcon.Hand)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Error.ico";
        }
        else if (type == MessageBoxIcon.Question)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Question.ico";
        }

        Assembly assembly = Assembly.GetExecutingAssembly();
        var iconStream = assembly.GetManifestResourceStream(strFile);
        if (iconStream == null)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Undefined.ico";
            iconStream = assembly.GetManifestResourceStream(strFile);
        }

        if (iconStream != null)
        {
            // The stream is disposed when this block exits, after the Icon has been built at the
            // requested size.
            using (iconStream)
            {
                return new Icon(iconStream, iconSize);
            }
        }
        else
        {
            throw new ArgumentException("No icon found.");
        }
    }

    /// <summary>
    /// Loads the window's own icon with the same fallback to Undefined.ico and the same exception
    /// when neither resource exists.
    /// </summary>
    private static Icon GetIcon(Size iconSize)
    {
        string strFile = "Mimera.Common.Installation.Forms.Layout.Icons.MimeraIcon.ico";

        Assembly assembly = Assembly.GetExecutingAssembly();
        var iconStream = assembly.GetManifestResourceStream(strFile);
        if (iconStream == null)
        {
            strFile = "Mimera.Common.Installation.Forms.Layout.Icons.Undefined.ico";
            iconStream = assembly.GetManifestResourceStream(strFile);
        }

        if (iconStream != null)
        {
            using (iconStream)
            {
                return new Icon(iconStream, iconSize);
            }
        }
        else
        {
            throw new ArgumentException("No icon found.");
        }
    }
    #endregion

    /// <summary>
    /// Disposes the designer component container, if one exists, before the base form cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Designer

    /// <summary>
    /// Builds the designer layout. The constructor later overrides the button positions and
    /// visibility. CancelButton is always buttonCancel, whichever buttons are shown, and TopMost
    /// keeps the dialog above other windows.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxOnTop));
            this.buttonOK            = new System.Windows.Forms.Button();
            this.buttonCancel        = new System.Windows.Forms.Button();
            this.labelMessage        = new System.Windows.Forms.Label();
            this.buttonNo            = new System.Windows.Forms.Button();
            this.buttonYes           = new System.Windows.Forms.Button();
            this.pictureBoxIcon      = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor       = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location     = new System.Drawing.Point(143, 131);
            this.buttonOK.Name         = "buttonOK";
            this.buttonOK.Size         = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex     = 6;
            this.buttonOK.Text         = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor       = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location     = new System.Drawing.Point(224, 131);
            this.buttonCancel.Name         = "buttonCancel";
            this.buttonCancel.Size         = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex     = 7;
            this.buttonCancel.Text         = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize    = true;
            this.labelMessage.BackColor   = System.Drawing.SystemColors.Control;
            this.labelMessage.Location    = new System.Drawing.Point(61, 6);
            this.labelMessage.Name        = "labelMessage";
            this.labelMessage.Size        = new System.Drawing.Size(24, 13);
            this.labelMessage.TabIndex    = 8;
            this.labelMessage.Text        = "test";
            this.labelMessage.TextAlign   = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonNo
            // 
            this.buttonNo.Anchor       = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.buttonNo.Location     = new System.Drawing.Point(224, 131);
            this.buttonNo.Name         = "buttonNo";
            this.buttonNo.Size         = new System.Drawing.Size(75, 23);
            this.buttonNo.TabIndex     = 9;
            this.buttonNo.Text         = "&No";
            this.buttonNo.UseVisualStyleBackColor = true;
            // 
            // buttonYes
            // 
            this.buttonYes.Anchor       = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.buttonYes.Location     = new System.Drawing.Point(143, 131);
            this.buttonYes.Name         = "buttonYes";
            this.buttonYes.Size         = new System.Drawing.Size(75, 23);
            this.buttonYes.TabIndex     = 10;
            this.buttonYes.Text         = "&Yes";
            this.buttonYes.UseVisualStyleBackColor = true;
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Location    = new System.Drawing.Point(13, 13);
            this.pictureBoxIcon.Name        = "pictureBoxIcon";
            this.pictureBoxIcon.Size        = new System.Drawing.Size(32, 32);
            this.pictureBoxIcon.TabIndex    = 11;
            this.pictureBoxIcon.TabStop     = false;
            // 
            // MessageBoxOnTop
            // 
            this.AcceptButton    = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode   = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton    = this.buttonCancel;
            this.ClientSize      = new System.Drawing.Size(426, 165);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.buttonYes);
            this.Controls.Add(this.buttonNo);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview      = true;
            this.MaximizeBox     = false;
            this.MinimizeBox     = false;
            this.Name            = "MessageBoxOnTop";
            this.ShowIcon        = false;
            this.ShowInTaskbar   = false;
            this.ShowIcon        = false;
            this.StartPosition   = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text            = "Caption";
            this.TopMost         = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    #endregion
}
